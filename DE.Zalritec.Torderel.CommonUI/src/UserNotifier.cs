/*
 * Shows a notification as a Windows toast built with the Community Toolkit's ToastContentBuilder,
 * and falls back to a tray balloon on the supplied NotifyIcon when building or showing the toast
 * throws. Info and Warn take the same path: title and content become text lines only when
 * non-empty, an activation URI is attached if given, a duration is set, and the toast is shown
 * with a five-minute expiration. A failure at either stage is logged, and no exception reaches the
 * caller.
 */
using System;
using System.Windows.Forms;
using log4net;

namespace DE.Zalritec.Torderel.CommonUI
{
    public class UserNotifier
    {
        /// <summary>
        /// Used only by the balloon fallback.
        /// </summary>
        private readonly NotifyIcon notifyIcon;
        private static readonly ILog log = LogManager.GetLogger(typeof(UserNotifier));

        public UserNotifier(NotifyIcon notifyIcon)
        {
            this.notifyIcon = notifyIcon;
        }

        /// <summary>
        /// activationUri must be an absolute URI string; a malformed or relative one makes the Uri
        /// constructor throw inside the try, so the message appears as a balloon instead.
        /// longNotification selects the toast's Long duration and has no effect on the balloon.
        /// </summary>
        public void Info(string title, string content, string activationUri = null, bool longNotification = false)
        {
            try
            {
                var builder = new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder();
                if (!string.IsNullOrEmpty(title))
                    builder.AddText(title);

                if (!string.IsNullOrEmpty(content))
                    builder.AddText(content);

                if (!string.IsNullOrEmpty(activationUri))
                    builder.SetProtocolActivation(new Uri(activationUri));

                if (longNotification)
                    builder.SetToastDuration(Microsoft.Toolkit.Uwp.Notifications.ToastDuration.Long);
                else
                    builder.SetToastDuration(Microsoft.Toolkit.Uwp.Notifications.ToastDuration.Short);

                // After five minutes the toast is no longer shown or kept in the notification
                // center.
                builder.Show((t) => { t.ExpirationTime = DateTime.Now.AddMinutes(5); });
            }
            catch (Exception e)
            {
                // The toast failure is logged at Info because a fallback still follows; only a
                // failed balloon is logged at Warn.
                log.Info("Could not notify user: " + e.Message, e);

                try
                {
                    // The balloon rejects an empty text, so a missing content becomes one space.
                    var msg = string.IsNullOrEmpty(content) ? " " : content;
                    // The 2500 ms timeout is only a request to the shell.
                    notifyIcon.ShowBalloonTip(2500, title, msg, ToolTipIcon.Info);
                }
                catch (Exception e2)
                {
                    log.Warn("Could not notify user: " + e2.Message, e2);
                }
            }
        }

        /// <summary>
        /// Same flow as Info, but the toast is always short and the fallback balloon uses the
        /// warning icon.
        /// </summary>
        public void Warn(string title, string content, string activationUri = null)
        {
            try
            {
                var builder = new Microsoft.Toolkit.Uwp.Notifications.ToastContentBuilder();
                if (!string.IsNullOrEmpty(title))
                    builder.AddText(title);

                if (!string.IsNullOrEmpty(content))
                    builder.AddText(content);

                if (!string.IsNullOrEmpty(activationUri))
                    builder.SetProtocolActivation(new Uri(activationUri));

                builder.SetToastDuration(Microsoft.Toolkit.Uwp.Notifications.ToastDuration.Short);

                builder.Show((t) => { t.ExpirationTime = DateTime.Now.AddMinutes(5); });
            }
            catch (Exception e)
            {
                log.Info("Could not notify user: " + e.Message, e);

                try
                {
                    var msg = string.IsNullOrEmpty(content) ? " " : content;
                    notifyIcon.ShowBalloonTip(2500, title, msg, ToolTipIcon.Warning);
                }
                catch (Exception e2)
                {
                    log.Warn("Could not notify user: " + e2.Message, e2);
                }
            }
        }
    }
}
