/*
 * Holds the display state of one key on a key-travel layout and turns a device's travel settings
 * into the texts, colours and tooltip offsets its label shows. A caller creates an instance,
 * either empty or copied from a KeyLabelParam, then calls the SetKeyLabelParam variant that
 * matches the device family. Each variant sets geometry from an optional two-point rectangle and
 * applies any non-zero corner and border values. It then branches on a work mode or function index
 * to fill Context, Description, Description2, Description3 and KeyTravel. IsCustom and the four
 * trigger flags each rewrite BackColor when set, so the order of those assignments decides the
 * final colour, while BindingType separately controls which binding image and hover hint are
 * visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using UiLibrary;
using HidControl;
using System.Windows.Media.TextFormatting;

namespace BelteTor
{
    /// <summary>
    /// Travel, Content, ID, KeyId, ShowTravel, SetValue, NotifyPropertyChanged and the position
    /// fields used below come from TravelLabelParam or its bases; this class adds the styling and
    /// description state that a travel view binds to.
    /// </summary>
    public class KeyTravelLabelParam: TravelLabelParam
    {      
        /// <summary>
        /// A single Theme is shared by every instance because the field is static; s_theme only
        /// wraps it and raises no notification.
        /// </summary>
        private static Theme _theme;

        public static Theme s_theme
        {
            get { return _theme; }
            set { _theme = value; }
        }

        /// <summary>
        /// The initial image pair is the one BindingType assigns for DKS, although _bindingType
        /// starts at DEFAULT. These paths change only when BindingType is set to one of the five
        /// listed functions.
        /// </summary>
        private string _bindingImage= "/Images/KeyTravel/Dks_Purple.png";
        private string _bindingIcon = "/Images/KeyTravel/Dks.png";
        private int _matrixId;
        private double _borderThickness;
        private double _cornerRadius;
        private int _tipVerticalOffset;
        private string _pathData;
        private string _context;
        private Visibility _checkMarkVisibility;
        private bool _isEnabled;
        private int _winLockImageSize;
        private string _backColor;        
        private bool _isCustom;
        /// <summary>
        /// Both tip heights start at 0. The SetKeyLabelParam variants set them to 0, 4, 30 or 40
        /// depending on the mode.
        /// </summary>
        private int _disableTipHigh = 0;
        private int _disableTipHigh1 = 0;
        private bool _isSingleTrigger;
        private bool _isQuickTrigger;
        private string _description;
        private string _description2;
        private string _description3;

        /// <summary>
        /// _bChecked, _keyTravel and the description fields are written through plain setters, so
        /// this class raises no change notification for them.
        /// </summary>
        private bool _bChecked;
        private string _keyTravel;
        private bool _isSingleKeyTriggerEnabled;
        private bool _isQuickTriggerEnabled;
        /// <summary>
        /// _showHoverAdd starts Visible, and _showBindingImage takes the enum default, which for
        /// Visibility is also Visible, until BindingType assigns both.
        /// </summary>
        private System.Windows.Visibility _showHoverAdd = Visibility.Visible;
        private System.Windows.Visibility _showBindingImage;
        private HyKeyTravelFunctionIndex _bindingType= HyKeyTravelFunctionIndex.DEFAULT;

        /// <summary>
        /// Raw parameter objects kept on the instance: SetKeyLabelParamOHID stores
        /// HyKeyTravelParam, and SetKeyLabelParamTg stores TgKeyTravelParam and _deviceBase. No
        /// method in this class reads them back.
        /// </summary>
        public HyKeyParam HyKeyTravelParam;
        public TgTravelKeyParam TgKeyTravelParam;
        public DeviceBase _deviceBase;

        public KeyTravelLabelParam()
        {
        }

        /// <summary>
        /// Copies layout, identity, text and shape fields from an existing KeyLabelParam and takes
        /// Travel from the argument instead; BackColor, the flags and the descriptions stay at
        /// their defaults. Copying PathData matters because the index-based SetKeyLabelParam
        /// methods choose TipVerticalOffset by whether PathData is null.
        /// </summary>
        public KeyTravelLabelParam(KeyLabelParam param, int matriXId, int travel)
        {
            MatrixId = matriXId;
            PosX = param.PosX;
            PosY = param.PosY;
            Width = param.Width;
            Height = param.Height;
            Left = param.Left;
            Top = param.Top;
            Right = param.Right;
            Bottom = param.Bottom;
            ID = param.ID;
            KeyId = param.KeyId;
            Travel = travel;
            Content = param.Content;
            Context = param.Context;
            BorderThickness = param.BorderThickness;
            CornerRadius = param.CornerRadius;
            TipVerticalOffset = param.TipVerticalOffset;
            PathData = param.PathData;
        }

        /// <summary>
        /// Changes only Travel. Context, Description and KeyTravel keep the text computed from the
        /// old value until one of the SetKeyLabelParam methods runs again.
        /// </summary>
        public void SetTravelValue(int travel)
        {
            Travel = travel;
        }

        /// <summary>
        /// The setter rewrites BackColor even when the value is unchanged. True gives
        /// COLOR_SECONDARY at alpha 0x99 and false gives Transparent, replacing any colour another
        /// flag set before.
        /// </summary>
        public bool IsQuickTriggerEnabled
        {
            get { return _isQuickTriggerEnabled; }
            set
            {
                if (value != _isQuickTriggerEnabled)
                {
                    _isQuickTriggerEnabled = value;
                    NotifyPropertyChanged("_isQuickTriggerEnabled");
                }
                // The string uses WPF's #AARRGGBB form; for a colour with R=255, G=0 and B=128 it
                // yields "#99FF0080".
                BackColor = value ? string.Format("#99{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_SECONDARY.R, CustomColor.COLOR_SECONDARY.G, CustomColor.COLOR_SECONDARY.B) : "Transparent"
                    ;
            }
        }

        /// <summary>
        /// Same pattern as IsQuickTriggerEnabled, but with COLOR_THEME at alpha 0x99. The
        /// SetKeyLabelParam methods assign it after IsSingleTrigger, so its colour is the one that
        /// remains.
        /// </summary>
        public bool IsSingleKeyTriggerEnabled
        {
            get { return _isSingleKeyTriggerEnabled; }
            set
            {
                if (value != _isSingleKeyTriggerEnabled)
                {
                    _isSingleKeyTriggerEnabled = value;
                    NotifyPropertyChanged("_isSingleKeyTriggerEnabled");
                }
                BackColor = value ? string.Format("#99{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B) : "Transparent"
                    ;
            }
        }


        /// <summary>
        /// Travel formatted for display by the SetKeyLabelParam variants, for example "1.5" or
        /// "1.500". Nothing in this class parses it back into Travel.
        /// </summary>
        public string KeyTravel
        {
            get { return _keyTravel; }
            set
            {
                _keyTravel = value;
            }
        }

        /// <summary>
        /// Set to true by the rapid-trigger branches; no method here sets it back to false.
        /// </summary>
        public bool BChecked
        {
            get { return _bChecked; }
            set
            {
                _bChecked = value;
            }
        }

        /// <summary>
        /// Description holds the main tooltip line. Description2 and Description3 are filled only
        /// by the rapid-trigger branches, which put the second and third distances there.
        /// </summary>
        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
            }
        }

        public string Description2
        {
            get { return _description2; }
            set
            {
                _description2 = value;
            }
        }

        public string Description3
        {
            get { return _description3; }
            set
            {
                _description3 = value;
            }
        }


        /// <summary>
        /// A lighter tint than IsSingleKeyTriggerEnabled: COLOR_THEME at alpha 0x60. Setting false
        /// writes Transparent, so clearing this flag also clears a colour that another flag set.
        /// </summary>
        public bool IsSingleTrigger
        {
            get { return _isSingleTrigger; }
            set
            {
                if (value != _isSingleTrigger)
                {
                    _isSingleTrigger = value;
                    NotifyPropertyChanged("_isSingleTrigger");
                }
                BackColor= value ? string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B) : "Transparent";
            }
        }

        /// <summary>
        /// Fully opaque COLOR_SECONDARY (alpha 0xFF), the strongest of the four tints. The
        /// rapid-trigger branches set it when index is 2.
        /// </summary>
        public bool IsQuickTrigger
        {
            get { return _isQuickTrigger; }
            set
            {
                if (value != _isQuickTrigger)
                {
                    _isQuickTrigger = value;
                    NotifyPropertyChanged("_isQuickTrigger");
                }
                BackColor = value ? string.Format("#FF{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_SECONDARY.R, CustomColor.COLOR_SECONDARY.G, CustomColor.COLOR_SECONDARY.B) : "Transparent";
            }
        }

        /// <summary>
        /// IsCustom and the four trigger flags all write this colour string, and whichever was set
        /// last decides its value. It stays null until one of them or a caller assigns it.
        /// </summary>
        public string BackColor
        {
            
            get {return _backColor; }
            set
            {
                SetValue(ref _backColor, value);
            }
        }
        
        /// <summary>
        /// Also sets BackColor: true gives COLOR_THEME at alpha 0x60 and false gives Transparent.
        /// The SetKeyLabelParam variants assign it before the trigger flags, so setting it false
        /// resets the colour to Transparent before any tint is applied.
        /// </summary>
        public bool IsCustom
        {
           
            get { return _isCustom; }
            set
            {              
                
                if (value != _isCustom)
                {
                    _isCustom = value;
                    NotifyPropertyChanged("IsCustom");
                }
                BackColor = value ? string.Format("#60{0:X2}{1:X2}{2:X2}", CustomColor.COLOR_THEME.R, CustomColor.COLOR_THEME.G, CustomColor.COLOR_THEME.B) : "Transparent"
                    ;
            }
        }

        /// <summary>
        /// The index-based variants and SetKeyLabelParam1 always set this to 0.
        /// </summary>
        public int WinLockImageSize
        {
            get { return _winLockImageSize; }
            set { SetValue(ref _winLockImageSize, value); }
        }
     

        /// <summary>
        /// IsEnabled and CheckMarkVisibility assign their fields directly, without going through
        /// SetValue like the layout properties below.
        /// </summary>
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
                   
        }
        public Visibility CheckMarkVisibility
        {
            get { return _checkMarkVisibility; }
            set { _checkMarkVisibility = value; }
        }

        /// <summary>
        /// The heading text. The first SetKeyLabelParam overload builds it from Travel, the other
        /// variants use a localized label, and unknown modes get a fixed placeholder.
        /// </summary>
        public string Context
        {
            get { return _context; }
            set
            {
                SetValue(ref _context, value);
            }
        }


        public double BorderThickness
        {
            get { return _borderThickness; }
            set
            {
                 SetValue(ref _borderThickness, value);                   
            }
        }
        /// <summary>
        /// Among the methods shown, only the copying constructor sets this.
        /// </summary>
        public int MatrixId
        {
            get { return _matrixId; }
            set
            {
                SetValue(ref _matrixId, value);                   
            }
        }

        public double CornerRadius
        {
            get { return _cornerRadius; }
            set
            {
                SetValue(ref _cornerRadius, value);
            }
        }
        public int TipVerticalOffset
        {
            get { return _tipVerticalOffset; }
            set
            {
                SetValue(ref _tipVerticalOffset, value);
            }
        }

        /// <summary>
        /// The variants set these per mode: 40 in SetKeyLabelParam1, 4 for single-trigger and
        /// global branches, and 30 for rapid trigger. Only the OHID and Tg variants also set
        /// DisableTipHigh1.
        /// </summary>
        public int DisableTipHigh
        {
            get { return _disableTipHigh; }
            set
            {
                SetValue(ref _disableTipHigh, value);                   
            }
        }
        public int DisableTipHigh1
        {
            get { return _disableTipHigh1; }
            set
            {
                SetValue(ref _disableTipHigh1, value);                   
            }
        }

        public string PathData
        {
            get { return _pathData; }
            set
            {
                SetValue(ref _pathData, value);
            }
        }


        /// <summary>
        /// The four binding-related properties pass true as SetValue's third argument, unlike the
        /// other properties that go through SetValue.
        /// </summary>
        public string BindingImage
        {
            get { return _bindingImage; }
            set
            {
                SetValue(ref _bindingImage, value,true);
            }
        }

        public string BindingIcon
        {
            get { return _bindingIcon; }
            set
            {
                SetValue(ref _bindingIcon, value,true);
            }
        }
        public Visibility ShowHoverAdd
        {
            get { return _showHoverAdd; }
            set
            {
                SetValue(ref _showHoverAdd, value,true);
            }
        }

        public Visibility ShowBindingImage
        {
            get { return _showBindingImage; }
            set
            {
                SetValue(ref _showBindingImage, value, true);
            }
        }
        /// <summary>
        /// Switches the key between the hover-add hint (DEFAULT) and a binding image. DKS, MT, TGL,
        /// MACRO and ST also pick an image and icon pair. Any other non-DEFAULT value shows the
        /// binding image but keeps the previous paths.
        /// </summary>
        public HyKeyTravelFunctionIndex BindingType
        {
            get { return _bindingType; }
            set
            {

                if (value == HyKeyTravelFunctionIndex.DEFAULT)
                {
                    ShowHoverAdd = Visibility.Visible;
                    ShowBindingImage = Visibility.Hidden;
                }
                else
                {
                    ShowHoverAdd = Visibility.Hidden;
                    ShowBindingImage = Visibility.Visible;
                    if (value == HyKeyTravelFunctionIndex.DKS)
                    {
                        BindingImage = "/Images/KeyTravel/Dks_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Dks.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.MT)
                    {
                        BindingImage = "/Images/KeyTravel/Mt_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Mt.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.TGL)
                    {
                        BindingImage = "/Images/KeyTravel/Tgl_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Tgl.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.MACRO)
                    {
                        BindingImage = "/Images/KeyTravel/Macro_Purple.png";
                        BindingIcon = "/Images/KeyTravel/Macro.png";
                    }
                    else if (value == HyKeyTravelFunctionIndex.ST)
                    {
                        BindingImage = "/Images/KeyTravel/SOCD_Purple.png";
                        BindingIcon = "/Images/KeyTravel/SOCD.png";
                    }
                }
                // _bindingType is stored only after the visibility and image properties have been
                // updated.
                SetValue(ref _bindingType, value,true);
            }
        }



        /// <summary>
        /// Fills a label from a KeyButtonParamBase: geometry from points, optional radius and
        /// border, enabled state, text and PathData. Context is built from the current Travel,
        /// which this overload does not assign, so Travel must already hold the intended value.
        /// </summary>
        public void SetKeyLabelParam(int id,KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double radius, double borderThinkness,string pathData,PointCollection points = null)
        {
            ID = id;
            // Geometry changes only when there are exactly two points. WPF's Rect(Point, Point)
            // spans both corners in either order, so (50,60) and (10,20) give Left 10, Top 20,
            // Width 40 and Height 40. Width and Height are truncated to int, so 40.7 becomes 40.
            if (points!=null)
            {
                if (points.Count == 2 && points.Count==2)
                {
                    Rect rect = new Rect(points[0], points[1]);
                    Width = (int)rect.Width;
                    Height = (int)rect.Height;
                    Left = rect.Left;
                    Top = rect.Top;
                }
            }
            // A zero radius or border thickness means keep the current value, not set it to zero.
            if (radius!=0)
            {
                CornerRadius = radius;
            }
            if (borderThinkness != 0)
            {
                BorderThickness = borderThinkness;
 
            }
            IsEnabled = keyParam.IsEnabled;
            
            Content = keyStr;
            // Travel is divided by 10 and shown with one decimal after the format's text prefix,
            // so Travel 15 shows 1.5.
            Context = string.Format("行程:{0:f1}", Travel/10d);
            PathData = pathData;
        }

        /// <summary>
        /// Variant that reads Travel from the HyKeyParam's SingleTriggerTravel and copies IsCustom
        /// from keyParam, which also sets BackColor. It uses ShowTravel as Context and fixes the
        /// tooltip values at 40 and -55.
        /// </summary>
        public void SetKeyLabelParam1(int id, KeyButtonParamBase keyParam, string keyStr, DeviceBase device, double radius, double borderThinkness,HyKeyParam hyKeyParam,PointCollection points = null)
        {
            ID = id;
            if (points != null)
            {
                if (points.Count == 2 && points.Count == 2)
                {
                    Rect rect = new Rect(points[0], points[1]);
                    Width = (int)rect.Width;
                    Height = (int)rect.Height;
                    Left = rect.Left;
                    Top = rect.Top;
                }
            }
            IsEnabled = keyParam.IsEnabled;
            IsCustom = keyParam.IsCustom;
            WinLockImageSize = 0;
            if (radius!=0)
            {
                CornerRadius = radius;            
            }
            if (borderThinkness!=0)
            {
                BorderThickness = borderThinkness;
            }
            Travel = hyKeyParam.SingleTriggerTravel;
            Content = keyStr;
            Context = ShowTravel;
            DisableTipHigh = 40;
            TipVerticalOffset = -55;
        }

        /// <summary>
        /// Index-based variant for HyKeyParam. It resets IsEnabled, IsCustom and WinLockImageSize,
        /// then branches on WorkMode 0, 1 or 2, and index picks which trigger flag highlights the
        /// key. PathData is not assigned here, so the tooltip offset depends on the PathData left
        /// by the constructor or an earlier call.
        /// </summary>
        public void SetKeyLabelParam(int id ,  string keyStr, DeviceBase device, double radius, double borderThinkness, HyKeyParam hyKeyParam,int index,PointCollection points=null)
        {
            ID = id;
            if (points != null)
            {
                if (points.Count == 2 && points.Count == 2)
                {
                    Rect rect = new Rect(points[0], points[1]);
                    Width = (int)rect.Width;
                    Height = (int)rect.Height;
                    Left = rect.Left;
                    Top = rect.Top;
                }
            }
            IsEnabled = true;
            // IsCustom = false sets BackColor to Transparent, giving a plain base before any
            // trigger flag below applies a tint.
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius!=0)
            {
                CornerRadius = radius;
            }
            if (borderThinkness!=0)
            {
                BorderThickness = borderThinkness;
            }          
            Content = keyStr;
            DisableTipHigh = 0;
            // Default offset; only the WorkMode 2 branch replaces it.
            TipVerticalOffset = PathData == null ? -63 : -74;
            // WorkMode 1 takes Travel from SingleTriggerTravel. With index 1, IsSingleTrigger sets
            // the 0x60 theme tint, but IsSingleKeyTriggerEnabled runs next in this branch and
            // leaves the 0x99 theme tint. KeyTravel shows Travel/10 with one decimal, so 20 gives
            // "2.0".
            if(hyKeyParam.WorkMode==1)
            {
                Travel = hyKeyParam.SingleTriggerTravel;
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.键程设置);
                Description = ShowTravel;
                if (index==1)
                {
                    IsSingleTrigger = true;
                }
                IsSingleKeyTriggerEnabled = true;
                KeyTravel = string.Format("{0:f1}", Travel / 10d);
                DisableTipHigh = 4;
            }
            else if (hyKeyParam.WorkMode == 0)
            {
                // WorkMode 0 uses Global_Travel and sets no trigger flag, so BackColor stays
                // Transparent from the IsCustom reset.
                Travel = hyKeyParam.Global_Travel;
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.全局键程);
                Description = ShowTravel;
                DisableTipHigh = 4;
            }
            else if (hyKeyParam.WorkMode == 2)
            {
                // WorkMode 2 leaves Travel unchanged and describes two distances instead. Index 2
                // gives the opaque secondary colour, index 1 leaves Transparent, and any other
                // index gives the 0x99 secondary tint. Distances are divided by 10, so a press
                // travel of 3 shows 0.3mm.
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.rapidTrigger);
                BChecked = true;
                if (index==2)
                {
                    IsQuickTrigger = true;
                }
                else if (index != 1)
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = 30;
                TipVerticalOffset = PathData == null ? -73 : -74;
                Description = string.Format("{0}：{1:f1}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), hyKeyParam.QuickTriggerPressTravel/10d);
                Description2 = string.Format("{0}：{1:f1}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), hyKeyParam.QuickTriggerReleaseTravel/10d);
            }

            else
            {
                // Any other WorkMode sets only this placeholder Context; Description and KeyTravel
                // keep their earlier values.
                Context = "Unknow";
            }
        }
        /// <summary>
        /// Follows the same steps as the index-based overload, but WorkMode 16 takes the shape of
        /// WorkMode 1 and 17 and 18 that of WorkMode 2. Here travel counts are multiplied by a step
        /// size rather than divided by 10.
        /// </summary>
        public void SetKeyLabelParamOHID(int id, string keyStr, DeviceBase device, double radius, double borderThinkness, HyKeyParam hyKeyParam, int index, PointCollection points = null)
        {
            // The parameter object is stored on the instance before any branch runs.
            HyKeyTravelParam = hyKeyParam;
            // kb is used only by the WorkMode 17 branch, which reads RTTravelStep and TravelStep
            // from it. That branch therefore expects device to be a HyOHIDKeyboard.
            var kb = device as HyOHIDKeyboard;
            ID = id;
            if (points != null)
            {
                if (points.Count == 2 && points.Count == 2)
                {
                    Rect rect = new Rect(points[0], points[1]);
                    Width = (int)rect.Width;
                    Height = (int)rect.Height;
                    Left = rect.Left;
                    Top = rect.Top;
                }
            }
            IsEnabled = true;
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius != 0)
            {
                CornerRadius = radius;
            }
            if (borderThinkness != 0)
            {
                BorderThickness = borderThinkness;
            }
            Content = keyStr;
            // Both tip heights are reset first, so a mode that sets only one of them leaves the
            // other at 0.
            DisableTipHigh = DisableTipHigh1 = 0;
            TipVerticalOffset = PathData == null ? -63 : -74;
            // WorkMode 16 multiplies Travel by 0.02 and shows two decimals. Both
            // IHighPrecisionTravel branches produce the same text, so Travel 75 gives 1.50mm.
            if (hyKeyParam.WorkMode == 16)
            {
                Travel = hyKeyParam.SingleTriggerTravel;
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.键程设置);
                if (device is IHighPrecisionTravel)
                {
                    Description = string.Format("{0} : {1:f2}mm",LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                }
                else
                {
                    Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                }
                if (index == 1)
                {
                    IsSingleTrigger = true;
                }
                // As in the other overload, this runs after IsSingleTrigger and leaves the 0x99
                // theme tint as the final BackColor.
                IsSingleKeyTriggerEnabled = true;

                if (device is IHighPrecisionTravel)
                {
                    KeyTravel = string.Format("{0:f2}", Travel * 0.02);
                }
                else
                {
                    KeyTravel = string.Format("{0:f2}", Travel * 0.02);
                }
                DisableTipHigh = 4;
            }
            else if (hyKeyParam.WorkMode == 0)
            {
                // WorkMode 0 applies the same 0.02 scale to Global_Travel, so 100 gives 2.00mm. No
                // trigger flag is set.
                Travel = hyKeyParam.Global_Travel;
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.全局键程);
                if (device is IHighPrecisionTravel)
                {
                    Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                }
                else
                {
                    Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                }
                DisableTipHigh = 4;
            }
            else if (hyKeyParam.WorkMode == 18)
            {
                // WorkMode 18 shows two distances, each at 0.02 per unit, so a press travel of 10
                // gives 0.20mm. Only DisableTipHigh1 is raised to 30.
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.rapidTrigger);
                BChecked = true;
                if (index == 2)
                {
                    IsQuickTrigger = true;
                }
                else if (index != 1)
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = 0;
                DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -73 : -74;
                if (device is IHighPrecisionTravel)
                {
                    Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), hyKeyParam.QuickTriggerPressTravel * 0.02);
                    Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), hyKeyParam.QuickTriggerReleaseTravel * 0.02);
                }
                else
                {
                    Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), hyKeyParam.QuickTriggerPressTravel * 0.02);
                    Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), hyKeyParam.QuickTriggerReleaseTravel * 0.02);
                }
            }
            else if (hyKeyParam.WorkMode == 17)
            {
                // WorkMode 17 scales the press and release distances by the keyboard's
                // RTTravelStep and the third distance by TravelStep. With an RTTravelStep of 0.01
                // and a press travel of 25, the text reads 0.25mm.
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.rapidTrigger);
                BChecked = true;
                if (index == 2)
                {
                    IsQuickTrigger = true;
                }
                else if (index != 1)
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -90 : -74;
                if (device is IHighPrecisionTravel)
                {
                    Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), hyKeyParam.QuickTriggerPressTravel * kb.RTTravelStep);
                    Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), hyKeyParam.QuickTriggerReleaseTravel * kb.RTTravelStep);
                    Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), hyKeyParam.InitTriggerTravel * kb.TravelStep);
                }
                else
                {
                    Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), hyKeyParam.QuickTriggerPressTravel * kb.RTTravelStep);
                    Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), hyKeyParam.QuickTriggerReleaseTravel * kb.RTTravelStep);
                    Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), hyKeyParam.InitTriggerTravel * kb.TravelStep);
                }
            }
           
            else
            {
                Context = "Unknow";
            }
        }

        /// <summary>
        /// Variant for TgTravelKeyParam that branches on TgFunctionIndex and on which ITgTravel
        /// interface the device implements. ITgTravel is tested first, so a device implementing
        /// several interfaces uses the ITgTravel fields and scale. The scales are 0.02 with two
        /// decimals for ITgTravel, 0.01 with two for ITgTravelV2, and 0.005 with three for
        /// ITgTravelV3.
        /// </summary>
        public void SetKeyLabelParamTg(int id, string keyStr, DeviceBase device, double radius, double borderThinkness, TgTravelKeyParam keyParam, int index, PointCollection points = null)
        {
            // The device and the parameter object are stored on the instance before the branches
            // run.
            _deviceBase = device;
            TgKeyTravelParam = keyParam;
            ID = id;
            if (points != null)
            {
                if (points.Count == 2 && points.Count == 2)
                {
                    Rect rect = new Rect(points[0], points[1]);
                    Width = (int)rect.Width;
                    Height = (int)rect.Height;
                    Left = rect.Left;
                    Top = rect.Top;
                }
            }
            IsEnabled = true;
            IsCustom = false;
            WinLockImageSize = 0;
            if (radius != 0)
            {
                CornerRadius = radius;
            }
            if (borderThinkness != 0)
            {
                BorderThickness = borderThinkness;
            }
            Content = keyStr;
            DisableTipHigh = DisableTipHigh1 = 0;
            TipVerticalOffset = PathData == null ? -63 : -74;
            if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.SingleTrigger)
            {
                // ITgTravel reads the full-name fields, while V2 and V3 read the Short_ ones. A
                // device that implements none of the three leaves Travel as it was.
                if (device is ITgTravel)
                {
                    Travel = keyParam.SingleTriggerTravel;
                }
                else if (device is ITgTravelV2 || device is ITgTravelV3)
                {
                    Travel = keyParam.Short_SingleTriggerTravel;
                }
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.键程设置);
                // Travel 300 gives 6.00mm on ITgTravel, 3.00mm on V2 and 1.500mm on V3. Both
                // IHighPrecisionTravel branches format alike, and a device with no Tg interface
                // leaves Description unchanged.
                if (device is IHighPrecisionTravel)
                {
                    if(device is ITgTravel)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                    else if (device is ITgTravelV2)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.01);
                    else if (device is ITgTravelV3)
                        Description = string.Format("{0} : {1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.005);
                }
                else
                {
                    if (device is ITgTravel)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                    else if (device is ITgTravelV2)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.01);
                    else if (device is ITgTravelV3)
                        Description = string.Format("{0} : {1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.005);
                }
                if (index == 1)
                {
                    IsSingleTrigger = true;
                }
                // Runs after IsSingleTrigger, so the 0x99 theme tint is the final BackColor in
                // this branch.
                IsSingleKeyTriggerEnabled = true;

                // KeyTravel uses the same scale without a unit, so V3 with Travel 300 gives
                // "1.500".
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                        KeyTravel = string.Format("{0:f2}", Travel * 0.02);
                    else if (device is ITgTravelV2)
                        KeyTravel = string.Format("{0:f2}", Travel * 0.01);
                    else if (device is ITgTravelV3)
                        KeyTravel = string.Format("{0:f3}", Travel * 0.005);
                }
                else
                {
                    if (device is ITgTravel)
                        KeyTravel = string.Format("{0:f2}", Travel * 0.02);
                    else if (device is ITgTravelV2)
                        KeyTravel = string.Format("{0:f2}", Travel * 0.01);
                    else if (device is ITgTravelV3)
                        KeyTravel = string.Format("{0:f3}", Travel * 0.005);
                }
                DisableTipHigh = 4;
            }
            else if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.Global)
            {
                // Global mode picks Global_Travel or Short_Global_Travel using the same interface
                // order, then formats it with the matching scale.
                if (device is ITgTravel)
                {
                    Travel = keyParam.Global_Travel;
                }
                else if (device is ITgTravelV2 || device is ITgTravelV3)
                {
                    Travel = keyParam.Short_Global_Travel;
                }
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.全局键程);
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                    else if (device is ITgTravelV2)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.01);
                    else if (device is ITgTravelV3)
                        Description = string.Format("{0} : {1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.005);
                }
                else
                {
                    if (device is ITgTravel)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.02);
                    else if (device is ITgTravelV2)
                        Description = string.Format("{0} : {1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.01);
                    else if (device is ITgTravelV3)
                        Description = string.Format("{0} : {1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.键程), Travel * 0.005);
                }
                DisableTipHigh = 4;
            }
            else if (keyParam.TgFunctionIndex == TgKeyTravelFunctionIndex.RapidTrigger)
            {
                // Rapid trigger scales all three distances per interface, and V2 and V3 read the
                // Short_ fields. A release travel of 20 gives 0.20mm on V2 and 0.100mm on V3.
                // Index selects the tint as in the other rapid-trigger branches.
                Context = LangLibrary.Language.GetText(LangLibrary.LangKey.rapidTrigger);
                BChecked = true;
                if (index == 2)
                {
                    IsQuickTrigger = true;
                }
                else if (index != 1)
                {
                    IsQuickTriggerEnabled = true;
                }
                DisableTipHigh = DisableTipHigh1 = 30;
                TipVerticalOffset = PathData == null ? -90 : -74;
                if (device is IHighPrecisionTravel)
                {
                    if (device is ITgTravel)
                    {
                        Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.QuickTriggerPressTravel * 0.02);
                        Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.QuickTriggerReleaseTravel * 0.02);
                        Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.InitTriggerTravel * 0.02);
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.Short_QuickTriggerPressTravel * 0.01);
                        Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.Short_QuickTriggerReleaseTravel * 0.01);
                        Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.Short_InitTriggerTravel * 0.01);
                    }
                    else if (device is ITgTravelV3)
                    {
                        Description = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.Short_QuickTriggerPressTravel * 0.005);
                        Description2 = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.Short_QuickTriggerReleaseTravel * 0.005);
                        Description3 = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.Short_InitTriggerTravel * 0.005);
                    }
                }
                else
                {
                    if (device is ITgTravel)
                    {
                        Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.QuickTriggerPressTravel * 0.02);
                        Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.QuickTriggerReleaseTravel * 0.02);
                        Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.InitTriggerTravel * 0.02);
                    }
                    else if (device is ITgTravelV2)
                    {
                        Description = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.Short_QuickTriggerPressTravel * 0.01);
                        Description2 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.Short_QuickTriggerReleaseTravel * 0.01);
                        Description3 = string.Format("{0}：{1:f2}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.Short_InitTriggerTravel * 0.01);
                    }
                    else if (device is ITgTravelV3)
                    {
                        Description = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.压合距离), keyParam.Short_QuickTriggerPressTravel * 0.005);
                        Description2 = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.复位距离), keyParam.Short_QuickTriggerReleaseTravel * 0.005);
                        Description3 = string.Format("{0}：{1:f3}mm", LangLibrary.Language.GetText(LangLibrary.LangKey.远点距离), keyParam.Short_InitTriggerTravel * 0.005);
                    }
                }
            }

            else
            {
                // Any other TgFunctionIndex sets only the placeholder Context.
                Context = "Unknow";
            }
        }
    }
    
    /// <summary>
    /// Adds nothing to TravelLabelParam; it is only a distinct type with a parameterless
    /// constructor.
    /// </summary>
    public class ButtonTravelLabelParam : TravelLabelParam
    {
        public ButtonTravelLabelParam()
        {
        }
    }

}
