/*
 * Holds one key or button assignment, made of a key id, a function id and a five-byte payload, and
 * derives a display name and icon paths from it. Setting FunctionId asks the virtual
 * GetSelectedFunctionItem for an icon item and stores it in IconID, whose setter runs
 * RefreshIconAndName; that picks a localized name, often through GetShortcutName,
 * GetShortcutLanguageId and the static shortcut tables. So Data, Context, Name and the device must
 * be set before FunctionId, which is the order the full constructor and Copy follow. Compare,
 * CompareFunction and ToKeyButtonParam match against or convert to KeyButtonUnit.
 */
using System;
using System.Linq;
using ToolLibrary;
using LangLibrary;

namespace BelteTor
{
    [Serializable]
    public class KeyButtonParamBase : NotificationBase
    {
        /// <summary>
        /// Excluded from serialization, so a deserialized instance holds null here. The KeyId
        /// setter casts this field to IInputDevice and the Media case tests it for HyOHIDDevice, so
        /// it must be set before either runs.
        /// </summary>
        [NonSerialized]
        protected DeviceBase s_device;
        /// <summary>
        /// Only stores the device: Data stays all zero, IsEnabled false, and ImgNormal and
        /// ImgSelected null. No name refresh runs until FunctionId or IconID is set.
        /// </summary>
        public KeyButtonParamBase(DeviceBase device)
        {
            this.s_device = device;
        }
        /// <summary>
        /// Assignment order matters here. The device is stored before KeyId so its setter can look
        /// up TrueName, and FnLayer goes before ID so Index gets the right prefix. Data comes
        /// before FunctionId because setting FunctionId immediately refreshes Name and the icon
        /// from the payload.
        /// </summary>
        public KeyButtonParamBase(int id, int keyId, byte functionId, byte[] data, DeviceBase device, bool isCustom = false,bool fnLayer=false)
        {
            this.IsEnabled = true;
            this.s_device = device;
            // Starting image; setting it also fills ImgSelected with the Hover variant of the same
            // path.
            this.ImgNormal = "/Images/ButtonFunction/Default_Normal.png";
            FnLayer = fnLayer;
            this.ID = id;
            this.KeyId = keyId;
            // Copies exactly the first five bytes, so data must hold at least five. A shorter
            // array makes Buffer.BlockCopy throw ArgumentException, and null throws
            // ArgumentNullException.
            Buffer.BlockCopy(data, 0, this.Data, 0, 5);
            this.IsCustom = isCustom;
            this.ItemHight = 36;
            // Kept last: this triggers GetSelectedFunctionItem and RefreshIconAndName. These may
            // replace the default image set above and read KeyId, TrueName and Data, so all of
            // them must already be set.
            this.FunctionId = functionId;
        }

        /// <summary>
        /// Read only by the ID setter; changing it later does not update Index until ID is assigned
        /// again.
        /// </summary>
        protected bool FnLayer = false;
        private string _index;
        /// <summary>
        /// Filled by the ID setter as a one-based label; a direct assignment lasts only until ID is
        /// set again.
        /// </summary>
        public string Index
        {
            get { return _index; }
            set
            {
                base.SetValue(ref _index, value, true, "Index");
            }
        }

        private string _name;
        public string Name
        {
            get { return _name; }
            set
            {
                base.SetValue(ref _name, value, true, "Name");
            }
        }

        /// <summary>
        /// The device's own string for KeyId, filled by the KeyId setter. RefreshIconAndName falls
        /// back to it as the Name for DefaultMode, for values no case matches, and for the
        /// PowerPoint play key.
        /// </summary>
        private string _trueName;
        public string TrueName
        {
            get { return _trueName; }
            set
            {
                base.SetValue(ref _trueName, value, true, "TrueName");
            }
        }

        /// <summary>
        /// Five-byte function payload whose layout depends on FunctionId. For key sends, byte 0 is
        /// a modifier bit mask and the following bytes are key codes; for consumer codes, bytes 0
        /// and 1 form a big-endian 16-bit value. Editing its bytes raises no change notification
        /// and does not refresh Name; that happens only when FunctionId or IconID is set
        /// afterwards.
        /// </summary>
        public byte[] Data = new byte[5] { 0, 0, 0, 0, 0 };

        private int _id;
        public int ID
        {
            get { return _id; }
            set
            {
                // Index is one-based and prefixed on the Fn layer: an id of 0 gives "1", or "Fn-1"
                // when FnLayer is true. It is written before ID is stored.
                this.Index = this.FnLayer ? string.Format("Fn-{0}", value + 1) : string.Format("{0}", value + 1); ;
                base.SetValue(ref _id, value, true, "ID");
            }
        }

        private int _keyId;
        public int KeyId
        {
            get { return _keyId; }
            set
            {
                // TrueName is looked up before the key id is stored. The cast throws
                // InvalidCastException if the device does not implement IInputDevice, and a null
                // device throws NullReferenceException.
                this.TrueName = ((IInputDevice)s_device).GetKeyString(value);
                base.SetValue(ref _keyId, value, true, "KeyId");
            }
        }

        private byte _functionId = 0;
        public byte FunctionId
        {
            get { return _functionId; }
            set
            {
                // Stored first because the IconID setter then passes this.FunctionId into
                // RefreshIconAndName. Storing it after the IconID assignment would refresh with
                // the previous function id.
                base.SetValue(ref _functionId, value, true, "FunctionId");
                // The base GetSelectedFunctionItem returns -1; an override decides which
                // FunctionItem the function id and payload belong to.
                this.IconID = this.GetSelectedFunctionItem(value,Data);
            }
        }

