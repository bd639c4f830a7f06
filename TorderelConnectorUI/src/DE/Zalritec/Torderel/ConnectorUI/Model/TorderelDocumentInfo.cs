using DE.Zalritec.Torderel.CommonUI.Utils;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.ConnectorUI.Model
{
    /// <summary>
    /// One DMS document of the command-line selection with its files, shown as a group in the
    /// wizard. A disabled group belongs to another client than the current selection.
    /// </summary>
    public class TorderelDocumentInfo : ViewModelBase
    {
        private bool isEnabled = true;

        public string DocumentId { get; set; }

        public List<DocumentListModel> Documents { get; set; }

        public string DocumentDescription { get; set; }

        public string ClientDisplayName { get; set; }

        public bool IsEnabled
        {
            get { return isEnabled; }
            set
            {
                isEnabled = value;
                OnPropertyChanged();
            }
        }
    }
}
