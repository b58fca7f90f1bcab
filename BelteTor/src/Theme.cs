/*
 * Holds the current colour mode and lets WPF bindings select it by enum name. Theme notifies
 * bindings and its ThemeChanged delegate only when the mode really changes. ThemeConverter turns
 * the mode into a per-option true or false, and turns a true back into that option's mode.
 */
using System;
using System.Windows.Data;
using ToolLibrary;

namespace UiLibrary
{
    public enum ThemeColorIndex
    {
        Dark = 0,
        White = 1,
    }
    public class Theme : NotificationBase
    {
        public delegate void ThemeChangedEvent(ThemeColorIndex mode);
        public ThemeChangedEvent ThemeChanged;

        public Theme()
        {
            // The field already defaults to Dark (0), so this assignment fires no notification.
            Mode = ThemeColorIndex.Dark;
        }

        private ThemeColorIndex _mode;

        public ThemeColorIndex Mode
        {
            get
            {
                return _mode;
            }
            set
            {
                if (value != _mode)
                {
                    _mode = value;
                    NotifyPropertyChanged("Mode");

                    if (ThemeChanged != null)
                    {
                        ThemeChanged(value);
                    }
                }
            }
        }
    }

    public class ThemeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Example: with Mode White, a parameter of "White" gives true and "Dark" gives false.
            return (ThemeColorIndex)value == (ThemeColorIndex)Enum.Parse(typeof(ThemeColorIndex), parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A false value leaves the source unchanged, so clearing one option writes nothing and
            // only the option set to true sets Mode.
            if (!(bool)value)
            {
                return Binding.DoNothing;
            }
            return Enum.Parse(typeof(ThemeColorIndex), parameter.ToString());
        }
    }
}
