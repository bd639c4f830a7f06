/*
 * Bundles a routed event's sender and its typed arguments into one object whose two properties are
 * set only by the constructor.
 */
using System;
using System.Windows;

namespace DE.Zalritec.Torderel.CommonUI.EventArgs {
    public sealed class EventCommandArgs<TEventArgs> where TEventArgs : RoutedEventArgs
    {
        public EventCommandArgs(object sender, TEventArgs args)
        {
            Sender = sender;
            EventArgs = args;
        }

        public TEventArgs EventArgs { get; private set; }
        public object Sender { get; private set; }
    }
}