        /// <summary>
        /// Free text that the Profile case shows as the name for SwitchConfig, and that the
        /// PowerPoint play-key rule overwrites with TrueName.
        /// </summary>
        private string _context;
        public string Context
        {
            get { return _context; }
            set
            {
                base.SetValue(ref _context, value, true, "Context");
            }

        }

        private int _iconId;
        public int IconID
        {
            get { return _iconId; }
            set
            {
                // The refresh runs before _iconId is stored and receives the new value directly,
                // so RefreshIconAndName does not depend on the stored IconID.
                this.RefreshIconAndName(value, this.FunctionId, this.Data);
                base.SetValue(ref _iconId, value, true, "IconID");
            }
        }

        private bool _isCustom = false;
        public bool IsCustom
        {
            get { return _isCustom; }
            set
            {
                base.SetValue(ref _isCustom, value, true, "IsCustom");
            }
        }

        private string _imgNormal;

        public string ImgNormal
        {
            get { return _imgNormal; }
            set
            {
                // Setting the normal image also derives the hover image by replacing every
                // "Normal" in the path with "Hover": "/Images/ButtonFunction/Macro_Normal.png"
                // becomes "/Images/ButtonFunction/Macro_Hover.png". An unchanged value skips both
                // updates and the notification. A new null value throws NullReferenceException at
                // the Replace call.
                if (value != _imgNormal)
                {
                    _imgNormal = value;
                    ImgSelected = value.Replace("Normal", "Hover");
                    NotifyPropertyChanged("ImgNormal");
                }

            }
        }

        private string _imgSelected;

        public string ImgSelected
        {
            get { return _imgSelected; }
            set
            {
                base.SetValue(ref _imgSelected, value, true, "ImgSelected");
            }
        }

        private int _itemHight;

        /// <summary>
        /// Row height for the item; the full constructor sets 36 and Copy carries it over.
        /// </summary>
        public int ItemHight
        {
            get { return _itemHight; }
            set { base.SetValue(ref _itemHight, value, true, "ItemHight"); }
        }

        private bool _isEnabled;

        /// <summary>
        /// True from the full constructor; the device-only constructor leaves it false, and Copy
        /// does not touch it.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { base.SetValue(ref _isEnabled, value, true, "IsEnabled"); }
        }


        /// <summary>
        /// Copies another instance's assignment property by property, so each setter fires. ID and
        /// KeyId rebuild Index and TrueName from this instance's own FnLayer and device, and
        /// TrueName is then overwritten with the source's value. FunctionId goes last because its
        /// setter refreshes Name and the image from Data and Context, which must already hold the
        /// source's values.
        /// </summary>
        public void Copy(KeyButtonParamBase paramBase)
        {
            this.ID = paramBase.ID;
            this.KeyId = paramBase.KeyId;
            // Payload bytes are copied into this instance's own array rather than sharing the
            // source's, so later edits to either side stay separate.
            Buffer.BlockCopy(paramBase.Data, 0, this.Data, 0, 5);
            // Name is set before FunctionId so that cases which keep the current name, such as
            // Macro, Program, Text and AIButton, end up with the source's name. Other cases
            // overwrite it.
            this.Name = paramBase.Name;
            this.TrueName = paramBase.TrueName;
            this.IsCustom = paramBase.IsCustom;
            this.ItemHight = paramBase.ItemHight;
            // Formatting produces a new string and turns a null Context into an empty one, since
            // string.Format writes null arguments as empty.
            this.Context = string.Format("{0}", paramBase.Context);
            // Must stay last: assigning it runs GetSelectedFunctionItem and RefreshIconAndName
            // against the data, context and name copied above.
            this.FunctionId = paramBase.FunctionId;
        }

