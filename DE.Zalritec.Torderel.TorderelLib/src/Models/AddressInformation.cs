/*
 * Builds a contact record from an addressee, an employee or both, under an AddressScope fixed at
 * construction. Every constructor chains down to the scope-only one, then fills employee data,
 * then responsibilities, then addressee data. In the combined constructor, therefore, the
 * addressee's names replace those parsed from the employee name. Mail addresses and phone numbers
 * are collected into ordered lists with main entries in front, and their notes go into
 * AddressComments keyed by the address or number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DE.Zalritec.Torderel.TorderelLib.Models
{
    [Serializable]
    public class AddressInformation
    {
        public AddressInformation(AddressScope addressScope)
        {
            AddressScope = addressScope;
        }

        public AddressInformation(AddressScope addressScope, Model.Addressee addressee, bool includeAddresseeEmail)
            : this(addressScope)
        {
            Fill(addressee, includeAddresseeEmail);
        }

        public AddressInformation(Model.Employee employee, AddressScope addressScope)
            :this(addressScope)
        {
            Fill(employee);
        }

        public AddressInformation(Model.Employee employee, IEnumerable<string> responsibilities, AddressScope addressScope)
            : this(employee, addressScope)
        {
            AddResponsibilities(responsibilities);
        }

        public AddressInformation(Model.Employee employee, Model.Addressee addressee, IEnumerable<string> responsibilities, AddressScope addressScope, bool includeAddresseeEmail) 
            :this(employee, addressScope)
        {
            AddResponsibilities(responsibilities);
            // Runs after Fill(employee), so FirstName and Surname become the addressee's values,
            // even null ones, while the employee mail stays in MailAddresses behind any main
            // addressee mail inserted at the front.
            Fill(addressee, includeAddresseeEmail);
        }

        public void Fill(Model.Addressee addressee, bool includeEmail)
        {
            FirstName = addressee.Firstname;
            Surname = addressee.CurrentSurname;
            CompanyName = addressee.CurrentCompanyName;
            AddresseeId = addressee.Id;

            // Names and ID are copied before this check, so an addressee without communications
            // still fills them and leaves the lists untouched.
            if (addressee.Communications == null)
                return;

            foreach (Model.Communication communication in addressee.Communications)
            {
                // The null-conditional skips null entries as well as blank content, so
                // communication is non-null from here on.
                if (string.IsNullOrWhiteSpace(communication?.DataContent))
                    continue;

                // With includeEmail false, email entries also fail the phone test below and are
                // ignored, as are all other types.
                if (includeEmail && communication.Type == Model.Communication.TypeEnum.Email)
                {
                    if (communication.IsMainCommunication.HasValue)
                    {
                        if (communication.IsMainCommunication.Value)
                        {
                            // A main address is placed first, the others keep their order; e.g.
                            // main "a" after "b" gives [a, b].
                            MailAddresses.Insert(0, communication.DataContent);
                        }
                    }
                    // Entries flagged false or unflagged are appended; a main entry was already
                    // inserted at the front, so each is added once. Several main addresses end up
                    // reversed, e.g. main "a" then main "b" gives [b, a].
                    if (communication.IsMainCommunication != true) MailAddresses.Add(communication.DataContent);

                    // Kommentar zur Mailadresse merken
                    if (!string.IsNullOrEmpty(communication.Note)) {
                        // Mail and phone entries share this dictionary, keyed case-sensitively by
                        // the raw content, so a later note for the same content replaces the
                        // earlier one.
                        AddressComments[communication.DataContent] = communication.Note;
                    }
                }
                else if (communication.Type == Model.Communication.TypeEnum.Phone)
                {
                    if (communication.IsMainCommunication.HasValue)
                    {
                        if (communication.IsMainCommunication.Value)
                        {
                            PhoneNumbers.Insert(0, communication.DataContent);
                        }
                    }
                    if (communication.IsMainCommunication != true) PhoneNumbers.Add(communication.DataContent);

                    // Kommentar zur Telefonnummer merken
                    if (!string.IsNullOrEmpty(communication.Note))
                    {
                        AddressComments[communication.DataContent] = communication.Note;
                    }
                }
            }
        }

        public void Fill(Model.Employee employee)
        {
            EmployeeId = employee.Id;
            // Splits on the first comma only: "Doe, Jane, Dr." gives Surname "Doe" and FirstName
            // "Jane, Dr."; a name without a comma sets only Surname.
            string[] tokens = employee.Name.Split(new[] { ',' }, 2);
            Surname = tokens[0].Trim();
            
            if (tokens.Length > 1)
            {
                FirstName = tokens[1].Trim();
            }

            // Die verknüpfte FE-Mailaddresse kann nicht als Vorwahl genutzt werden,
            // da sie nicht in DMS verfügbar ist.
            MailAddresses.Add(employee.Email);
        }

        public void AddResponsibilities(IEnumerable<string> responsibilities)
        {
            // Keeps first-seen order and skips duplicates with a case-sensitive Contains, e.g.
            // ["A", "B", "A"] gives Roles [A, B]; existing roles are kept.
            foreach (string responsibility in responsibilities)
            {
                if (Roles.Contains(responsibility))
                    continue;
                Roles.Add(responsibility);
            }
        }

        public string FirstName { get; set; }
        public string Surname { get; set; }
        public string EmployeeId { get; set; }
        public string AddresseeId { get; set; }
        public string CompanyName { get; set; }
        public List<string> Roles { get; private set; } = new List<string>();
        public string RolesJoined
        {
            get
            {
                // Built on each read from Roles, so it reflects later AddResponsibilities calls;
                // empty Roles gives an empty string.
                return string.Join(", ", Roles);
            }
        }
        /// <summary>
        /// Settable, so replacing the list discards the addresses Fill gathered.
        /// </summary>
        public List<string> MailAddresses { get; set; } = new List<string>();
        public object Tag { get; set; }
        public string SelectedMailAddress { get; set; }
        /// <summary>
        /// Get-only reference but mutable content; Fill adds notes for both mail addresses and
        /// phone numbers.
        /// </summary>
        public Dictionary<string, string> AddressComments { get; } = new Dictionary<string, string>();
        public List<string> PhoneNumbers { get; set; } = new List<string>();
        /// <summary>
        /// Private setter: only the constructors assign the scope.
        /// </summary>
        public AddressScope AddressScope { get; private set; }
        public string AdditionalCompanyInformation { get; set; }
    }
}
