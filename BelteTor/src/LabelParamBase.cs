/*
 * Base for bindable label state: ID, key id, text, enabled and custom flags, visibility and
 * tooltip texts, plus plain public fields for position, size, function id and payload. Setting
 * Index also sets ID, and setting IsCustom also sets ShowCustomIcon. Compare treats a key label as
 * equal by ID, KeyId, FunctionId and payload bytes only.
 */
using System;
using ToolLibrary;
using System.Windows;

namespace BelteTor
{
    public class LabelParamBase:NotificationBase
    {
        /// <summary>
        /// Plain fields, so assigning them does not pass through SetValue the way the properties
        /// do.
        /// </summary>
        public int PosX, PosY, Width, Height;
        public Double Left, Top, Right, Bottom;

        public byte FunctionId;
        public byte[] Data;
        public bool IsLockWin;

        /// <summary>
        /// ID and the position fields are set to zeros they already hold. IsEnabled true is a real
        /// change from the bool default. IsCustom false already sets ShowCustomIcon to Hidden
        /// before the explicit assignment below.
        /// </summary>
        public LabelParamBase()
        {
            
            ID = 0;
            PosX = 0;
            PosY = 0;
            Left = 0;
            Top = 0;
            Content = "";
            IsCustom = false;
            IsEnabled = true;

            ShowCustomIcon = Visibility.Hidden;
            IsVisiblity = Visibility.Visible;
        }

        private int _id;
        public int ID
        {
            get { return _id; }
            set { SetValue(ref _id, value); }
        }

        private int _keyId;
        public int KeyId
        { 
            get { return _keyId; }
            set { SetValue(ref  _keyId, value); }
        }

        private string _index;
        public string Index
        {
            get { return _index; }
            set
            {
                // The string is passed to SetValue before int.Parse runs, so a non-numeric index
                // throws FormatException after that call and ID keeps its old value. "7" sets ID
                // to 7.
                SetValue(ref _index, value, true);
                ID = int.Parse(value);
            }
        }

        private string _content;
        public string Content
        {
            get { return _content; }
            set { SetValue(ref _content, value); }
        }

        private bool _isEnabled;
        public bool IsEnabled
        {
            get { return _isEnabled; }
            // Like the other properties, this setter stores the value through SetValue, so bindings
            // see later changes.
            set
            {
                if (value != _isEnabled)
                {
                    SetValue(ref _isEnabled, value);
                }
            }
        }

        private bool _isCustom;
        public bool IsCustom
        {
            get { return _isCustom; }
            set
            {
                // ShowCustomIcon follows this flag on every assignment: true shows the icon and
                // false hides it.
                SetValue(ref _isCustom, value, true);
                ShowCustomIcon = value ? Visibility.Visible : Visibility.Hidden;
            }
        }

        private Visibility _isVisiblity;
        public Visibility IsVisiblity
        {
            get { return _isVisiblity; }
            set { SetValue(ref _isVisiblity, value); }
        }

        private Visibility _showCustomIcon;
        public Visibility ShowCustomIcon
        {
            get { return _showCustomIcon; }
            set { SetValue(ref _showCustomIcon, value); }
        }

        private string _disableTip;
        public string DisableTip
        {
            get { return _disableTip; }
            set { SetValue(ref _disableTip, value); }
        }

        private string _toolTipUnstorability;
        public string ToolTipUnstorability
        {
            get { return _toolTipUnstorability; }
            set { SetValue(ref _toolTipUnstorability, value); }
        }

        private string _toolTipTurbo;
        public string ToolTipTurbo
        {
            get { return _toolTipTurbo; }
            set { SetValue(ref _toolTipTurbo, value); }
        }


        /// <summary>
        /// Virtual setup from separate values. FunctionId, Data and KeyId are left as they were,
        /// and IsCustom also refreshes ShowCustomIcon.
        /// </summary>
        public virtual void SetButtonlParam(int id, string content, int width, int height, double left, double top, bool isCustom)
        {
            ID = id;
            Width = width ;
            Height = height ;
            Content = content;
            Left = left;
            Top = top;
            IsCustom = isCustom;
        }

        /// <summary>
        /// Only ID, KeyId, FunctionId and the payload decide equality, with the bytes compared by
        /// DeviceBase.EqualsBytes. Content, position, size and flags are ignored, so two labels at
        /// different places with the same mapping compare equal. A null param throws
        /// NullReferenceException.
        /// </summary>
        public virtual bool Compare(KeyLabelParam param)
        {
            return param.ID == ID && param.KeyId == KeyId && param.FunctionId == FunctionId && DeviceBase.EqualsBytes(param.Data, Data);
        }
    }
}
