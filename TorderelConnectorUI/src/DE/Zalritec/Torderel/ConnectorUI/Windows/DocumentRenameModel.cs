/*
 * View model for renaming one document. When a DocumentInfoViewModel is assigned, its current
 * filename is copied into an editable SelectedFilename. WPF validation then queries that filename
 * through IDataErrorInfo, and LorreTixFilenameValidator gives the answer. Every query updates
 * IsValid and IsInvalid, so buttons or styles can bind to the latest result.
 */
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.CommonLib.helpers;
using DE.Zalritec.Torderel.TorderelLib.Models;
using System.ComponentModel;

namespace DE.Zalritec.Torderel.ConnectorUI.Windows
{
    public class DocumentRenameModel : INotifyPropertyChanged, IDataErrorInfo
    {
        private DocumentInfoViewModel extDocumentInfo;

        public DocumentInfoViewModel ExtDocumentInfo
        {
            get => extDocumentInfo;
            set
            {
                extDocumentInfo = value;
                OnPropertyChanged(nameof(ExtDocumentInfo));
                OnPropertyChanged(nameof(DocumentInfo));
                // Edits go to this copy, not to the DocumentInfo. The assigned value must not be
                // null, because its filename is read here.
                SelectedFilename = extDocumentInfo.DocumentInfo.SelectedFilename;
            }
        }
        /// <summary>
        /// Null until a document is assigned.
        /// </summary>
        public DocumentInfo DocumentInfo => extDocumentInfo?.DocumentInfo;

        private string selectedFilename;

        public string SelectedFilename
        {
            get => selectedFilename;
            set
            {
                selectedFilename = value;
                OnPropertyChanged(nameof(SelectedFilename));
            }
        }
        public bool IsValid
        {
            get => isValid;
            set { isValid = value; OnPropertyChanged(nameof(IsValid)); OnPropertyChanged(nameof(IsInvalid)); }
        }

        public bool IsInvalid => !isValid;
        private bool isValid = true;
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        string IDataErrorInfo.Error => null;

        /// <summary>
        /// WPF calls this indexer for each validated binding. Each call overwrites IsValid, so
        /// IsValid reflects the most recent query.
        /// </summary>
        string IDataErrorInfo.this[string fieldName]
        {
            get
            {
                var result = Validate(fieldName);
                IsValid = result == null;
                return result;
            }
        }

        private string Validate(string columnName)
        {
            switch (columnName)
            {
                case nameof(SelectedFilename):
                // A null column name, meaning the whole object, is validated like
                // SelectedFilename.
                case null:
                    {
                        return LorreTixFilenameValidator.Validate(SelectedFilename);
                    }
            }
            // Any other property has no rule and reports no error.
            return null;
        }
    }
}
