using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.TelbeLia.Signature;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using UIBase.Validators;

namespace TorderelConnectorService.Model
{
    /// <summary>
    /// Contains the information of an addressee to show in the UI
    /// </summary>
    public class AddresseeModel : INotifyPropertyChanged
    {
        private string companyName;
        private string _firstName;
        private AddressScope _addressScope;
        private string _surName;
        private bool _selected;
        private bool _isValid;
        private List<string> _mailAddresses = new List<string>();
        private string _selectedMailAddress = "";
        public Dictionary<string, string> AddressComments { get; } = new Dictionary<string, string>();
        private List<string> _phoneNumbers = new List<string>();
        private string _selectedPhoneNumber = "";
        private List<string> _relations = new List<string>();
        private string selectedPlaceholder = "";
        private SignatureOption _selectedSignatureOption = SignatureOption.AdvancedSignature;
        /// <summary>
        /// Until a mail address is selected, every SignatureOption value is offered.
        /// </summary>
        private List<SignatureOption> _availableSignatureOptions =
            ((SignatureOption[])Enum.GetValues(typeof(SignatureOption))).ToList();
        private Dictionary<string, List<SignatureOption>> signatureOptionsByEmail = new Dictionary<string, List<SignatureOption>>();

        /// <param name="source">Source of addressee</param>
        public AddresseeModel(AddressInformation source)
        {
            // Null names from the source become empty strings, so Validate's length checks work
            // and mark them invalid.
            FirstName = source.FirstName ?? string.Empty;
            Surname = source.Surname ?? string.Empty;
            MailAddresses = source.MailAddresses ?? new List<string>();
            PhoneNumbers = source.PhoneNumbers ?? new List<string>();
            Relations = source.Roles ?? new List<string>();
            AdditionalCompanyInformation = source.AdditionalCompanyInformation;
            ClientDisplayName = source.CompanyName ?? string.Empty;

            Selected = false;
            AddressScope = source.AddressScope;
            // This replaces the empty dictionary set at construction with the source's dictionary,
            // which SelectedMailComment then reads.
            AddressComments = source.AddressComments;
        }

        public string ClientDisplayName
        {
            get => companyName;
            set
            {
                companyName = value;
                OnPropertyChanged(nameof(ClientDisplayName));
            }
        }

        public string FirstName
        {
            get => _firstName;
            set
            {
                _firstName = value;
                OnPropertyChanged(nameof(FirstName));
            }
        }

        public AddressScope AddressScope
        {
            get => _addressScope;
            set
            {
                _addressScope = value;
                OnPropertyChanged(nameof(AddressScope));
            }
        }

        public string Surname
        {
            get => _surName;
            set
            {
                _surName = value;
                OnPropertyChanged(nameof(Surname));
            }
        }

        /// <summary>
        /// True if the addressee is selected in the UI. Selected addressees are being included into the signature 
        /// process.
        /// </summary>
        public bool Selected
        {
            get => _selected;
            set
            {
                _selected = value;
                OnPropertyChanged(nameof(Selected));
            }
        }

        /// <summary>
        /// True if the information contained in this addressee is complete enough to start a signature process.
        /// </summary>
        public bool IsValid
        {
            get => _isValid;
            set
            {
                _isValid = value;
                OnPropertyChanged(nameof(IsValid));
            }
        }

        /// <inheritdoc cref="AddressInformation.AdditionalCompanyInformation"/>
        public string AdditionalCompanyInformation { get; set; }

        public List<string> MailAddresses
        {
            get => _mailAddresses;
            set
            {
                _mailAddresses = value;
                OnPropertyChanged(nameof(MailAddresses));

                // Assigning the list picks its first address, but only when that entry is not null
                // and differs from the current choice. An empty list keeps the old
                // SelectedMailAddress.
                if (MailAddresses.Count > 0 
                    && SelectedMailAddress != MailAddresses[0] 
                    && MailAddresses[0] != null)
                {
                    SelectedMailAddress = MailAddresses[0];
                }
            }
        }

        public string SelectedMailAddress
        {
            get => _selectedMailAddress;
            set
            {
                _selectedMailAddress = value;
                OnPropertyChanged(nameof(SelectedMailAddress));
                // SelectedMailComment is derived from the selected address, so it is announced
                // here as well.
                OnPropertyChanged(nameof(SelectedMailComment));

                // A selected address that has no entry in SignatureOptionsByEmail, or is null,
                // leaves no signature options at all rather than keeping the previous list.
                if (_selectedMailAddress != null &&
                    SignatureOptionsByEmail.ContainsKey(_selectedMailAddress))
                {
                    AvailableSignatureOptions = SignatureOptionsByEmail[_selectedMailAddress];
                }
                else
                {
                    AvailableSignatureOptions = new List<SignatureOption>();
                }
            }
        }