        /// <summary>
        /// Localized captions of the shortcut categories, in array order.
        /// </summary>
        public static LangKey[] SHORTCUTCLASS_LANG_ID = new LangKey[] { LangKey.SHORTCUTCLASS_EDIT, LangKey.SHORTCUTCLASS_WINMANAGE,
                                                                            LangKey.SHORTCUTCLASS_ADVOFFICE,LangKey.SHORTCUTCLASS_SYSMANAGE,
                                                                            LangKey.SHORTCUTCLASS_ASSIST, LangKey.SHORTCUTCLASS_VIRTUALDESKTOP,
                                                                            LangKey.SHORTCUTCLASS_APPLINKCUT
        };
        public enum ShortcutClass
        {
            Edit = 0,
            AdvOffice = 1,
            WinManage = 2,
            SysManage = 3,
            Assist = 4,
            VirtualDesktop = 5,
            AppLinkShortCut = 6,
            Others = 7
        };
        /// <summary>
        /// Each key's position in these tables is the index GetShortcutLanguageId reads; for
        /// example, SHORTCUT_EDIT_LANG_ID[0] is used for Left Ctrl with key code 27. Inserting or
        /// reordering entries therefore changes which name a saved assignment shows.
        /// </summary>
        public static LangKey[] SHORTCUT_EDIT_LANG_ID = new LangKey[] {
              LangKey.SHORTCUT_EDIT_COPY
              , LangKey.SHORTCUT_EDIT_SELECTALL
              ,LangKey.SHORTCUT_EDIT_PASTE,LangKey.SHORTCUT_EDIT_SAVE,
              LangKey.SHORTCUT_EDIT_FIND,LangKey.SHORTCUT_EDIT_CUT,LangKey.SHORTCUT_EDIT_UNDO,LangKey.SHORTCUT_EDIT_REDO
        };
        public static LangKey[] SHORTCUT_OFFICE_LANG_ID = new LangKey[] {
              LangKey.SHORTCUT_OFFICE_EXCEL_SUM, LangKey.SHORTCUT_OFFICE_EXCEL_AUTOFORMAT,
              LangKey.SHORTCUT_OFFICE_WORD_VIEWREADINGLAYOUT,LangKey.SHORTCUT_OFFICE_WORD_SHOWCLEARFORMAT,
              LangKey.SHORTCUT_OFFICE_TOOLS_SPELLING,LangKey.SHORTCUT_OFFICE_TOOLS_STOP,
              LangKey.SHORTCUT_OFFICE_POWERPOINT_SHOWALLSLIDE,LangKey.SHORTCUT_OFFICE_POWERPOINT_SLIDEPLAY,
              LangKey.SHORTCUT_OFFICE_POWERPOINT_VIEWCONTENT,LangKey.SHORTCUT_OFFICE_POWERPOINT_ENDVIEW,
              LangKey.SHORTCUT_CENTER_SHOW
        };
        public static LangKey[] SHORTCUT_WINDOWS_LANG_ID = new LangKey[] {
            LangKey.SHORTCUT_WINDOWS_SWITCHAPP, LangKey.SHORTCUT_WINDOWS_SWITCHTABS,
            LangKey.SHORTCUT_WINDOWS_SWITCHMULTISCREEN,LangKey.SHORTCUT_WINDOWS_SAVSHOTFULLSCREEN,
            LangKey.SHORTCUT_WINDOWS_CLOSEWINDOWS,LangKey.SHORTCUT_WINDOWS_MINIMIZE
        };
        public static LangKey[] SHORTCUT_SYSTEM_LANG_ID = new LangKey[] {
            LangKey.SHORTCUT_SYSTEM_REFRESH, LangKey.SHORTCUT_SYSTEM_EMAL,
              LangKey.SHORTCUT_SYSTEM_COMPUTER,LangKey.SHORTCUT_SYSTEM_RECYCLE
        };

        public static LangKey[] SHORTCUT_ASSIST_LANG_ID = new LangKey[] {
            LangKey.SHORTCUT_ASSIST_CAPTURE,LangKey.SHORTCUT_ASSIST_APPMODE,
            LangKey.SHORTCUT_ASSIST_CANCEL,LangKey.SHORTCUT_ASSIST_ADAPTIVE
        };
        public static LangKey[] SHORTCUT_VIRTUAL_DESKTOP_LANG_ID = new LangKey[] {
             LangKey.SHORTCUT_VIRTUAL_NEW,LangKey.SHORTCUT_VIRTUAL_RIGHT, LangKey.SHORTCUT_VIRTUAL_LEFT,
             LangKey.SHORTCUT_VIRTUAL_TASKVIEW,LangKey.SHORTCUT_VIRTUAL_CLOSE
        };
        public static LangKey[] SHORTCUT_OTHERS_LANG_ID = new LangKey[] {
             LangKey.SHORTCUT_OTHERS_DUBAI,LangKey.SHORTCUT_OTHERS_SCREENDARK,
             LangKey.SHORTCUT_OTHERS,
        };
        /// <summary>
        /// Mixes app-link keys with some edit keys; GetShortcutLanguageId reads indexes 2, 3 and 5
        /// to 11 of it.
        /// </summary>
        public static LangKey[] SHORTCUT_LINKAPP_LANG_ID = new LangKey[] {
             LangKey.SHORTCUT_EDIT_REDO,LangKey.SHORTCUT_EDIT_FIND,
             LangKey.SHORTCUT_APPLINK_SPIRITNOTE,LangKey.SHORTCUT_APPLINK_CALCULATOR,
             LangKey.SHORTCUT_APPLINK_ONENOTE,LangKey.SHORTCUT_APPLINK_SNIPPINGTOOL,
             LangKey.SHORTCUT_EDIT_COPY,LangKey.SHORTCUT_APPLINK_SCREENSHOT,
             LangKey.SHORTCUT_APPLINK_ONEDRIP, LangKey.SHORTCUT_APPLINK_PRINTSCREEN,LangKey.SHORTCUT_APPLINK_STORAGE,
             LangKey.SHORTCUT_APPLINK_HYPERLINK
        };

