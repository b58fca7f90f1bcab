/*
 * Holds one DKS preset entry and, on the root instance, a list of four preset entries for the A/D
 * and W/S key pairs. The parameterless constructor applies the dark palette first and only then
 * builds the list, because each entry is handed the root's current brushes. The parameterized
 * constructor only stores values. Only the three brush properties raise change notifications.
 */
using System.Collections.Generic;
using ToolLibrary;
using UiLibrary;
using LangLibrary;
using System.Windows.Media;

namespace BelteTor
{
    public class DKSPresetsParam : NotificationBase
    {
        public enum DKSKeyType { Key_A, Key_D, Key_W, Key_S };

        /// <summary>
        /// Filled only by InitParam; entries made by the parameterized constructor keep the empty
        /// list from this initializer.
        /// </summary>
        public List<DKSPresetsParam> DksKeysList = new List<DKSPresetsParam>();
        public DKSPresetsParam()
        {
            SetTheme(ThemeColorIndex.Dark);
            InitParam();
        }
        /// <summary>
        /// Stores every argument as given and calls neither SetTheme nor InitParam; the brush
        /// arguments go through the notifying setters, so each one raises a change event.
        /// </summary>
        public DKSPresetsParam(byte key1, byte key2, byte triggerTravel, byte bottomTravel, string keyStringLeft, string keyStringRight, string explain, double radius, DKSKeyType type, SolidColorBrush background, SolidColorBrush foreground, SolidColorBrush textback)
        {
            Key1 = key1;
            Key2 = key2;
            TriggerTravel = triggerTravel;
            BottomTravel = bottomTravel;
            KeyStringLeft = keyStringLeft;
            KeyStringRight = keyStringRight;
            Explain = explain;
            Radius = radius;
            Type = type;
            Background = background;
            Foreground = foreground;
            Textback = textback;
        }
        /// <summary>
        /// Key1 is the code shown as KeyStringLeft and Key2 the one shown as KeyStringRight, e.g.
        /// 0x04 is paired with "A" and 0x07 with "D" in InitParam.
        /// </summary>
        public byte Key1 { get; set; }
        public byte Key2 { get; set; }
        public byte TriggerTravel { get; set; }
        public byte BottomTravel { get; set; }
        public string KeyStringLeft { get; set; }
        public string KeyStringRight { get; set; }
        public string Explain { get; set; }
        public double Radius { get; set; }

        private SolidColorBrush _background;
        private SolidColorBrush _foreground;
        private SolidColorBrush _textback;
        public SolidColorBrush Background { get => _background; set { _background = value; NotifyPropertyChanged("Background"); } }
        public SolidColorBrush Foreground { get => _foreground; set { _foreground = value; NotifyPropertyChanged("Foreground"); } }
        public SolidColorBrush Textback { get => _textback; set { _textback = value; NotifyPropertyChanged("Textback"); } }


        public DKSKeyType Type { get; set; }

        /// <summary>
        /// Replaces the list with four entries that share trigger 15, bottom 37 and radius 10. Each
        /// pair appears twice with Key1 and Key2 swapped, so A→D and D→A are separate presets.
        /// Entries get references to this instance's brushes, which are null unless SetTheme ran
        /// first.
        /// </summary>
        public void InitParam()
        {
            DksKeysList = new List<DKSPresetsParam>();
            byte trigger = 15;
            byte bottom = 37;
            double radius = 10;
            var key = new DKSPresetsParam(0x04, 0x07, trigger, bottom, "A", "D", Language.GetKeyString(LangKey.A_D), radius, DKSKeyType.Key_A,Background, Foreground, Textback);
            DksKeysList.Add(key);
            key = new DKSPresetsParam(0x07, 0x04, trigger, bottom, "D", "A", Language.GetKeyString(LangKey.D_A), radius, DKSKeyType.Key_D, Background, Foreground, Textback);
            DksKeysList.Add(key);
            key = new DKSPresetsParam(0x1A, 0x16, trigger, bottom, "W", "S", Language.GetKeyString(LangKey.W_S), radius, DKSKeyType.Key_W, Background, Foreground, Textback);
            DksKeysList.Add(key);
            key = new DKSPresetsParam(0x16, 0x1A, trigger, bottom, "S", "W", Language.GetKeyString(LangKey.S_W), radius, DKSKeyType.Key_S, Background, Foreground, Textback);
            DksKeysList.Add(key);
        }

        /// <summary>
        /// Any theme other than Dark gets the light palette. Each call creates new brushes on this
        /// object only; entries already in DksKeysList keep their old brushes until InitParam
        /// rebuilds the list.
        /// </summary>
        public void SetTheme(ThemeColorIndex theme)
        {
            if (theme == ThemeColorIndex.Dark)
            {
                Background= new SolidColorBrush(Color.FromRgb(0x32, 0x32, 0x32));
                Foreground = new SolidColorBrush(Color.FromRgb(0xdc, 0xdc, 0xdc));
                Textback = new SolidColorBrush(Color.FromRgb(0x5a, 0x5a, 0x5a));
            }
            else
            {
                Background = new SolidColorBrush(Color.FromRgb(0xdc, 0xdc, 0xdc));
                Foreground = new SolidColorBrush(Color.FromRgb(0x3c, 0x3c, 0x3c));
                Textback = new SolidColorBrush(Color.FromRgb(0xb4, 0xb4, 0xb4));
            }
        }
    }
}
