/*
 * Wraps a string so a view can bind to it and be told when Text changes. Implicit conversions let
 * it stand in for a plain string in both directions.
 */
using System.ComponentModel;

namespace DE.Zalritec.Torderel.CommonLib.helpers {
    public class WpfBindingStringWrapper : INotifyPropertyChanged {

        private string text;
        public string Text {
            get {
                return this.text;
            }
            set {
                this.text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Text"));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Each conversion creates a new wrapper. Assigning a string to a wrapper variable
        /// therefore replaces the object, and listeners on the old wrapper hear nothing.
        /// </summary>
        public static implicit operator WpfBindingStringWrapper(System.String text) {
            return new WpfBindingStringWrapper()
            {
                Text = text
            };
        }

        public override string ToString() {
            return this.Text;
        }

        public static implicit operator string(WpfBindingStringWrapper wrapper) {
            // A null wrapper converts to null instead of throwing.
            return wrapper?.Text;
        }

       
    }
}
