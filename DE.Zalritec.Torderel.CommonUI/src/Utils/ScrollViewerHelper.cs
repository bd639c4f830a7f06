using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace DE.Zalritec.Torderel.CommonUI.Utils
{
    public static class ScrollViewerHelper
    {
        /// <summary>
        /// Takes the wheel event from a control that would swallow it and raises it again on the
        /// control's parent, so the surrounding scroll viewer scrolls.
        /// </summary>
        public static void HandlePreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (e.Handled || !(sender is DependencyObject element))
                return;

            e.Handled = true;
            var parent = VisualTreeHelper.GetParent(element) as UIElement;
            parent?.RaiseEvent(new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta)
            {
                RoutedEvent = UIElement.MouseWheelEvent,
                Source = sender
            });
        }
    }
}