        /// <summary>
        /// The comment for the selected mail address
        /// </summary>
        public string SelectedMailComment
        {
            get
            {
                string mailComment = null;
                // Without a usable address the comment is null, and no dictionary lookup happens.
                if (!string.IsNullOrWhiteSpace(SelectedMailAddress))
                {
                    AddressComments.TryGetValue(SelectedMailAddress, out mailComment);
                }

                return mailComment;
            }
        }

        /// <summary>
        /// The available phone numbers of the addressee
        /// </summary>
        public List<string> PhoneNumbers
        {
            get => _phoneNumbers;
            set
            {
                _phoneNumbers = value;
                OnPropertyChanged(nameof(PhoneNumbers));

                // Assigning the list picks the first number, as for mail addresses; an empty list
                // or a null first entry keeps the old selection.
                if (PhoneNumbers.Count > 0 
                    && SelectedPhoneNumber != PhoneNumbers[0] 
                    && PhoneNumbers[0] != null)
                {
                    SelectedPhoneNumber = PhoneNumbers[0];
                }
            }
        }

        /// <summary>
        /// The phone number of the addressee to use for the signature process
        /// </summary>
        public string SelectedPhoneNumber
        {
            get => _selectedPhoneNumber;
            set
            {
                _selectedPhoneNumber = value;
                OnPropertyChanged(nameof(SelectedPhoneNumber));
                OnPropertyChanged(nameof(AvailableSignatureOptions));
            }
        }

        /// <summary>
        /// The roles of the user in his company.
        /// </summary>
        public List<string> Relations
        {
            get => _relations;
            set
            {
                _relations = value;
                OnPropertyChanged(nameof(Relations));
                OnPropertyChanged(nameof(RelationsJoined));
            }
        }

        /// <inheritdoc cref="Relations"/>
        public string RelationsJoined => string.Join(", ", Relations);

        /// <summary>
        /// The selected Placeholder this addressee is assigned to
        /// </summary>
        public string SelectedPlaceholder
        {
            get => selectedPlaceholder;
            set
            {
                selectedPlaceholder = value ?? "";
                OnPropertyChanged(nameof(SelectedPlaceholder));
                OnSelectedPlaceholderChanged?.Invoke();

                // Placing the addressee on a placeholder selects it exactly when it is valid, so
                // an invalid one is dropped even if it was selected before.
                Selected = IsValid;
            }
        }

        public event Action OnSelectedPlaceholderChanged;

        /// <summary>
        /// The selected SignatureOption to use for the signature process
        /// </summary>
        public SignatureOption SelectedSignatureOption
        {
            get => _selectedSignatureOption;
            set
            {
                _selectedSignatureOption = value;
                OnPropertyChanged(nameof(SelectedSignatureOption));
                // Same rule as for the placeholder: choosing a signature option selects the
                // addressee only if it is valid.
                Selected = IsValid;
            }
        }

        /// <summary>
        /// The list of SignatureOptions available to this addressee
        /// </summary>
        public List<SignatureOption> AvailableSignatureOptions
        {
            get => _availableSignatureOptions;
            set
            {
                _availableSignatureOptions = value;
                OnPropertyChanged(nameof(AvailableSignatureOptions));
            }
        }

        /// <summary>
        /// The list oif email users with their <see cref="SignatureOption"/>
        /// </summary>
        public Dictionary<string, List<SignatureOption>> SignatureOptionsByEmail
        {
            get => signatureOptionsByEmail;
            set
            {
                signatureOptionsByEmail = value;
                OnPropertyChanged(nameof(SignatureOptionsByEmail));
                // The address setter runs again, so AvailableSignatureOptions is recomputed from
                // the new map for the current address.
                SelectedMailAddress = SelectedMailAddress;
            }
        }

        /// <summary>
        /// Checks if all necessary fields are filled and true (First and last name, mail address).
        /// Sets IsValid accordingly
        /// </summary>
        public void Validate()
        {
            // All three properties should be set to be able to start a signature process
            var isValid = true;
            // A name needs at least two characters; null or a single letter makes the addressee
            // invalid.
            isValid &= FirstName != null && FirstName.Length >= 2;
            isValid &= Surname != null && Surname.Length >= 2;
            isValid &= MailAddressValidator.IsValidEmail(SelectedMailAddress);

            // Update the valid-state.
            IsValid = isValid;

            // Deselect invalid addressees. If the person is not valid for signature process but he was selected before
            // he will be marked as not selected from now on.
            if (!isValid && Selected)
            {
                Selected = false;
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property change, except IsValid itself, reruns Validate before the event is
        /// raised, so listeners always see a current IsValid. Skipping IsValid stops Validate from
        /// recursing through its own setter.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            if (propertyName != nameof(IsValid))
            {
                Validate();
            }

            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
