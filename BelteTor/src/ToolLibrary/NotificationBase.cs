using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ToolLibrary
{
    /// <summary>
    /// Change-notification base of the bindable models (profiles, key and label parameters, macro
    /// items, devices). Profiles and devices are deep-copied with BinaryFormatter, so the class is
    /// serializable and its event is not: a clone starts with no subscribers.
    /// </summary>
    [Serializable]
    public class NotificationBase : INotifyPropertyChanged
    {
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// An empty name tells bindings that every property may have changed.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Stores value in field and raises PropertyChanged for the property, as NavigationPage's
        /// SetValue does.
        /// </summary>
        /// <param name="recursive">With true, a value equal to the stored one is neither stored
        /// nor notified (NavigationPage calls this flag setIfDiff; the name is the one the label
        /// parameters pass it by).</param>
        /// <param name="propertyName">Defaults to the calling property.</param>
        /// <param name="notify">With false the value is stored without a notification.</param>
        protected void SetValue<T>(ref T field, T value, bool recursive = false, [CallerMemberName] string propertyName = "", bool notify = true)
        {
            if (recursive)
            {
                // Checked first so Equals is never called on null; null to null counts as
                // unchanged.
                bool changed;
                if (field == null)
                    changed = value != null;
                else
                    changed = !field.Equals(value);
                if (!changed)
                    return;
            }
            field = value;
            if (notify)
                NotifyPropertyChanged(propertyName);
        }
    }
}