        /// <summary>
        /// Returns the display name of a shortcut-style assignment. For function id 11 or SendKeys
        /// with a Left or Right Shift mask in data[0], the name comes from the shift key list
        /// matched on data[1]. Every other input goes through GetShortcutLanguageId and the
        /// language table.
        /// </summary>
        public static string GetShortcutName(byte functionId, byte[] data)
        {
            string name = string.Empty;
            if (functionId == 11 || functionId == (byte)UsageType.SendKeys)
            {
                if (data[0] == (byte)BelteTor.KeysOperator.KeyBoardMask.LeftShift ||
                    data[0] == (byte)BelteTor.KeysOperator.KeyBoardMask.RightShift)
                {
                    // Scans the whole list without stopping, so if several entries share data[1]
                    // the last one wins. With no match, the result stays an empty string, which
                    // the Keyboard case in RefreshIconAndName treats as not found.
                    foreach (var item in KeysOperator.usage_id_str_list_shift)
                    {
                        if (data[1] == item.usageId)
                        {
                            name = item.str;
                        }
                    }
                }
                else
                {
                    // Non-shift masks use the same language lookup as the other function ids; an
                    // unmatched combination passes the -1 key to Language.GetText.
                    name = LangLibrary.Language.GetText(GetShortcutLanguageId(functionId, data));
                }
            }
            else
            {
                name = LangLibrary.Language.GetText(GetShortcutLanguageId(functionId, data));
            }
            return name;
        }
        /// <summary>
        /// Maps a function id and payload to the language key of a known shortcut, first by
        /// function type and then by exact byte values. Unrecognised input returns the -1 key set
        /// at the start. The table indexes used below are fixed, so they must stay in step with the
        /// table order.
        /// </summary>
        public static LangKey GetShortcutLanguageId(byte functionId, byte[] data)
        {
            LangKey id = (LangKey)(-1);
            if (functionId == (byte)UsageType.Consumer)
            {
                // Consumer codes are read big-endian from the first two bytes: data = {0x01, 0x94,
                // ...} gives 0x0194 and selects SHORTCUT_OFFICE_LANG_ID[8].
                int res = (data[0] << 8) | data[1];
                if (0x0194 == res)
                {
                    id = SHORTCUT_OFFICE_LANG_ID[8];

                }
                else if (0x0223 == res)
                {
                    id = SHORTCUT_OFFICE_LANG_ID[7];
                }
                else if (0x0221 == res)
                {
                    id = SHORTCUT_OFFICE_LANG_ID[0];
                }
            }
            else if (functionId == (byte)UsageType.Dpi)
            {

                // Either of the first two bytes being 130 is enough to match.
                if (130 == data[0] || 130 == data[1])
                {
                    id = SHORTCUT_SYSTEM_LANG_ID[2];
                }
            }
            else if (functionId == (byte)UsageType.SendKeys)
            {
                // For key sends, data[0] is the modifier bit mask and data[1] the first key code.
                // Each branch below needs an exact mask, so a mask with one extra modifier bit
                // matches none of them.
                int keyId = data[1];
                if (data[0] == (byte)BelteTor.KeysOperator.KeyBoardMask.LeftCtrl)
                {
                    //如果是Ctrl
                    if (keyId == 27)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[0];
                    }
                    else if (keyId == 6)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[1];
                    }
                    else if (keyId == 25)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[2];
                    }
                    else if (keyId == 22)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[3];
                    }
                    else if (keyId == 19)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[4];
                    }
                    else if (keyId == 29)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[5];
                    }
                    else if (keyId == 28)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[6];
                    }
                    else if (keyId == 4)
                    {
                        id = SHORTCUT_EDIT_LANG_ID[7];
                    }
                    else if (keyId == 46)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[2];
                    }
                    else if (keyId == 45)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[3];
                    }
                    else if (keyId == 7)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[2];
                    }
                    else if (keyId == 23)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[3];
                    }
                    else if (keyId == 8)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[5];
                    }
                    else if (keyId == 14)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[6];
                    }
                }
                else if (data[0] == 8)
                {
                    if (keyId == 22)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[0];
                    }
                    else if (keyId == 82)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[4];
                    }
                    else if (keyId == 16)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[5];
                    }
                    else if (keyId == 21)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[10];
                    }
                    else if (keyId == 7)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[0];
                    }
                    else if (keyId == 15)
                    {
                        id = SHORTCUT_SYSTEM_LANG_ID[0];
                    }
                    else if (keyId == 55)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[5];
                    }
                    else if (keyId == 19)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[1];
                    }
                    else if (keyId == 54)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[1];
                    }
                    else if (keyId == 27)
                    {
                        id = SHORTCUT_SYSTEM_LANG_ID[3];
                    }
                    else if (keyId == 10)
                    {
                        id = SHORTCUT_ASSIST_LANG_ID[2];
                    }
                    else if (keyId == 46)
                    {
                        id = SHORTCUT_ASSIST_LANG_ID[1];
                    }
                    else if (keyId == 11)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[6];
                    }
                    else if (keyId == 43)
                    {
                        id = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[4];
                    }
                    else if (keyId == 8)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[9];
                    }
                }
                else if (data[0] == 9)
                {
                    if (keyId == 18)
                    {
                        id = SHORTCUT_ASSIST_LANG_ID[0];
                    }
                    else if (keyId == 7)
                    {
                        id = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[0];
                    }
                    else if (keyId == 80)
                    {
                        id = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[1];
                    }
                    else if (keyId == 79)
                    {
                        id = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[2];
                    }
                    else if (keyId == 61)
                    {
                        id = SHORTCUT_VIRTUAL_DESKTOP_LANG_ID[3];
                    }
                }
                else if (data[0] == 3)
                {
                    if (keyId == 41)
                    {
                        id = SHORTCUT_SYSTEM_LANG_ID[1];
                    }
                }
                else if (data[0] == 10)
                {
                    if (keyId == 22)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[4];
                    }
                }
                else if (data[0] == 4)
                {
                    if (keyId == 43)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[2];
                    }
                    else if (keyId == 61)
                    {
                        id = SHORTCUT_WINDOWS_LANG_ID[3];
                    }
                }
                else if (data[0] == 0)
                {
                    if (data[1] == (byte)KeysOperator.KeyName.LeftGui &&
                          data[2] == 15)
                    {
                        id = SHORTCUT_SYSTEM_LANG_ID[0];
                    }

                    if (data[1] == (byte)KeysOperator.KeyName.LeftGui &&
                       data[2] == 19)
                    {
                        id = SHORTCUT_OFFICE_LANG_ID[1];
                    }

                    if (data[1] == (byte)KeysOperator.KeyName.LeftGui &&
                        data[2] == 43)
                    {
                        id = LangKey.SHORTCUT_OFFICE_POWERPOINT_POWERPLAY;
                    }
                    if (data[1] == 15 &&
                    data[2] == 44)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[7];
                    }

                    if (data[1] == 16 &&
                data[2] == 44)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[8];
                    }
                    if (data[1] == 6 &&
            data[2] == 44)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[9];
                    }
                    if (data[1] == 8 &&
        data[2] == 44)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[10];
                    }

                    // The only three-key combination; it also checks data[3].
                    if (data[1] == 23 &&
         data[2] == 21 && data[3] == 44)
                    {
                        id = SHORTCUT_LINKAPP_LANG_ID[11];
                    }
                }
            }
            else if (functionId == (byte)UsageType.AssistFunction)
            {
                // Any AssistFunction payload maps to the same assist entry.
                id = SHORTCUT_ASSIST_LANG_ID[3];

            }
            return id;
        }

        /// <summary>
        /// Sets Name and, for most items, ImgNormal (and with it ImgSelected) from the icon item,
        /// the function id and the payload. Cases that do not assign Name leave the previous one in
        /// place when a branch matches no function id. Three rules run after the switch: the
        /// PowerPoint play key, a null-name guard and the DPI-cycle suffix.
        /// </summary>
        public void RefreshIconAndName(int iconId, byte functionId, byte[] data)
        {
            // iconId is cast to FunctionItem; values matching no case take the default branch and
            // show TrueName with the default image.
            switch ((FunctionItem)iconId)
            {
                // The None item changes only Name, never the image, and only for the function ids
                // tested here.
                case FunctionItem.None:
                    {
                        if (functionId == (byte)UsageType.DisableForwheelRotatiion)//滚轮停用
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_DISALBEWHEEL);
                        }
                        else if (functionId == (byte)UsageType.DisableMouseButton)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_DISALBE_MOUSE);
                        }
                        else if (functionId == (byte)UsageType.ProductInfo)//产品信息
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_PRODUCT_INFO);
                        }
                        else if (functionId == (byte)UsageType.ProductMode)//产品模式
                        {
                            // Payload byte 0 chooses between the two mode names; any other value
                            // leaves Name unchanged.
                            if (data[0] == 0)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_PLAYER_MODE);
                            }
                            else if (data[0] == 1)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_GAMING_MODE);
                            }

                        }
                        else if (functionId == (byte)UsageType.ResetOtherLight)//重置其他灯光
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_RESTOREOTHERLIGHT);
                        }
                        else if (functionId == (byte)UsageType.ControlMarsMode)
                        {
                            // This function id and the next one set a name only when data[0] is 0,
                            // and then only for data[1] of 0 or 1.
                            if (data[0] == 0)
                            {
                                if (data[1] == 0)
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MARS_MODE);
                                }
                                else if (0x01 == data[1])
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MARS_ON);
                                }

                            }
                        }
                        else if (functionId == (byte)UsageType.ControlFourDirectionMode)
                        {
                            if (data[0] == 0)
                            {
                                if (data[1] == 0)
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MARS_MODE);
                                }
                                else if (0x01 == data[1])
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MARS_ON);
                                }

                            }
                        }
                        else if (functionId == (byte)UsageType.LiftOffDistance)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_LIFTD);
                        }
                        else if (functionId == (byte)UsageType.ChangeMice)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_CHANGEMICE);
                        }
                        else if (functionId == (byte)UsageType.KaKaMode)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_KaKaMode);
                        }
                        else if (functionId == (byte)UsageType.CloseDeepSleep)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_CloseDeepSleep);
                        }
                        else if (functionId == (byte)UsageType.AdaptiveKey)
                        {
                            // AdaptiveKey chooses by data[0]: 64 or 77 gives the mouse-setting
                            // text, 160 to 165 inclusive the special-key text, and anything else
                            // the desktop text.
                            if (data[0] == 64 || data[0] == 77)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MOUSESETTING);
                            }
                            else if (data[0] >= 160 && data[0] <= 165)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_SPECIAL_KEY);
                            }
                            else
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_DESKTOP);
                            }

                        }
                    }
                    break;
                // Shows the device's own key name with the default image.
                case FunctionItem.DefaultMode:
                    {
                        this.Name = this.TrueName;
                        this.ImgNormal = "/Images/ButtonFunction/Default_Normal.png";
                    }
                    break;
                case FunctionItem.Keboard:
                    {
                        this.ImgNormal = "/Images/ButtonFunction/KbFunction_Normal.png";
                        // Only function id 11 or SendKeys gets a name here; other function ids in
                        // this item change only the image.
                        if (functionId == (byte)UsageType.SendKeys || functionId == 11)
                        {
                            // Cleared first so that, with no modifier and no second key, the empty
                            // name makes the fallback below spell out the key.
                            this.Name = "";
                            bool chooseBased = false;
                            if (data[0] == 0)
                            {
                                // A known shortcut is looked up only when a second key is present.
                                if (data[2] != 0)
                                {
                                    Name = GetShortcutName(functionId, data);
                                }
                                // Fallback when there is no modifier: the key name of data[1],
                                // plus " + " and the name of data[2] when that byte is nonzero and
                                // has a readable name.
                                if (Name == "" || Name == "NULL")
                                {
                                    this.Name = string.Format("{0}", BelteTor.KeysOperator.GetKeyString(data[1]));
                                    if (data[2] != 0)
                                    {
                                        string keyName = BelteTor.KeysOperator.GetKeyString(data[2]);
                                        if (keyName != "" && keyName != "NULL")
                                        {
                                            Name = Name + " + " + keyName;
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // With modifiers, the shortcut tables are tried only when a key is
                                // present. A miss, or a modifier-only payload, spells the
                                // combination out.
                                if (data[1] != 0)
                                {
                                    Name = GetShortcutName(functionId, data);
                                    if (Name == "" || Name == "NULL")
                                    {
                                        chooseBased = true;
                                    }
                                }
                                else
                                {
                                    chooseBased = true;
                                }
                            }
                            if (chooseBased)
                            {
                                int keyId = 0;
                                int maskCode = data[0];
                                string tempName = "";
                                // Walks the mask from bit 0 to bit 7 and appends each set
                                // modifier's name, joined by " + ". For example, data = {0x05, k,
                                // 0, ...} sets bits 0 and 2 and gives the Left Control name, then
                                // the Left Alt name, then the name of key k. This path is reached
                                // only with a nonzero mask, so tempName is never empty when the
                                // keys are appended.
                                for (int i = 0; i < 8; i++)
                                {
                                    if (((1 & (maskCode >> i)) == 1))
                                    {
                                        switch (i)
                                        {
                                            case 0:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.LeftControl);
                                                }
                                                break;
                                            case 1:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.LeftShift);
                                                }
                                                break;
                                            case 2:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.LeftAlt);
                                                }
                                                break;
                                            case 3:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.LeftGui);
                                                }
                                                break;
                                            case 4:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.RightControl);
                                                }
                                                break;
                                            case 5:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.RightShift);
                                                }
                                                break;
                                            case 6:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.RightAlt);
                                                }
                                                break;
                                            case 7:
                                                {
                                                    keyId = (int)(KeysOperator.KeyName.RightGui);
                                                }
                                                break;
                                        }
                                        if (tempName == "")
                                        {
                                            tempName = string.Format("{0}", KeysOperator.GetKeyString((byte)(keyId)));
                                        }
                                        else
                                        {
                                            tempName = tempName + " + " + string.Format("{0}", KeysOperator.GetKeyString((byte)(keyId)));
                                        }
                                    }
                                }
                                if (data[1] != 0)
                                {
                                    tempName = tempName + " + " + string.Format("{0}", BelteTor.KeysOperator.GetKeyString(data[1]));
                                }
                                // The second key is added only alongside a first key, so a payload
                                // with data[1] zero and data[2] set shows only the modifiers.
                                if (data[2] != 0 && data[1] != 0)
                                {
                                    tempName = tempName + " + " + string.Format("{0}", BelteTor.KeysOperator.GetKeyString(data[2]));
                                }
                                this.Name = tempName;
                            }
                        }
                    }
                    break;
                case FunctionItem.Mouse:
                    {
                        this.ImgNormal = "/Images/ButtonFunction/MouseFunction_Normal.png";
                        // Mouse names read this.Data rather than the data argument. The two agree
                        // when the caller passes this instance's Data, as the IconID setter does.
                        if (functionId == (byte)UsageType.Mouse || functionId == 3)
                        {
                            Name = MouseBase.GetMouseButtonString(this.Data[0]);
                        }
                        else if (functionId == (byte)UsageType.ClickPostion)
                        {
                            Name = Language.GetText(LangKey.NAME_POSITION_X_Y);
                        }
                        else if (functionId == (byte)UsageType.WheelRotation ||
                            functionId == (byte)UsageType.WheelRotationKbmouse)
                        {
                            // A byte 0 of 0xFF picks the scroll-right text; any other value,
                            // including 0, picks scroll-left.
                            if (Data[0] == 0xFF)
                            {
                                this.Name = Language.GetText(LangKey.NAME_SCROLL_RIGHT);
                            }
                            else
                            {
                                this.Name = Language.GetText(LangKey.NAME_SCROLL_LEFT);
                            }
                        }
                        else if (functionId == (byte)UsageType.Horizontalwheelrolling ||
                            functionId == (byte)UsageType.WheelRotationKbmouse)
                        {
                            // Only 0x01 picks scroll-up; every other byte picks scroll-down.
                            if (Data[0] == 0x01)
                            {
                                this.Name = Language.GetText(LangKey.NAME_SCROLL_UP);
                            }
                            else
                            {
                                this.Name = Language.GetText(LangKey.NAME_SCROLL_DOWN);
                            }
                        }
                        else if (functionId == (byte)UsageType.GestureEvent ||
                            functionId == (byte)UsageType.GestureEventStandardBoard)
                        {
                            // Two 16-bit offsets are built from bytes 0-1 and 2-3, and exactly one
                            // nonzero axis names a direction: negative y down, positive y up,
                            // negative x right, positive x left. A diagonal or zero offset leaves
                            // Name unchanged.
                            int offset_x = DataConvert.ByteToShort(this.Data[0], this.Data[1]);
                            int offset_y = DataConvert.ByteToShort(this.Data[2], this.Data[3]);
                            if (offset_x == 0 && offset_y < 0)
                            {
                                this.Name = Language.GetText(LangKey.NAME_GESTURE_DOWN);
                            }
                            else if (offset_x == 0 && offset_y > 0)
                            {
                                this.Name = Language.GetText(LangKey.NAME_GESTURE_UP);
                            }
                            else if (offset_x < 0 && offset_y == 0)
                            {
                                this.Name = Language.GetText(LangKey.NAME_GESTURE_RIGHT);
                            }
                            else if (offset_x > 0 && offset_y == 0)
                            {
                                this.Name = Language.GetText(LangKey.NAME_GESTURE_LEFT);
                            }
                        }
                        else if (functionId == (byte)UsageType.HorizontalSlcroll)
                        {
                            this.Name = Language.GetText(LangKey.NAME_ROLLER_REWIND);
                        }
                    }
                    break;
                case FunctionItem.Dpi:
                    {
                        this.ImgNormal = "/Images/ButtonFunction/DPI_Normal.png";
                        // Unlisted DPI function ids keep the previous name.
                        if (functionId == (byte)UsageType.AutoDpiAdjust)
                        {
                            this.Name = Language.GetText(LangKey.DPIPROMT_AUTO_DPI);
                        }
                        else if (functionId == (byte)UsageType.PrevDpi)
                        {
                            this.Name = Language.GetText(LangKey.DPIPROMT_DPI_DOWN);
                        }
                        else if (functionId == (byte)UsageType.NextDpi)
                        {
                            this.Name = Language.GetText(LangKey.DPIPROMT_DPI_UP);
                        }
                        else if (functionId == (byte)UsageType.MouseResolutionCircle)
                        {
                            this.Name = Language.GetText(LangKey.DPIPROMT_ACYCLE);
                        }
                        else if (functionId == (byte)UsageType.DpiValueCircle)
                        {
                            this.Name = Language.GetText(LangKey.DPIPROMT_DPICYCLE);
                        }
                    }
                    break;
                case FunctionItem.Macro:
                    {
                        this.ImgNormal = "/Images/ButtonFunction/Macro_Normal.png";
                        // Macro, Program, Text and AIButton keep whatever Name is already set, so
                        // Name has to be assigned before FunctionId, as Copy does.
                        this.Name = this.Name;
                    }
                    break;
                case FunctionItem.Led:
                    {
                        // Led ignores the function id and payload.
                        this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_CHANGELED);
                        this.ImgNormal = "/Images/ButtonFunction/ChangeLed_Normal.png";
                    }
                    break;
                case FunctionItem.Profile:
                    {
                        this.ImgNormal = "/Images/ButtonFunction/ChangeConfig_Normal.png";
                        if (functionId == (byte)UsageType.NextConfig)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_CEXT);
                        }
                        else if (functionId == (byte)UsageType.PrevConfig)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_CPREV);
                        }
                        else if (functionId == (byte)UsageType.FixedPrevConfig)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_FIXEDPREV);
                        }
                        else if (functionId == (byte)UsageType.FixedNextConfig)
                        {
                            this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_FIXEDNEXT);
                        }
                        else if (functionId == (byte)UsageType.SwitchConfig)
                        {
                            // SwitchConfig shows Context as its name, so Context has to be set
                            // before FunctionId for the refresh to pick it up.
                            this.Name = this.Context;
                        }
                    }
                    break;
                case FunctionItem.Media:
                    {
                        // Only Consumer payloads are named. Any other function id leaves both Name
                        // and the image as they were, since this item sets no image.
                        if (functionId == (byte)UsageType.Consumer)
                        {
                            // Same big-endian pairing as GetShortcutLanguageId: {0x00, 0xE9} gives
                            // 0x00E9. The first three codes delegate to GetShortcutName, and codes
                            // with no entry fall through to the desktop text.
                            int res = data[0] << 8 | data[1];
                            if (0x0194 == res)
                            {
                                this.Name = GetShortcutName(functionId, this.Data);
                            }
                            else if (0x0223 == res)
                            {
                                this.Name = GetShortcutName(functionId, this.Data);
                            }
                            else if (0x0221 == res)
                            {
                                this.Name = GetShortcutName(this.FunctionId, this.Data);
                            }
                            else if (0x018A == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_WEB_FORWARD);
                            }
                            else if (0x0192 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_WEB_BACK);
                            }
                            else if (0x00E9 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_VOICE_UP);
                            }
                            else if (0x00EA == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_VOICE_DOWN);
                            }
                            else if (0x00E2 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_MUTE);
                            }
                            else if (0x00CD == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_PLAY_PAUSE);
                            }
                            else if (0x00B7 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_STOP);
                            }
                            else if (0x00B6 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_PLAY_PREVIOUS);
                            }
                            else if (0x00B5 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_PLAY_NEXT);
                            }
                            else if (0x006F == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_LIGHT_UP);
                            }
                            else if (0x0070 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_LIGHT_DOWN);
                            }
                            else if (0xFF01 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_VENDOR_1);
                            }
                            else if (0xFF02 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_VENDOR_2);
                            }
                            else if (0xFF03 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.NAME_BAIDU_KEY);
                            }
                            else if (0x0226 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_STOP);
                            }
                            else if (0x0183 == res)
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.SHORTCUT_MEDIA_PLAYER);
                            }
                            else if (0x0002 == res)
                            {
                                // Code 0x0002 depends on the device type: a HyOHIDDevice shows the
                                // mouse-setting text, and any other device the desktop text.
                                if (s_device is HyOHIDDevice)
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_MOUSESETTING);
                                }
                                else
                                {
                                    this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_DESKTOP);
                                }
                            }
                            else
                            {
                                this.Name = LangLibrary.Language.GetText(LangKey.KEYNAME_DESKTOP);
                            }
                        }
                    }
                    break;
                case FunctionItem.Shortcut:
                    {
                        // Shortcut names come entirely from GetShortcutName, so an unmatched
                        // payload shows whatever Language.GetText returns for the -1 key.
                        this.Name = GetShortcutName(functionId, data);
                        this.ImgNormal = "/Images/ButtonFunction/WindowsKey_Normal.png";
                    }
                    break;
                case FunctionItem.Fn:
                    {
                        this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_FN);
                        this.ImgNormal = "/Images/ButtonFunction/Fn_Normal.png";
                    }
                    break;
                case FunctionItem.Disable:
                    {
                        this.Name = LangLibrary.Language.GetText(LangKey.TOOLTIP_BUTTON_FUNCTION_MOVE_NULL);
                        this.ImgNormal = "/Images/ButtonFunction/Disable_Normal.png";
                    }
                    break;
                case FunctionItem.Program:
                    {
                        this.Name = this.Name;
                        this.ImgNormal = "/Images/ButtonFunction/RunProgram_Normal.png";
                    }
                    break;
                case FunctionItem.Text:
                    {
                        this.Name = this.Name;
                        this.ImgNormal = "/Images/ButtonFunction/TextFunction_Normal.png";
                    }
                    break;
                case FunctionItem.DigitizerTouch:
                    {
                        this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_DIGITIZER);
                        this.ImgNormal = "/Images/ButtonFunction/Digitizer_Normal.png";
                    }
                    break;
                case FunctionItem.Advance:
                    {
                        this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_ADVANCE);
                        this.ImgNormal = "/Images/ButtonFunction/Advance_Normal.png";
                    }
                    break;
                case FunctionItem.AIButton:
                    {
                        this.Name = this.Name;
                        this.ImgNormal = "/Images/ButtonFunction/RunProgram_Normal.png";
                    }
                    break;
                // Report rate sets only the name; the previous image stays.
                case FunctionItem.ReportRate:
                    {
                        this.Name = LangLibrary.Language.GetText(LangKey.FUNCTION_NAME_REPORT_RATE);
                    }
                    break;
                // Shows TrueName with the default image for any value no case covers.
                default:
                    {
                        this.Name = this.TrueName;
                        this.ImgNormal = "/Images/ButtonFunction/Default_Normal.png";
                    }
                    break;
            }
            // Overrides whatever the switch chose: the PowerPoint play key with
            // GeneralDeviceControl shows TrueName and copies it into Context as well.
            if (KeyId == (int)KeysOperator.KeyName.KB_KEYNAME_ID_OFFICE_POWERPOINT_POWERPLAY &&
                functionId == (byte)UsageType.GeneralDeviceControl)
            {
                this.Context = this.Name = TrueName;
            }
            // Guards later string use, for instance when a null TrueName or Context was copied
            // into Name.
            if (null == this.Name)
            {
                this.Name = "";
            }
            // Applies only to ButtonParam instances on the DPI-cycle key: the localized
            // always-active note is appended in parentheses, so "Name" becomes "Name (note)".
            if (this.KeyId == (int)KeysOperator.KeyName.KEY_DPI_CYCLE && this is ButtonParam)
            {
                this.Name = string.Format("{0} ({1})", this.Name, LangLibrary.Language.GetText(LangKey.KEYNAME_DPI_ALWAYSACTIVE));
            }
        }

        /// <summary>
        /// 与其他KeyButtonParamBase参数进行比较
        /// </summary>
        /// <param name="paramBase"></param>
        /// <returns>
        /// true:数据相同;false:数据不相同
        /// </returns>
        public bool Compare(KeyButtonParamBase paramBase)
        {
            // Equal only when KeyId and FunctionId match and all payload bytes are the same, in
            // order; Name, Context and IsCustom are ignored. A null argument throws
            // NullReferenceException.
            bool re = false;
            if (this.KeyId == paramBase.KeyId && this.FunctionId == paramBase.FunctionId)
            {
                re = this.Data.SequenceEqual(paramBase.Data);
            }
            return re;
        }

        /// <summary>
        /// Like Compare but ignores KeyId, so it tells whether two different keys carry the same
        /// function and payload.
        /// </summary>
        public bool CompareFunction(KeyButtonParamBase paramBase)
        {
            bool re = false;
            if (this.FunctionId == paramBase.FunctionId)
            {
                re = this.Data.SequenceEqual(paramBase.Data);
            }
            return re;
        }

        /// <summary>
        /// Same test against a KeyButtonUnit's KeyId, FunctionId and Data.
        /// </summary>
        public bool Compare(KeyButtonUnit param)
        {
            bool re = false;
            if (this.KeyId == param.KeyId && this.FunctionId == param.FunctionId)
            {
                re = this.Data.SequenceEqual(param.Data);
            }
            return re;
        }

        /// <summary>
        /// This base version maps nothing and returns -1. The FunctionId setter stores the result
        /// in IconID, which decides the case RefreshIconAndName takes.
        /// </summary>
        public virtual int GetSelectedFunctionItem(int functionId, byte[] data)
        {
            return -1;
        }

        /// <summary>
        /// Builds a KeyButtonUnit with IsCustom, KeyId, FunctionId and a copy of the five payload
        /// bytes; names, images, Index and Context are not carried over.
        /// </summary>
        public KeyButtonUnit ToKeyButtonParam()
        {
            KeyButtonUnit paraBas = new KeyButtonUnit();
            paraBas.IsCustom = this.IsCustom;
            // In the default unchecked context, KeyId is narrowed to its low eight bits without a
            // range check: 300 becomes 44.
            paraBas.KeyId = (byte)this.KeyId;
            paraBas.FunctionId = this.FunctionId;
            Buffer.BlockCopy(this.Data, 0, paraBas.Data, 0, 5);

            return paraBas;
        }
    }
}
