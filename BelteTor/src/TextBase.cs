using System;
using ToolLibrary;

namespace BelteTor
{
    /// <summary>
    /// A text a key can send (function 210, the text's ID in Data[0]); the text twin of MacroInfo.
    /// Binding counts the keys that use it.
    /// </summary>
    [Serializable]
    public class TextBase : NotificationBase
    {
        private int _id;
        public int ID
        {
            set { SetValue(ref _id, value); }
            get { return _id; }
        }

        private string _name;
        public string Name
        {
            set { SetValue(ref _name, value); }
            get { return _name; }
        }

        private string _text;
        public string Text
        {
            set { SetValue(ref _text, value); }
            get { return _text; }
        }

        /// <summary>
        /// Goes to the key as Data[1] (1 = send).
        /// </summary>
        private bool _sendText;
        public bool SendText
        {
            set { SetValue(ref _sendText, value); }
            get { return _sendText; }
        }

        private int _binding;
        public int Binding
        {
            set { SetValue(ref _binding, value); }
            get { return _binding; }
        }
    }
}
