/*
 * Reports whether the agent service connection is available and the last exception seen, notifying
 * bound listeners on each assignment.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.CommonLib.Models.Status {
    public class AgentServiceInformation : INotifyPropertyChanged
    {

        private bool available;
        private System.Exception lastError;

        public bool ConnectionAvailable {
            get {
                
                return available;
            }
            set {
                this.available = value;
                this.OnPropertyChanged();
            }
        }

        /// <summary>
        /// Holds the exception object itself. Setting it leaves ConnectionAvailable unchanged, so
        /// callers must update both properties themselves.
        /// </summary>
        public System.Exception LastError { get => lastError; set {
                this.lastError = value;
                this.OnPropertyChanged();
            } }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
