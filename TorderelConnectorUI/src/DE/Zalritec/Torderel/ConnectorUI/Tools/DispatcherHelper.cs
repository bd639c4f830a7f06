using System;
using System.Windows;

namespace DE.Zalritec.Torderel.ConnectorUI.Tools
{
    public static class DispatcherHelper
    {
        /// <summary>
        /// Runs the action at once on the UI thread; from any other thread it is queued with
        /// BeginInvoke and the caller does not wait. Null actions are ignored.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (action == null)
                return;
            var dispatchObject = Application.Current.Dispatcher;
            if (dispatchObject.CheckAccess())
            {
                action();
                return;
            }

            dispatchObject.BeginInvoke(action);
        }

    }
}
