/*
 * Base page that fades in when loaded, fades out when replaced, and raises property-change
 * notifications through SetValue. UnloadPage starts a 250 ms fade-out and runs the next page's
 * PreInit on a task. It then waits for that task and passes the next page to the navigation
 * callback. InitParam must run before _currentProfile is read, because that property reads from
 * the device InitParam stores.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BelteTor
{
    public abstract class NavigationPage : Page, INotifyPropertyChanged
    {
        //Event
        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// With setIfDiff, assigns and notifies only when the values differ by Equals. A null
        /// stored value counts as different only from a non-null value. Without setIfDiff, it
        /// always assigns and notifies under the calling member's name.
        /// </summary>
        protected void SetValue<T>(ref T propertyName, T value, bool setIfDiff = false, [CallerMemberName] string fatherPropertyName = "")
        {
            if (setIfDiff)
            {
                bool flag = false;
                if (propertyName == null)
                {
                    if (value != null)
                        flag = true;
                }
                else if (!propertyName.Equals(value))
                {
                    flag = true;
                }
                if (flag)
                {
                    propertyName = value;
                    NotifyPropertyChanged(fatherPropertyName);
                }
            }
            else
            {
                propertyName = value;
                NotifyPropertyChanged(fatherPropertyName);
            }
        }

        public NavigationPage() 
        {
            // Starts invisible so LoadPage's animation fades from 0 up to 1.
            this.Opacity = 0;
        }
        protected Window _mainWnd;
        protected DeviceBase _currentDevice;
        protected ProfileBase _currentProfile
        {
            get
            {
                return _currentDevice.CurrentProfile;
            }
        }
        private NavigatePageFunc _navigatePageFunc;
        private NavigationPage _newPage;

        /// <summary>
        /// Runs on a worker task inside the previous page's UnloadPage; the base version just
        /// sleeps 300 ms.
        /// </summary>
        public virtual void PreInit()
        {
            System.Threading.Thread.Sleep(300);
        }
        public void InitParam(Window window, DeviceBase device)
        {
            _mainWnd = window;
            _currentDevice = device;
        }
        public virtual void LoadPage()
        {
            // Queued at Loaded priority, so the 500 ms fade to full opacity starts once loading is
            // done.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new System.Threading.ThreadStart(() =>
              {
                  DoubleAnimation da = new DoubleAnimation(1, new Duration(System.TimeSpan.FromMilliseconds(500)));
                  this.BeginAnimation(Page.OpacityProperty, da);
              }));
        }

        public virtual void UnloadPage(NavigatePageFunc func, NavigationPage page)
        {
            _navigatePageFunc = func;
            _newPage = page;

            var doubleAnimation = new DoubleAnimation(1, 0, new Duration(System.TimeSpan.FromMilliseconds(250)));
            this.BeginAnimation(Page.OpacityProperty, doubleAnimation);

            Task t = new Task(()=> 
            {
                _newPage.PreInit();
            }); 
            t.Start();
            // Blocks until PreInit finishes, so the callback gets an already prepared page.
            while(t.IsCompleted == false)
            {
                HighPrecisionTimer.Delay2(10);
            }

            if (_navigatePageFunc != null)
                _navigatePageFunc(_newPage);
        }

        /// <summary>
        /// Detaches itself so it fires once per clock, then invokes the stored navigation callback.
        /// </summary>
        private void Da_Completed(object sender, EventArgs e)
        {
            (sender as AnimationClock).Completed -= Da_Completed;
            if (_navigatePageFunc != null)
                _navigatePageFunc(_newPage);
        }

        public delegate void NavigatePageFunc(NavigationPage newPage);
    }
}
