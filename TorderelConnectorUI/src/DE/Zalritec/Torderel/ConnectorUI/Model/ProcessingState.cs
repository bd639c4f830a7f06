/*
 * A single shared, bindable record of what the UI is doing: a loading flag, selection and
 * processing completion, a status message, and an error message with its ErrorContext. Every
 * setter raises PropertyChanged. Loading and SelectionFinished also announce their negated
 * companion properties, so views can bind to either polarity. ProcessingStateExtension provides
 * setters that Reset first and then apply only the values they are given.
 */
using DE.Zalritec.Torderel.CommonLib;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.ConnectorUI.Model
{
    public class ProcessingState : INotifyPropertyChanged
    {
        /// <summary>
        /// Created eagerly. If Instance is replaced, existing PropertyChanged subscribers stay
        /// attached to the old object.
        /// </summary>
        private static ProcessingState instance = new ProcessingState();

        private bool _loading;
        private bool _selectionFinished;
        private bool _processingFinished;
        private string _message;
        private string _errorMessage;

        /// <summary>
        /// Starts at IGNORE, the same value Reset restores.
        /// </summary>
        private ErrorContext _errorContext = ErrorContext.IGNORE;
        /// <summary>
        /// Private, so the only instances are the one created above and any assigned through
        /// Instance.
        /// </summary>
        private ProcessingState()
        {
        }
        public static ProcessingState Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        /// <summary>
        /// Clears Loading, ErrorMessage, ErrorContext and Message, but leaves SelectionFinished and
        /// ProcessingFinished as they were. Each assignment fires its own notification.
        /// </summary>
        public void Reset()
        {
            this.Loading = false;
            this.ErrorMessage = null;
            this.ErrorContext = ErrorContext.IGNORE;
            this.Message = null;
        }

        public bool Loading
        {
            get { return _loading; }
            set
            {
                // There is no equality check, so every assignment notifies, even when the value is
                // unchanged.
                _loading = value;
                OnPropertyChanged();
                // NotLoading has no backing field or setter, so its change must be announced here
                // or bindings to it go stale.
                OnPropertyChanged("NotLoading");
            }
        }

        public bool NotLoading
        {
            get { return !_loading; }
        }

        public bool SelectionFinished
        {
            get { return _selectionFinished; }
            set
            {
                _selectionFinished = value;
                OnPropertyChanged();
                // Same pattern as Loading: the derived SelectionUnFinished is announced alongside.
                OnPropertyChanged("SelectionUnFinished");
            }
        }
        public bool SelectionUnFinished
        {
            get { return !_selectionFinished; }
        }

        public bool ProcessingFinished
        {
            get { return _processingFinished; }
            set
            {
                _processingFinished = value;
                OnPropertyChanged();
            }
        }

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                OnPropertyChanged();
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                _errorMessage = value;

                OnPropertyChanged();
            }
        }

        public ErrorContext ErrorContext
        {
            get { return _errorContext; }
            set
            {
                _errorContext = value;

                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling property's name. Derived properties pass their
        /// name explicitly.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
