using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

namespace BRASATEC.Desktop.Wpf.Application
{
    /// <summary>
    /// Shows the wait cursor while the application is busy.
    /// </summary>
    public static class UIServices
    {
        private static bool _isBusy;

        /// <summary>
        /// Shows the wait cursor until the dispatcher is idle again, that is, until the work
        /// started on the UI thread has finished.
        /// </summary>
        public static void SetBusyState()
        {
            SetBusyState(true);
        }

        private static void SetBusyState(bool busy)
        {
            if (busy == _isBusy)
                return;
            _isBusy = busy;
            Mouse.OverrideCursor = busy ? Cursors.Wait : null;

            if (busy && System.Windows.Application.Current != null)
            {
                new DispatcherTimer(TimeSpan.Zero, DispatcherPriority.ApplicationIdle, OnIdle, System.Windows.Application.Current.Dispatcher);
            }
        }

        private static void OnIdle(object sender, EventArgs e)
        {
            SetBusyState(false);
            ((DispatcherTimer)sender).Stop();
        }
    }
}
