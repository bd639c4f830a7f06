/*
 * Top-level bindable model for the status view: it holds the DocumentStatusViewModel rows in an
 * observable collection plus two bool flags. Adding or removing rows is announced by the
 * collection itself, while replacing the collection, setting a flag or calling
 * TriggerPropertyChanged goes through this class's PropertyChanged event.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using DE.Zalritec.Torderel.Storage.Models;
using System.Runtime.CompilerServices;
using DE.Zalritec.Torderel.Storage;

namespace PrivoLia.Model
{
    public class StatusModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool hasMultipleCreators;
        private bool hasMultipleLorreTixAccounts;

        public bool HasMultipleCreators
        {
            get { return hasMultipleCreators; }
            // Raised on every set, even when the value is unchanged.
            set
            {
                hasMultipleCreators = value;
                OnPropertyChanged(nameof(HasMultipleCreators));
            }
        }

        public bool HasMultipleLorreTixAccounts
        {
            get { return hasMultipleLorreTixAccounts; }
            set
            {
                hasMultipleLorreTixAccounts = value;
                OnPropertyChanged(nameof(HasMultipleLorreTixAccounts));
            }
        }

        /// <summary>
        /// Starts empty, so DocumentData is never null before something assigns it.
        /// </summary>
        private ObservableCollection<DocumentStatusViewModel> documentData = new ObservableCollection<DocumentStatusViewModel>();

        /// <summary>
        /// Gets or sets the document data.
        /// </summary>
        /// <value>
        /// The document data.
        /// </value>
        public ObservableCollection<DocumentStatusViewModel> DocumentData
        {
            get { return documentData; }
            set
            {
                // Bindings move to a newly assigned collection only because this notification is
                // raised.
                documentData = value;
                OnPropertyChanged(nameof(DocumentData));
            }
        }

        public void TriggerPropertyChanged()
        {
            if (PropertyChanged != null)
            {
                // A null property name tells WPF bindings that every property of this object may
                // have changed, so all are re-read at once.
                PropertyChanged(this, new PropertyChangedEventArgs(null));
            }
        }
    }
}
