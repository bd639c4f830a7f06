/*
 * Holds one document's row data for a status list. Only IsVisible raises PropertyChanged; the
 * other properties are plain auto-properties, so a binding gets their values when it reads them
 * but is not told of later changes by this class.
 */
using DE.Zalritec.Torderel.Storage.Models;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using static DE.Zalritec.Torderel.Storage.DocumentStorage;

namespace PrivoLia.Model
{
    public class DocumentStatusViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Rows start visible until IsVisible is set to false.
        /// </summary>
        private bool _isVisible = true;
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no name passed, the caller's member name is used; with no subscribers nothing
        /// happens.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public DateTime Created { get; set; }
        public string JobType { get; set; }
        public string ClientName { get; set; }
        public int RemindCount { get; set; }
        public string TorderelDocumentId { get; set; }
        public int? GroupId { get; set; }
        public int? DocumentId { get; set; }
        public string LorreTixGroupId { get; set; }
        public bool IsGroupWorkflow { get; set; }
        public bool DeletedInLorreTix { get; set; }
        public string LorreTixAccount { get; set; }
        public string Creator { get; set; }
        public string LorreTixWorkflowIdent { get; set; }

        public bool IsVisible
        {
            get => _isVisible;
            // The notification is raised even when the new value equals the old one.
            set
            {
                _isVisible = value;
                OnPropertyChanged(nameof(IsVisible));
            }
        }

        public DocumentState State { get; set; }

        public string StatusLastError { get; set; }

        public string HistoryLink { get; set; }

        public string DocumentName { get; set; }


    }
}
