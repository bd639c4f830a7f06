/*
 * Wraps a DocumentInfo as a selectable list entry. The constructor converts it into a
 * DocumentInfoViewModel, and DocumentInfo reads back through that wrapper. IsSelected raises both
 * a property-change notification and the SelectedChanged callback, so an owner can track the
 * selection.
 */
using TorderelConnectorService.Model;
using DE.Zalritec.Torderel.ConnectorUI.Tools;
using DE.Zalritec.Torderel.CommonUI.Utils;
using DE.Zalritec.Torderel.TorderelLib.Models;
using log4net;
using System;

namespace DE.Zalritec.Torderel.ConnectorUI.Model
{
    public class DocumentListModel : ViewModelBase
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DocumentListModel));

        private DocumentInfoViewModel _extDocumentInfo;

        // Invoked when the selection state changes
        public Action<DocumentListModel> SelectedChanged;

        public DocumentListModel(DocumentInfo documentInfo)
        {
            ExtDocumentInfo = DocumentInfoViewModel.CreateFromDocumentInfo(documentInfo);
        }

        public DocumentInfoViewModel ExtDocumentInfo
        {
            get { return _extDocumentInfo; }
            // Assignment raises no change notification, so bound views are not told when the
            // wrapper is replaced.
            set
            {
                _extDocumentInfo = value;
            }
        }

        public DocumentInfo DocumentInfo
        {
            // Yields null when no wrapper is set, rather than throwing.
            get { return _extDocumentInfo?.DocumentInfo; }
        }

        private bool isSelected;

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                // Writing the value it already holds does nothing, so a SelectedChanged handler
                // that sets the same value again does not recurse.
                if (isSelected != value)
                {
                    isSelected = value;
                    OnPropertyChanged();
                    // Runs after the new value is stored and PropertyChanged has fired, so the
                    // handler sees the updated state.
                    SelectedChanged?.Invoke(this);
                }
            }
        }        
    }
}
