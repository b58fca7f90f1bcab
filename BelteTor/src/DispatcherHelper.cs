using System.Windows.Threading;

namespace BelteTor
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the work queued on the current thread's dispatcher down to Background priority and
        /// returns, so a wait on the UI thread keeps the window and bindings alive.
        /// </summary>
        public static void DoEvents()
        {
            DispatcherFrame frame = new DispatcherFrame();
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Background,
                new DispatcherOperationCallback(ExitFrame), frame);
            Dispatcher.PushFrame(frame);
        }

        private static object ExitFrame(object frame)
        {
            ((DispatcherFrame)frame).Continue = false;
            return null;
        }
    }
}
