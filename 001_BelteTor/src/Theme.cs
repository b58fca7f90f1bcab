using System;
using System.Windows.Data;

namespace BelteTor
{
    public enum ThemeIndex
    {
        Dark = 0,
        Light = 1,
    }
    public class Theme : NotificationBase
    {
        public delegate void ThemeChangedEvent(ThemeIndex mode);
        public ThemeChangedEvent ThemeChanged;

        public Theme()
        {
            Mode = ThemeIndex.Dark;
        }

        private ThemeIndex _mode;

        public ThemeIndex Mode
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
            return (ThemeIndex)value == (ThemeIndex)Enum.Parse(typeof(ThemeIndex), parameter.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(bool)value)
            {
                return ThemeIndex.Dark;
            }
            return Enum.Parse(typeof(ThemeIndex), parameter.ToString());
        }
    }
}
