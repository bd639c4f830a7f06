using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TorderelConnectorService.Model
{
    /// <summary>
    /// containcs information of multiple addressees (e.g. returned from a torderel post request)
    /// </summary>
    public class AddresseesModel : INotifyPropertyChanged
    {
        private ObservableCollection<AddresseeModel> _addressees;

        /// <summary>
        /// The list of addressees
        /// </summary>
        public ObservableCollection<AddresseeModel> Addressees
        {
            get => _addressees;
            set
            {
                _addressees = value;
                OnPropertyChanged();
            }
        }

        private string _description;

        /// <summary>
        /// The description of the addressees response
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                _description = value;
                OnPropertyChanged();
            }
        }

        public AddresseesModel()
        {
            // Addressees stays null until a response fills it, so readers must check for null.
            Addressees = null;
            Description = string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without an
        /// argument.
        /// </summary>
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
