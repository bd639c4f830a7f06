// Stand-in for the Microsoft.Toolkit.Uwp.Notifications package (toasts in the Windows
// notification centre), which cannot be restored for net48 here: it needs
// Microsoft.Windows.SDK.Contracts, which is not served. Only the members UserNotifier calls.
// Without the notification centre no toast can be shown, so Show throws after the caller has
// set up the notification; UserNotifier then falls back to its tray balloon tip.
using System;
using System.Collections.Generic;

namespace Microsoft.Toolkit.Uwp.Notifications
{
    public enum ToastDuration
    {
        Short,
        Long
    }

    public class ToastContentBuilder
    {
        private readonly List<string> texts = new List<string>();
        private Uri protocolActivation;
        private ToastDuration duration = ToastDuration.Short;

        public ToastContentBuilder AddText(string text)
        {
            texts.Add(text);
            return this;
        }

        public ToastContentBuilder SetProtocolActivation(Uri protocol)
        {
            protocolActivation = protocol;
            return this;
        }

        public ToastContentBuilder SetToastDuration(ToastDuration toastDuration)
        {
            duration = toastDuration;
            return this;
        }

        /// <summary>
        /// Builds the notification, lets the caller adjust it and hands it to the notification
        /// centre, which this build cannot reach.
        /// </summary>
        public void Show(Action<Windows.UI.Notifications.ToastNotification> customize)
        {
            var toast = new Windows.UI.Notifications.ToastNotification();
            customize?.Invoke(toast);
            throw new PlatformNotSupportedException(
                $"No Windows notification centre available for the {duration} toast \"{string.Join(" / ", texts)}\""
                + (protocolActivation == null ? "" : " (" + protocolActivation + ")"));
        }
    }
}

namespace Windows.UI.Notifications
{
    public class ToastNotification
    {
        public DateTimeOffset? ExpirationTime { get; set; }
    }
}
