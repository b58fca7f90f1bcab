using System;
using LangLibrary;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// Bindable state of one key or button label on the travel page: where it sits, which key it
    /// stands for, its text and the key's travel. Travel is kept in tenths of a millimetre, the
    /// unit the Hy travel labels use; ShowTravel is its display text, so set Travel first.
    /// </summary>
    public class TravelLabelParam : NotificationBase
    {
        /// <summary>
        /// Plain fields, as on LabelParamBase, so assigning them raises no change notification.
        /// </summary>
        public int PosX, PosY, Width, Height;
        public Double Left, Top, Right, Bottom;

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
            set { SetValue(ref _keyId, value); }
        }

        private string _content = "";
        public string Content
        {
            get { return _content; }
            set { SetValue(ref _content, value); }
        }

        private int _travel;
        public int Travel
        {
            get { return _travel; }
            set
            {
                SetValue(ref _travel, value);
                NotifyPropertyChanged(nameof(ShowTravel));
            }
        }

        public string ShowTravel
        {
            get { return string.Format("{0} : {1:f1}mm", Language.GetText(LangKey.键程), Travel / 10d); }
        }
    }
}
