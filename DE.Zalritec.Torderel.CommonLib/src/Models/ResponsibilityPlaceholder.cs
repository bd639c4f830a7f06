/*
 * Links a responsibility to a placeholder text, an optional signature mode and a default-selection
 * flag. It raises PropertyChanged after every assignment so a bound view refreshes. Setters don't
 * compare old and new values, so assigning an unchanged value still notifies.
 */
using DE.Zalritec.Torderel.TelbeLia.Signature;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.CommonLib.Models {
    public class ResponsibilityPlaceholder : INotifyPropertyChanged {
        private string responsibility;
        private string placeHolder;
        private SignatureOption? signatureOption;
        private bool defaultSelect;

        /// <summary>
        /// Die Aufgabe, dessen Konfiguration verändert wird
        /// </summary>
        public string Responsibility { get
            {
                return this.responsibility;
            }
            set {
                this.responsibility = value;
                this.OnPropertyChanged();
            }
        }
        public string PlaceHolder {
            get {
                return this.placeHolder;
            }
            set {
                // Surrounding whitespace is stripped on write, so "  Sig1 " is stored as "Sig1".
                // Null stays null, and a whitespace-only value becomes an empty string.
                this.placeHolder = value?.Trim();
                this.OnPropertyChanged();
            } }

        /// <summary>
        /// Null means no signature mode has been chosen for this responsibility.
        /// </summary>
        public SignatureOption? SignatureOption {
            get {
                return this.signatureOption;
            }
            set {
                this.signatureOption = value;
                this.OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event into a local first, so a handler removed between the check and the call
        /// cannot lead to a call on null.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null) {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public bool DefaultSelect
        {
            get
            {
                return defaultSelect;
            }
            set
            {
                defaultSelect = value;
                OnPropertyChanged();
            }
        }
    }
}
