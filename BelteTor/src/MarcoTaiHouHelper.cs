/*
 * Turns an edited macro into a byte buffer and back, and holds the view-model objects the macro
 * editor binds to. MacroPackageToByte writes a 7-byte ASCII magic, a small header, the UTF-16
 * name, a big-endian 32-bit length, the event bytes built by MacroBase and then one visibility
 * byte per row. ByteToMacroPackage checks those fields, lets MacroBase parse the events, turns
 * each event into a MacroData row and links paired rows by index. MacroData picks its icon paths
 * from its event kind, visibility and theme, and MacroStack keeps undo and redo snapshots of the
 * row collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Input;
using ToolLibrary;
using UiLibrary;
using System.Windows.Media;
using System.Windows;

namespace BelteTor
{
    #region 文件属性

    public class MacroPackage : ICloneable
    {
        /// <summary>
        /// Byte offsets of each header field in the layout written by the FirmwareType overload and
        /// read by ByteToMacroPackage; the name starts at 16, so the fixed header is 16 bytes and
        /// PlayTime takes offsets 13 and 14.
        /// </summary>
        private enum MacroFilePos : byte
        {
            Start = 0,
            Version = 7,    // 文件格式对应的版本
            FwType = 10,    // 固件类型
            Index = 11,     // 固件对应的Index
            PlayMode = 12,  // 播放模式
            PlayTime = 13,  // 循环次数
            NameLen = 15,   // 长度
            Name = 16,      // 起始位置
        }
        /// <summary>
        /// Version written by the FirmwareType overload; the reader accepts any version that
        /// computes to at least 0x102.
        /// </summary>
        private static byte[] macroVer = {1, 0, 2};

        /// <summary>
        /// Header values (id, name, play mode, play count, firmware type) that go into and come out
        /// of the file header.
        /// </summary>
        public MacroInfo macroInfo = new MacroInfo();

        /// <summary>
        /// Rows in file order; the trailing visibility bytes map onto this collection by index.
        /// </summary>
        public ObservableCollection<MacroData> macroData = new ObservableCollection<MacroData>();

        /// <summary>
        /// 保存缓存
        /// </summary>
        public static byte[] MacroPackageToByte(MacroPackage pkg)
        {
            // Older layout: magic at 0-6, version bytes 1,0,1 at 7-9, id at 10, name length at 11
            // and name from 12. That version computes to 0x101, which ByteToMacroPackage rejects
            // with code 2. The name is UTF-16 with two bytes per character, so a 5-character name
            // takes 10 bytes.
            byte[] name = Encoding.Unicode.GetBytes(pkg.macroInfo.Name);
            int nameLen = name.Length;

            // The event bytes come from MacroBase, and their Data.Length is what the length field
            // records.
            MacroBase macroBase = MacroBase.MacroPakege2MacroBase(pkg, false);
            int proDataLen = macroBase.Data.Length;
            int macroDataLen = pkg.macroData.Count;

            // Size is 12 header bytes, the name, 4 length bytes, the event data and one flag byte
            // per row; e.g. a 4-byte name, 20 data bytes and 3 rows give 43 bytes.
            byte[] buf = new byte[12 + nameLen + 4 + proDataLen + macroDataLen];
            buf[0] = (byte)'T';
            buf[1] = (byte)'G';
            buf[2] = (byte)'M';
            buf[3] = (byte)'a';
            buf[4] = (byte)'c';
            buf[5] = (byte)'r';
            buf[6] = (byte)'o';
            buf[7] = 1; // Version
            buf[8] = 0;
            buf[9] = 1;
            buf[10] = pkg.macroInfo.TheId;
            // The name length is a single byte, so the name field holds at most 255 bytes.
            buf[11] = (byte)nameLen;

            for (int i = 0; i < nameLen; i++)
            {
                buf[12 + i] = name[i];
            }

            // The length is stored big-endian, so 20 becomes 00 00 00 14.
            buf[12 + nameLen] = (byte)(proDataLen >> 24);
            buf[12 + nameLen + 1] = (byte)(proDataLen >> 16);
            buf[12 + nameLen + 2] = (byte)(proDataLen >> 8);
            buf[12 + nameLen + 3] = (byte)(proDataLen >> 0);

            for (int i = 0; i < proDataLen; i++)
            {
                buf[12 + nameLen + 4 + i] = macroBase.Data[i];
            }

            for (int i = 0; i < macroDataLen; i++)
            {
                // One byte per row, 1 when Show is true and 0 otherwise, in collection order.
                buf[12 + nameLen + 4 + proDataLen + i] = (byte)(pkg.macroData[i].Show == true ? 1 : 0);
            }

            return buf;
        }

        /// <summary>
        /// 保存缓存
        /// </summary>
        public static byte[] MacroPackageToByte(MacroPackage pkg, FirmwareType fwType)
        {
            // Current layout, with offsets from MacroFilePos. It adds firmware type, play mode and
            // play count to the header and writes the version from macroVer, which
            // ByteToMacroPackage accepts.
            byte[] name = Encoding.Unicode.GetBytes(pkg.macroInfo.Name);
            int nameLen = name.Length;

            MacroBase macroBase = MacroBase.MacroPakege2MacroBase(pkg, false);
            int proDataLen = macroBase.Data.Length;
            int macroDataLen = pkg.macroData.Count;

            // 16 fixed header bytes, then the same name, length, data and flag sections as the
            // older layout, so each section sits 4 bytes later.
            byte[] buf = new byte[16 + nameLen + 4 + proDataLen + macroDataLen];
            // The ASCII magic is 7 bytes and fills offsets 0-6, which is why Version begins at 7.
            var fileHeader = Encoding.ASCII.GetBytes("TGMacro");
            System.Buffer.BlockCopy(fileHeader, 0, buf, 0, fileHeader.Length);
            buf[(int)MacroFilePos.Version] = macroVer[0];
            buf[(int)MacroFilePos.Version + 1] = macroVer[1];
            buf[(int)MacroFilePos.Version + 2] = macroVer[2];
            buf[(int)MacroFilePos.FwType] = (byte)fwType;
            buf[(int)MacroFilePos.Index] = pkg.macroInfo.TheId;
            buf[(int)MacroFilePos.PlayMode] = pkg.macroInfo.PlayMode;
            // PlayTime is written high byte first and only its low 16 bits are kept; e.g. 300
            // becomes 0x01, 0x2C.
            buf[(int)MacroFilePos.PlayTime] = (byte)(pkg.macroInfo.PlayTime >> 8 & 0xff);
            buf[(int)MacroFilePos.PlayTime + 1] = (byte)(pkg.macroInfo.PlayTime & 0xff);
            buf[(int)MacroFilePos.NameLen] = (byte)nameLen;

            for (int i = 0; i < nameLen; i++)
            {
                buf[(int)MacroFilePos.Name + i] = name[i];
            }

            // The 4-byte big-endian data length follows the name directly.
            buf[(int)MacroFilePos.Name + nameLen] = (byte)(proDataLen >> 24);
            buf[(int)MacroFilePos.Name + nameLen + 1] = (byte)(proDataLen >> 16);
            buf[(int)MacroFilePos.Name + nameLen + 2] = (byte)(proDataLen >> 8);
            buf[(int)MacroFilePos.Name + nameLen + 3] = (byte)(proDataLen >> 0);

            for (int i = 0; i < proDataLen; i++)
            {
                buf[(int)MacroFilePos.Name + nameLen + 4 + i] = macroBase.Data[i];
            }

            for (int i = 0; i < macroDataLen; i++)
            {
                buf[(int)MacroFilePos.Name + nameLen + 4 + proDataLen + i] = (byte)(pkg.macroData[i].Show == true ? 1 : 0);
            }

            return buf;
        }

        /// <summary>
        /// 读取缓存
        /// </summary>
        /// <param name="buf"></param>
        /// <param name="pkg"></param>
        public static uint ByteToMacroPackage(byte[] buf, ref MacroPackage pkg, UiLibrary.Theme theme)
        {
            // Returns 0 on success, 1 when the buffer is too short or a length field runs past its
            // end, and 2 when the version is below 0x102. pkg is created only if it is null, and
            // only after the magic and version checks pass; rows are appended to whatever
            // pkg.macroData already holds.
            int len = buf.Length;
            // 11 bytes cover the magic, the three version bytes and the firmware type at offset
            // 10.
            if (len < 11 || buf[0] != 'T' || buf[1] != 'G' || buf[2] != 'M' || buf[3] != 'a' || buf[4] != 'c' || buf[5] != 'r' || buf[6] != 'o')
            {
                return 1;
            }

            // The version bytes combine as b7<<8 | b8<<4 | b9: 1,0,2 gives 0x102 and passes, while
            // 1,0,1 gives 0x101 and fails.
            if (((buf[7] << 8) | (buf[8] << 4) | (buf[9])) >= 0x102)
            {
                if (pkg == null)
                {
                    pkg = new MacroPackage();
                }
                // The firmware type is stored before the remaining length checks, so a later
                // return of 1 still leaves it set on pkg.
                pkg.macroInfo.FwType = (FirmwareType)buf[10];
            }
            else
            {
                return 2;
            }
            // The full 16-byte fixed header must be present before offsets 11-15 are read.
            if (len < (int)MacroFilePos.Name)
            {
                return 1;
            }
            pkg.macroInfo.TheId = buf[11];
            pkg.macroInfo.PlayMode = buf[12];
            // The play count is read big-endian, mirroring the writer.
            pkg.macroInfo.PlayTime = (buf[13] << 8) | buf[14];

            int nameLen = buf[15];
            // The name and the 4-byte length field must both fit inside the buffer.
            if (16 + nameLen + 4 > len)
            {
                return 1;
            }
            // nameLen counts bytes; UTF-16 decoding turns 10 bytes into 5 characters.
            pkg.macroInfo.Name = Encoding.Unicode.GetString(buf, 16, nameLen);

            // A MacroBase is rebuilt from the header id, the raw name bytes and the event bytes so
            // that its parser can produce EventList.
            MacroBase mb = new MacroBase {};
            mb.ID = buf[11];
            mb.Name = new byte[nameLen];
            Buffer.BlockCopy(buf, 16, mb.Name, 0, nameLen);

            int pos = 16 + nameLen;
            // Big-endian length of the event data, matching the writer.
            mb.Size = ((uint)buf[pos] << 24) | ((uint)buf[pos + 1] << 16) | ((uint)buf[pos + 2] << 8) | buf[pos + 3];

            pos += 4;
            // Compared as uint so that a length larger than the remaining bytes is rejected before
            // the copy.
            if (mb.Size > (uint)(len - pos))
            {
                return 1;
            }
            mb.Data = new byte[mb.Size];
            Buffer.BlockCopy(buf, pos, mb.Data, 0, (int)mb.Size);
            // Parsing has to follow the copy, because the loop below reads mb.EventList.
            mb.parse_macro_data();

            // MacroItem2MacroData fills tmpDic with pairs of row indexes that belong together;
            // tmpDic2 and keyCountIndex are passed by reference as state shared across the calls.
            Dictionary<int, int> tmpDic = new Dictionary<int, int>();
            Dictionary<int, int> tmpDic2 = new Dictionary<int, int>();
            int keyCountIndex = 0, keyConut = 0;
            for (int i = 0; i < mb.EventList.Count; i++)
            {
                // The last event has no successor, so 0 is passed as its next event id.
                int nextEvent = 0;
                if (i + 1 < mb.EventList.Count)
                {
                    nextEvent = mb.EventList[i + 1].evt_id;
                }
                // A null result means the event produces no row; keyConut counts the rows added in
                // this call and is passed into each call.
                MacroData tmp = MacroBase.MacroItem2MacroData(mb.EventList[i], nextEvent, pkg.macroData, keyConut, ref keyCountIndex, ref tmpDic, ref tmpDic2, theme);
                if (tmp != null)
                {
                    pkg.macroData.Add(tmp);
                    keyConut++;
                }
            }
            // Each pair is linked both ways, so either row's LinkId gives the index of the other.
            foreach (int key in tmpDic.Keys)
            {
                pkg.macroData[key].LinkId = tmpDic[key];
                pkg.macroData[tmpDic[key]].LinkId = key;
            }

            pos += (int)(mb.Size);
            // Bytes after the event data are visibility flags, one per row by index; surplus flags
            // are ignored, and rows without a flag keep the Show value they were built with.
            int macroVisibleSize = len - pos;
            for (int i = 0; i < (macroVisibleSize); i++)
            {
                if (pkg.macroData.Count > i)
                {
                    // Any nonzero byte counts as visible.
                    pkg.macroData[i].Show = buf[pos + i] == 0 ? false : true;
                }
            }

            return 0;
        }

        #region ICloneable 成员

        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the same macroInfo object and macroData
        /// collection as the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        #endregion
    }

    /// <summary>
    /// Header fields of one macro for binding; every property except FwType raises a change
    /// notification through SetValue.
    /// </summary>
    public class MacroInfo : NotificationBase
    {
        #region 构造函数
        public MacroInfo()
        {
        }

        public MacroInfo(string index, string name, int id, byte theId)
        {
            Index = index;
            Name = name;
            ID = id;
            TheId = theId;
        }
        #endregion

        #region 属性

        private string _index;
        public string Index
        {
            set { SetValue(ref _index, value); }
            get { return _index; }
        }

        private string _name;
        public string Name
        {
            set { SetValue(ref _name, value); }
            get { return _name; }
        }

        private Int32 _id;
        public Int32 ID
        {
            set { SetValue(ref _id, value); }
            get { return _id; }
        }

        private byte _theId;
        public byte TheId
        {
            set { SetValue(ref _theId, value); }
            get { return _theId; }
        }

        private Int32 _binding;
        public Int32 Binding
        {
            set { SetValue(ref _binding, value); }
            get { return _binding; }
        }

        private string _bindingKey;
        public string BindingKey
        {
            set { SetValue(ref _bindingKey, value); }
            get { return _bindingKey; }
        }

        private Int32 _itemCount;
        public Int32 ItemCount
        {
            set { SetValue(ref _itemCount, value); }
            get { return _itemCount; }
        }

        private string _itemKey;
        public string ItemKey
        {
            set { SetValue(ref _itemKey, value); }
            get { return _itemKey; }
        }

        /// <summary>
        /// Set by ByteToMacroPackage from header byte 10, without a change notification.
        /// </summary>
        private FirmwareType _fwType;
        public FirmwareType FwType
        {
            set { _fwType = value; }
            get { return _fwType; }
        }

        private byte _playMode = 0;
        public byte PlayMode
        {
            set { SetValue(ref _playMode, value); }
            get { return _playMode; }
        }

        /// <summary>
        /// Held as an int, but the file keeps only its low 16 bits.
        /// </summary>
        private int _playTime = 0;
        public int PlayTime
        {
            set { SetValue(ref _playTime, value); }
            get { return _playTime; }
        }
        #endregion
    }

    /// <summary>
    /// One row of the macro editor: an event id and its key data, display state such as visibility,
    /// link and delay, and the icon paths and colours chosen for the current theme.
    /// </summary>
    [Serializable]
    public class MacroData : NotificationBase, ICloneable
    {
        private Int32 _id;
        private Int32 _eventId;
        private bool _keydown;
        private string _name;
        private bool _show;
        private Visibility _eyeVisible;
        private Visibility _linkVisible;
        private Visibility _delayVisible;
        private string _invalidTip;
        private Int32 _linkId;

        /// <summary>
        /// Starts hidden here, while the other visibilities are set by the constructors.
        /// </summary>
        private Visibility _invalidVisible = Visibility.Hidden;

        #region IMG
        private string _imgVisible;
        private string _imgLink;
        private string _imgType;
        private string _imgKeydown;
        private string _delayText;
        /// <summary>
        /// Shared by all rows; GetIcon uses it as the icon suffix under the dark theme, and
        /// SetIconDarkWord changes it for every later icon lookup.
        /// </summary>
        private static string s_IconDark = "LanbeRio";
        /// <summary>
        /// 设置主题下的Icon方案
        /// </summary>
        /// <param name="iconDark"></param>
        public static void SetIconDarkWord(string iconDark)
        {
            s_IconDark = iconDark;
        }
        #endregion

        #region 延时 参数
        /// <summary>
        /// Setting DelayValue also drives DelayText through its setter.
        /// </summary>
        private float _delayValue = 0;
        private float _delayValue2 = 0;

        /// <summary>
        /// A pair of unsigned values, stored in listDelay.
        /// </summary>
        [Serializable]
        public struct DelayParam
        {
            public DelayParam(uint x, uint y)
            {
                Value1 = x;
                Value2 = y;
            }
            public uint Value1;
            public uint Value2;
        }
        #endregion

        #region 主题配色相关
        /// <summary>
        /// Set only by SetTheme; rows built by constructors without a theme keep the enum's default
        /// value, which GetIcon and the colour choice then use.
        /// </summary>
        private UiLibrary.ThemeColorIndex ThisTheme;
        #endregion

        #region MacroItem 参数
        private int _keyCode;
        private int _keyState;
        private byte _rawData;
        #endregion

        #region delay
        private int delayTextBoxMinWidth;
        #endregion

        #region 构造函数
        /// <summary>
        /// Without a theme the colours match the dark-theme choice in SetTheme: hover uses the
        /// secondary colour and selection the theme colour.
        /// </summary>
        public MacroData()
        {
            EyeVisible = Visibility.Hidden;
            LinkVisible = Visibility.Hidden;
            LinkId = -1;
            DragColorString = HoverColorString = CustomColor.COLOR_SECONDARY.ToString();
            SelectedColorString = CustomColor.COLOR_THEME.ToString();
            // DelayValue also sets DelayText, so DelayText starts as "0".
            DelayValue = 0;
            DelayVisible = Visibility.Hidden;
        }
        public MacroData(UiLibrary.Theme theme)
        {
            EyeVisible = Visibility.Hidden;
            LinkVisible = Visibility.Hidden;
            LinkId = -1;
            DragColorString = CustomColor.COLOR_SECONDARY.ToString();
            DelayValue = 0;
            DelayVisible = Visibility.Hidden;
            SetTheme(theme);
        }
        public MacroData(UiLibrary.Theme theme,int eventId, string name)
        {
            EyeVisible = Visibility.Hidden;
            LinkVisible = Visibility.Hidden;
            LinkId = -1;
            // EventId is assigned before Show because the Show setter picks icons by EventId.
            EventId = eventId;
            Name = name;
            Show = true;
            DelayValue = 0;
            DelayVisible = Visibility.Hidden;
            SetTheme(theme);
        }
        public MacroData(int eventId, string name)
        {
            EyeVisible = Visibility.Hidden;
            LinkVisible = Visibility.Hidden;
            LinkId = -1;
            EventId = eventId;
            Name = name;
            Show = true;
            DelayValue = 0;
            DelayVisible = Visibility.Hidden;
        }
        #endregion

        #region ICloneable 成员

        public object Clone()
        {
            return null;
        }

        #endregion
        #region 公开接口
        /// <summary>
        /// 设置主题
        /// </summary>
        /// <param name="theme">当前主题</param>
        public void SetTheme(UiLibrary.Theme theme)
        {
            // Dark mode gives the theme colour to selection and the secondary colour to hover; any
            // other mode swaps them.
            ThisTheme = theme.Mode;
            SelectedColorString = ThisTheme == UiLibrary.ThemeColorIndex.Dark ? CustomColor.COLOR_THEME.ToString() : CustomColor.COLOR_SECONDARY.ToString();
            HoverColorString = ThisTheme == UiLibrary.ThemeColorIndex.Dark ? CustomColor.COLOR_SECONDARY.ToString() : CustomColor.COLOR_THEME.ToString();
        }

        /// <summary>
        /// 获取图标
        /// </summary>
        /// <param name="key">资源名称</param>
        /// <param name="isEnable">available</param>
        /// <returns>icon uri</returns>
        private string GetIcon(string key, bool isEnable)
        {
            // Enabled icons take the theme word as a suffix, e.g. "Mouse" gives
            // /Images/MacroIcon/Mouse_Light.png outside dark mode and Mouse_ plus s_IconDark in
            // dark mode; disabled icons ignore the theme and end in _Disable.png.
            if(isEnable)
                return string.Format("/Images/MacroIcon/{0}_{1}.png",key, ThisTheme == UiLibrary.ThemeColorIndex.Dark ? s_IconDark : "Light");
            else
                return string.Format("/Images/MacroIcon/{0}_Disable.png",key);
        }

        #region 属性
        /// <summary>
        /// The Img setters raise no notification; the Show setter covers them by notifying after
        /// SetImages.
        /// </summary>
        public string ImgVisible
        {
            set { _imgVisible = value; }
            get { return _imgVisible; }
        }

        public string ImgLink
        {
            set { _imgLink = value; }
            get { return _imgLink; }
        }

        public string ImgType
        {
            set { _imgType = value; }
            get { return _imgType; }
        }

        public string ImgKeydown
        {
            set { _imgKeydown = value; }
            get { return _imgKeydown; }
        }

        public Int32 ID
        {
            set { SetValue(ref _id, value); }
            get { return _id; }
        }

        public Int32 EventId
        {
            set { SetValue(ref _eventId, value); }
            get { return _eventId; }
        }

        public bool Keydown
        {
            set { SetValue(ref _keydown, value); }
            get { return _keydown; }
        }

        public string Name
        {
            set { SetValue(ref _name, value); }
            get { return _name; }
        }
        /// <summary>
        /// 当事件为鼠标时：MouseButtons
        /// 当事件为键盘时：key
        /// </summary>
        public Int32 Keycode
        {
            set { SetValue(ref _keyCode, value); }
            get { return _keyCode; }
        }
        public Int32 KeyState
        {
            set { SetValue(ref _keyState, value); }
            get { return _keyState; }
        }
        public byte RawData
        {
            set { SetValue(ref _rawData, value); }
            get { return _rawData; }
        }

        public bool Show
        {
            set
            {
                // SetImages rewrites the icon paths and EyeVisible, then NotifyPropertyChanged is
                // called with an empty name instead of a single property.
                _show = value;
                SetImages(value);
                NotifyPropertyChanged("");
            }
            get { return _show; }
        }

        public Visibility EyeVisible
        {
            set { SetValue(ref _eyeVisible, value); }
            get { return _eyeVisible; }
        }

        public Visibility LinkVisible
        {
            set { SetValue(ref _linkVisible, value); }
            get { return _linkVisible; }
        }

        public Visibility DelayVisible
        {
            set
            {
                // Acts only on a real change; a visible delay gets a minimum text box width of 50
                // and a hidden one gets 0.
                if (value != _delayVisible)
                {
                    _delayVisible = value;
                    if (value == Visibility.Visible)
                    {
                        DelayTextBoxMinWidth = 50;
                    }
                    else
                    {
                        DelayTextBoxMinWidth = 0;
                    }
                    NotifyPropertyChanged("DelayVisible");
                }
            }
            get { return _delayVisible; }
        }

        public Visibility InvalidVisible
        {
            set { SetValue(ref _invalidVisible, value); }
            get { return _invalidVisible; }
        }

        public string InvalidTip
        {
            set { SetValue(ref _invalidTip, value);  }
            get { return _invalidTip; }
        }

        public int DelayTextBoxMinWidth
        {
            set { SetValue(ref delayTextBoxMinWidth, value); }
            get { return delayTextBoxMinWidth; }
        }

        public string DelayText
        {
            set { SetValue(ref _delayText, value); }
            get { return _delayText; }
        }
        /// <summary>
        /// 延时时间 同事改变DelayText；
        /// </summary>
        public float DelayValue
        {
            // DelayText becomes the value formatted by string.Format, e.g. 20 gives "20".
            set { SetValue(ref _delayValue, value);  DelayText = string.Format("{0}", value);}
            get { return _delayValue; }
        }

        public float DelayValue2
        {
            set { SetValue(ref _delayValue2, value); }
            get { return _delayValue2; }
        }

        private bool _isSelected;
        public bool IsSelected
        {
            set 
            {
                // SetLinkVisible runs before the stored value changes, using the incoming value.
                SetLinkVisible(value);
                SetValue(ref _isSelected, value); 
            }
            get 
            { 
                return _isSelected; 
            }
        }

        /// <summary>
        /// -1, set by every constructor, means no linked row; ByteToMacroPackage stores the index
        /// of the partner row here.
        /// </summary>
        public Int32 LinkId
        {
            set { SetValue(ref _linkId, value); }
            get { return _linkId; }
        }
        #endregion

        #region fine tune related
        /// <summary>
        /// Point and delay lists; nothing in this class reads or writes them.
        /// </summary>
        public List<System.Drawing.Point> listPoint = new List<System.Drawing.Point>();
        public List<DelayParam> listDelay = new List<DelayParam>();
        private short _posX;
        private short _posY;
        private string _dragColorString;
        private string _selectedColorString;
        private string _hoverColorString;
        /// <summary>
        /// 拖动Command的坐标
        /// </summary>
        public short PosX
        {
            // These setters pass notify:false, so bindings are not told when the position or
            // colours change.
            set { SetValue(ref _posX, value,notify:false); }
            get { return _posX; }
        }
        /// <summary>
        /// 拖动Command的坐标
        /// </summary>
        public short PosY
        {
            set { SetValue(ref _posY, value, notify: false); }
            get { return _posY; }
        }
        /// <summary>
        /// 拖动Command时的背景颜色
        /// </summary>
        public string DragColorString
        {
            set { SetValue(ref _dragColorString, value, notify: false); }
            get { return _dragColorString; }
        }
        /// <summary>
        /// 选中的Command的背景颜色
        /// </summary>
        public string SelectedColorString
        {
            set { SetValue(ref _selectedColorString, value, notify: false); }
            get { return _selectedColorString; }
        }
        /// <summary>
        /// 鼠标经过时颜色
        /// </summary>
        public string HoverColorString
        {
            set { SetValue(ref _hoverColorString, value, notify: false); }
            get { return _hoverColorString; }
        }
        #endregion

        #endregion

        #region 编辑页使用公开接口
        /// <summary>
        /// 设置链接按键显示隐藏
        /// </summary>
        /// <param name="isSelected"></param>
        private void SetLinkVisible(bool isSelected)
        {
            // Only mouse-button and key press or release rows can show the link icon, and only
            // while selected; every other kind keeps it hidden.
            if ((int)EventIndex.BUTTON == EventId || (int)EventIndex.KEY_MAKE == EventId || (int)EventIndex.KEY_BREAK == EventId)
            {
                LinkVisible = isSelected == true? Visibility.Visible : Visibility.Hidden;
                return;
            }
            LinkVisible = Visibility.Hidden;
        }

        /// <summary>
        /// 根据Keydown和Visible刷新Image路径
        /// </summary>
        /// <param name="isVisible"></param>
        public void SetImages(bool isVisible) 
        {
            // Stores visibility straight into the field, so calling this without going through the
            // Show setter updates the paths without a change notification.
            _show = isVisible;
            switch ((EventIndex)EventId)
            {
                // Button and wheel icons depend on Keydown, so Keydown must be set before this
                // runs to get the matching icon.
                case EventIndex.BUTTON:
                    ImgType = GetIcon("Mouse", isVisible);
                    ImgKeydown = Keydown ? GetIcon("Keydown", isVisible) : GetIcon("KeyUp", isVisible);
                    // The link icon goes straight into the field, bypassing the ImgLink setter.
                    _imgLink = GetIcon("Link", isVisible);
                    break;
                case EventIndex.WHEEL:
                    ImgType = GetIcon("Mouse", isVisible);
                    ImgKeydown = Keydown ? GetIcon("ScrollDown", isVisible) : GetIcon("ScrollUp", isVisible);
                    break;
                case EventIndex.CURSOR:
                    ImgType = GetIcon("Mouse", isVisible);
                    ImgKeydown = GetIcon("MouseMove", isVisible);
                    break;
                case EventIndex.KEY_MAKE:
                    ImgType = GetIcon("Keyboard", isVisible);
                    ImgKeydown = GetIcon("Keydown", isVisible);
                    _imgLink = GetIcon("Link", isVisible);
                    break;
                case EventIndex.KEY_BREAK:
                    ImgType = GetIcon("Keyboard", isVisible);
                    ImgKeydown = GetIcon("Keyup", isVisible);
                    _imgLink = GetIcon("Link", isVisible);
                    break;
                case EventIndex.DELAY_1:
                case EventIndex.DELAY_2:
                case EventIndex.DELAY_3:
                case EventIndex.DELAY_RND:
                    ImgType = GetIcon("Delay", isVisible);
                    break;
                // These kinds set no type or state icon and keep whatever paths they already had.
                case EventIndex.NA:
                    break;
                case EventIndex.POWER_MAKE:
                    break;
                case EventIndex.POWER_BREAK:
                    break;
                case EventIndex.MEDIA_MAKE:
                    break;
                case EventIndex.MEDIA_BREAK:
                    break;
                case EventIndex.DIGITIZER:
                    break;
                case EventIndex.END:
                    break;
                default:
                    break;
            }
            // Hidden rows get the disabled eye icon and show the eye marker through EyeVisible.
            ImgVisible = _show ? "/Images/MacroIcon/Visible_Lanberio.png" : "/Images/MacroIcon/Visible_Disable.png";
            EyeVisible = _show ? Visibility.Hidden : Visibility.Visible;
        }
        #endregion
    }

    /// <summary>
    /// Undo and redo history kept as stacks of whole-collection snapshots made with
    /// ObjectOperator.Clone. Each operation takes the current collection, pushes a snapshot of it
    /// onto the opposite stack, returns the restored snapshot and then refreshes both enable flags.
    /// </summary>
    public class MacroStack : NotificationBase
    {
        private bool _undoEnable = false;
        private bool _redoEnable = false;

        public Stack<ObservableCollection<MacroData>> UndoStack = new Stack<ObservableCollection<MacroData>>();
        public Stack<ObservableCollection<MacroData>> RedoStack = new Stack<ObservableCollection<MacroData>>();
        public MacroStack()
        {

        }

        public bool UndoEnable
        {
            set { SetValue(ref _undoEnable, value); }
            get { return _undoEnable; }
        }

        public bool RedoEnable
        {
            set { SetValue(ref _redoEnable, value); }
            get { return _redoEnable; }
        }

        public ObservableCollection<MacroData> Reload(ObservableCollection<MacroData> macroSource)
        {
            // Walks back to the oldest snapshot: with undo holding A,B,C (C on top) and current D,
            // redo receives D, C, B, undo ends empty and A is returned; with an empty undo stack
            // the result is null.
            RedoStack.Push(ObjectOperator.Clone(macroSource));
            ObservableCollection<MacroData> macroTmp = null;
            while (UndoStack.Count > 0)
            {
                macroTmp = ObjectOperator.Clone(UndoStack.Pop());
                if (UndoStack.Count > 0)
                    RedoStack.Push(ObjectOperator.Clone(macroTmp));
            }
            UndoEnable = UndoStack.Count != 0 ? true : false;
            RedoEnable = RedoStack.Count != 0 ? true : false;
            return macroTmp;
        }

        public ObservableCollection<MacroData> Undo(ObservableCollection<MacroData> macroSource)
        {
            // The current state goes onto redo even when undo is empty, and in that case null is
            // returned.
            RedoStack.Push(ObjectOperator.Clone(macroSource));
            ObservableCollection<MacroData> macroTmp = null;
            if (UndoStack.Count != 0)
                macroTmp = ObjectOperator.Clone(UndoStack.Pop());
            UndoEnable = UndoStack.Count != 0 ? true : false;
            RedoEnable = RedoStack.Count != 0 ? true : false;
            return macroTmp;
        }

        public ObservableCollection<MacroData> Redo(ObservableCollection<MacroData> macroSource)
        {
            // Mirror of Undo: the current state goes onto undo and the top of redo is returned, or
            // null when redo is empty.
            UndoStack.Push(ObjectOperator.Clone(macroSource));
            ObservableCollection<MacroData> macroTmp = null;
            if (RedoStack.Count != 0)
                macroTmp = ObjectOperator.Clone(RedoStack.Pop());
            RedoEnable = RedoStack.Count != 0 ? true : false;
            UndoEnable = UndoStack.Count != 0 ? true : false;
            return macroTmp;
        }

        public void MacroRecord(ObservableCollection<MacroData> macroData)
        {
            // Callers record the state before an edit; redo is not cleared here, so earlier redo
            // entries remain.
            ObservableCollection<MacroData> currentData = ObjectOperator.Clone(macroData);
            UndoStack.Push(currentData);
            UndoEnable = UndoStack.Count != 0 ? true : false;
            RedoEnable = RedoStack.Count != 0 ? true : false;
        }

        public void Clear()
        {
            UndoStack.Clear();
            RedoStack.Clear();
            UndoEnable = false;
            RedoEnable = false;
        }
    }
    #endregion
}
