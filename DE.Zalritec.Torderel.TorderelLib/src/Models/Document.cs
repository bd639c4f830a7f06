using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security.Permissions;
using System.ComponentModel;
using System.Xml.Serialization;
using System.Runtime.CompilerServices;

namespace DE.Zalritec.Torderel.TorderelLib.Models
{
    /// <summary>
    /// Reference data for a document this one links to, used with IsAttachment.
    /// </summary>
    [Serializable]
    public class LinkedDocumentInfo
    {
        public string Id { get; set; }
        public string FileExtension { get; set; }
        public string StructureItemId { get; set; }
        public string DocumentFileId { get; set; }
    }

    
    /// <summary>
    /// Dokumenteninformationen
    /// </summary>
    [Serializable]
    public class DocumentInfo : INotifyPropertyChanged
    {
        public ObservableCollection<string> AvailableFilenames { get; set; } = new ObservableCollection<string>();
        /// <summary>
        /// Each new instance gets a fresh random identifier unless one is assigned later.
        /// </summary>
        private string lorreTixCustomerIdentifier = Guid.NewGuid().ToString();

        /// <summary>
        /// Mandant, zu dem das Dokument gehört
        /// </summary>
        public string ClientId { get; set; }

        /// <summary>
        /// Nutzer, der das Dokument geändert hat
        /// </summary>
        public string UserUid { get; set; }

        /// <summary>
        /// Dokumentenidentifikation
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Dateiname
        /// </summary>
        private string selectedFilename;
        public string SelectedFilename
        {
            get
            {
                return selectedFilename;
            }

            // Both derived names depend on this value, so their change notifications are raised
            // here too.
            set
            {
                selectedFilename = value;
                OnPropertyChanged(nameof(SelectedFilename));
                OnPropertyChanged(nameof(DisplayedFilename));
                OnPropertyChanged(nameof(AlternativeFilename));
            }
        }

        /// <summary>
        /// Dateiname in TORDEREL DMS
        /// </summary>
        public string OriginalFilename { get; set; }

        /// <summary>
        /// Erstelldatum
        /// </summary>
        public string CreationDate { get; set; }

        /// <summary>
        /// Änderungsdatum
        /// </summary>
        public string LastModificationDate { get; set; }

        /// <summary>
        /// Dateigröße
        /// </summary>
        public int? FileSize
        {
            // Returns 0, never null, when no content is loaded, even though the type is nullable.
            get
            {
                if (fileContent == null)
                {
                    return 0;
                }
                return fileContent.Length;
            }
        }

        public string DisplayedFilename
        {
            get
            {
                // Throws when FileExtension is null; e.g. "Letter" with "PDF" shows "Letter.pdf".
                return SelectedFilename + '.' + FileExtension.ToLowerInvariant();
            }
        }

        public string AlternativeFilename
        {
            get
            {
                // Picks the first available name differing from the selection; unlike
                // DisplayedFilename, the extension keeps its case.
                var alternativeFilename = AvailableFilenames.Where(fn => fn != SelectedFilename).FirstOrDefault();
                if (string.IsNullOrEmpty(alternativeFilename))
                {
                    return null;
                }
                return alternativeFilename + "." + FileExtension;
            }
        }

        public bool IsClientAddressesSupported { get; set; }

        /// <summary>
        /// Strukturelement-ID
        /// </summary>
        public string StructureItemId { get; set; }

        /// <summary>
        /// fremde Id (AW_ID)
        /// </summary>
        public string DocumentFileId { get; set; }

        /// <summary>
        /// Dateiinhalt
        /// </summary>
        private byte[] fileContent;
        public byte[] FileContent
        {
            get
            {
                return fileContent;
            }
            set
            {
                fileContent = value;
                // FileSize is derived from the content, so it is notified on every assignment.
                OnPropertyChanged(nameof(FileContent));
                OnPropertyChanged(nameof(FileSize));
            }
        }

        /// <summary>
        /// Das Dokument ist das Ergebnis des Kombinationsprozess
        /// </summary>
        private bool isCombinedDocument;
        public bool IsCombinedDocument
        {
            get
            {
                return isCombinedDocument;
            }
            set
            {
                isCombinedDocument = value;
                OnPropertyChanged(nameof(IsCombinedDocument));
            }
        }

        /// <summary>
        /// von mir ausgechecktes Dokument?
        /// <para>true - ausgechecktes Dokument von dem angemeldeten User</para>
        /// <para>false - Dokument ist von einem anderen User ausgecheckt</para>
        /// <para>null - Dokument ist nicht ausgecheckt</para>
        /// </summary>
        public bool? CheckedOut { get; set; }

        /// <summary>
        /// Dokument ist vom ausgeführten DMS-Nutzer nur zum Lesen freigegeben
        /// </summary>
        public bool? ReadOnly { get; set; }

        /// <summary>
        /// Beschreibung
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Dateiendung
        /// </summary>
        private string fileExtension;
        public string FileExtension
        {
            get
            {
                return fileExtension;
            }
            set
            {
                fileExtension = value;
                OnPropertyChanged(nameof(FileExtension));
            }
        }

        /// <summary>
        /// Kennzeichner für TORDEREL eigens pr. TorderelDirectDialog.WasFileLink
        /// </summary>
        public bool WasFileLink { get; set; }

        /// <summary>
        /// Domaine des Dokumentes
        /// </summary>
        public string DomainName { get; set; }

        /// <summary>
        /// Domaine-Enumeration des Dokumentes
        /// </summary>
        public int DomainId { get; set; }

        /// <summary>
        /// Createversion des Dokuments
        /// </summary>
        public string DmsNumber { get; set; }

        /// <summary>
        /// Auftragsnummer
        /// </summary>
        public string OrderId { get; set; }

        /// <summary>
        /// Jahr zur Auftragsnummer
        /// </summary>
        public string OrderYear { get; set; }

        #region Verlinktes Dokument
        public LinkedDocumentInfo LinkedDocumentInfo { get; set; }

        /// <summary>
        /// Ist dieses Dokument ein Verlinktes Dokument
        /// </summary>
        public bool IsAttachment { get; set; }
        #endregion Verlinktes Dokument

        /// <summary>
        /// Ein flacher Clone ohne tiefe Felder
        /// </summary>
        /// <returns></returns>
        public DocumentInfo ShallowCopy()
        {
            // Shares arrays and collections with the original: FileContent, AvailableFilenames and
            // LinkedDocumentInfo are the same instances, and the PropertyChanged subscribers are
            // copied too.
            return (DocumentInfo)this.MemberwiseClone();
        }

        /// <summary>
        /// Eindeutiger Identifier für FP Sign, mit dem wir sowohl user
        /// wie auch Account Anfragen an Torderel FP Sign senden.
        /// </summary>
        public string LorreTixCustomerIdentifier
        {
            get
            {
                return lorreTixCustomerIdentifier;
            }

            set
            {
                lorreTixCustomerIdentifier = value;
                this.OnPropertyChanged(nameof(LorreTixCustomerIdentifier));
            }
        }

        /// <summary>
        /// Attribute must target the backing field, since an event itself cannot be marked
        /// NonSerialized.
        /// </summary>
        [field: NonSerialized()]
        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copied to a local so a concurrent unsubscribe between the null test and the call
            // cannot cause a NullReferenceException.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged == null)
                return;

            propertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Dokumentenstatus
    /// </summary>
    public class DocumentState
    {
        public long Id { get; set; }
        public string Description { get; set; }
    }
}
