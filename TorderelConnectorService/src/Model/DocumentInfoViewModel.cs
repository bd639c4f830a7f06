using DE.Zalritec.Torderel.TorderelLib.Models;
using PdfLib.data;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Timers;

namespace TorderelConnectorService.Model
{
    /// <summary>
    /// wraps different information of DocumentInfo
    /// </summary>
    public class DocumentInfoViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// The interval is in milliseconds: the shown status text changes every 1.5 seconds while
        /// processing runs.
        /// </summary>
        private const int DOCUMENT_STATUS_UPDATE_INTERVAL = 1500;

        public class ProcessingStatus
        {
            public string StatusText { get; }

            public bool IsFinished { get; private set; }

            internal ProcessingStatus(string statusText)
            {
                StatusText = statusText;
            }

            /// <summary>
            /// Marks the process as finished.
            /// </summary>
            public void SetFinished()
            {
                IsFinished = true;
            }
        }

        public List<ProcessingStatus> ProcessingStatuses { get; set; } = new List<ProcessingStatus>();
        private string processStatusText = "";
        private int statusCount;

        private readonly Timer statusTimer;
        private bool isInProcess;
        private IReadOnlyList<IReadOnlyList<AddresseeModel>> addressees;
        private Dictionary<string, List<TextPosition>> placeholders;

        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentInfoViewModel"/> class.
        /// </summary>
        /// <param name="info">Info of the document</param>
        public DocumentInfoViewModel(DocumentInfo info)
        {
            DocumentInfo = info;
            Placeholders = null;

            // The timer runs only while IsInProcess is true, so an instance that is not
            // processing is neither ticking nor held by the timer.
            statusTimer = new Timer(DOCUMENT_STATUS_UPDATE_INTERVAL);
            statusTimer.Elapsed += StatusTimer_Elapsed;
            statusTimer.AutoReset = true;
        }

        /// <summary>
        /// System.Timers.Timer raises this on a thread-pool thread, so ProcessingStatuses is
        /// changed, and PropertyChanged is raised, away from the UI thread.
        /// </summary>
        private void StatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!isInProcess)
            {
                return;
            }

            // The list is locked, as statuses are added from other threads during the tick.
            lock (ProcessingStatuses)
            {
                // Finished statuses are removed before the index is advanced, so the modulo below
                // always uses the current count.
                ProcessingStatuses.RemoveAll(s => s.IsFinished);
                if (ProcessingStatuses.Count == 0)
                {
                    // An empty list clears the text instead of showing a stale status.
                    ProcessStatusText = "";
                    return;
                }

                // The index wraps around the remaining statuses. For example, with 3 statuses and
                // statusCount 2, the next index is (2+1)%3 = 0. After removals the index may jump,
                // but it always stays in range.
                statusCount = (statusCount + 1) % ProcessingStatuses.Count;
                ProcessStatusText = ProcessingStatuses[statusCount].StatusText ?? "";
            }
        }

        /// <summary>
        /// Information of the document
        /// </summary>
        public DocumentInfo DocumentInfo { get; private set; }

        /// <summary>
        /// Adds a new process state to the process state list
        /// </summary>
        /// <returns>ProcessingStatus instance.</returns>
        public ProcessingStatus AddProcessingStatus(string statusText)
        {
            // The caller keeps this instance and calls SetFinished on it; the timer removes it on
            // its next tick.
            var processingStatus = new ProcessingStatus(statusText);
            lock (ProcessingStatuses)
            {
                ProcessingStatuses.Add(processingStatus);
            }

            return processingStatus;
        }

        /// <summary>
        /// Additional process information status
        /// </summary>
        public string ProcessStatusText
        {
            get
            {
                return processStatusText;
            }
            private set
            {
                // Notification only happens on a real change, so a single repeating status does
                // not raise an event every tick.
                if (processStatusText != value)
                {
                    processStatusText = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// true if an asynchronous was validation started
        /// </summary>
        public bool IsInProcess
        {
            get
            {
                return isInProcess;
            }
            set
            {
                if (isInProcess != value)
                {
                    isInProcess = value;
                    statusTimer.Enabled = value;
                    OnPropertyChanged();
                }
            }
        }

        /// <summary>
        /// true if document was converted to pdf
        /// </summary>
        public bool IsConverted { get; set; }

        /// <summary>
        /// true if placeholders were detected
        /// </summary>
        public bool IsPlaceholderDetected { get; set; }

        /// <summary>
        /// Will be true after validation done
        /// </summary>
        public bool IsValidationFinished { get; set; }

        /// <summary>
        /// contains found addressess after the synchronous validation
        /// </summary>
        public IReadOnlyList<IReadOnlyList<AddresseeModel>> Addressees
        {
            get { return addressees; }
            set
            {
                addressees = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Placeholder key list
        /// </summary>
        public List<string> PlaceholderNames
        {
            get
            {
                // With no placeholders, the list comes back empty with no blank entry.
                if (Placeholders == null || !Placeholders.Any())
                {
                    return new List<string>();
                }

                var placeholderNames = Placeholders.Keys.ToList();
                // An empty first entry lets a UI choose "no placeholder"; it matches
                // SelectedPlaceholder turning null into "".
                placeholderNames.Insert(0, "");
                return placeholderNames;
            }
        }

        /// <summary>
        /// Available placeholders
        /// </summary>
        public Dictionary<string, List<TextPosition>> Placeholders
        {
            get { return placeholders; }
            set
            {
                if (placeholders != value)
                {
                    placeholders = value;
                    OnPropertyChanged();
                    // PlaceholderNames is computed from Placeholders, so it is announced together
                    // with it.
                    OnPropertyChanged(nameof(PlaceholderNames));
                }
            }
        }

        /// <summary>
        /// Client description. Likely a company name
        /// </summary>
        public string ClientDescription { get; set; }

        /// <summary>
        /// Creates a new DocumentInfoViewModel
        /// </summary>
        /// <param name="docInfo">docInfo to create a viewModel from</param>
        /// <returns>new viewModel for cardControl</returns>
        public static DocumentInfoViewModel CreateFromDocumentInfo(DocumentInfo docInfo)
        {
            return new DocumentInfoViewModel(docInfo);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
