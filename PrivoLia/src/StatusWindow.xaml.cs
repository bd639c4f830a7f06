/*
 * Shows a filterable status grid of document groups and their documents. UpdateDocuments reads
 * groups from the remote agent service in service mode or from the local database otherwise, and
 * turns each document into a row view model. A refresh click clears NotUpdating and asks the
 * worker wrapper for an update. When the wrapper reports WorkFinished, the grid is rebuilt on the
 * UI thread and NotUpdating is set again. The Filter setter hides rows by case-insensitive text
 * match.
 */
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Dao;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using DE.Zalritec.Torderel.ConnectorUI;
using DE.Zalritec.Torderel.Storage.Models;
using PrivoLia.Converters;
using PrivoLia.Model;
using License;
using TorderelAgent.Remote.Client;
using DE.Zalritec.Torderel.TorderelConnectorService;

namespace PrivoLia
{
    /// <summary>
    /// Interaction logic for StatusWindow.xaml
    /// </summary>
    public partial class StatusWindow : Window
    {
        public static readonly DependencyProperty NotUpdatingProperty       = DependencyProperty.Register("NotUpdating", typeof(bool), typeof(StatusWindow), new PropertyMetadata(true));
        /// <summary>
        /// The metadata default is a single shared instance, so the constructor assigns a fresh
        /// StatusModel before the window's bindings and the delete command use it.
        /// </summary>
        public static readonly DependencyProperty StatusModelProperty       = DependencyProperty.Register("StatusModel", typeof(StatusModel), typeof(StatusWindow), new PropertyMetadata(new StatusModel()));
        private                string             filter = "";
        public ICommand DeleteEntryCommand { get; }

        public SettingsModel Settings => settings;

        private          readonly AgentWorkerWrapper                     agentWorkerWrapper;
        private          readonly TorderelAgentClient               torderelAgentClient;

        private readonly SettingsModel settings;
        private readonly DocumentDao   documentDao;
        private readonly LicenseService licenseService;
        private readonly string lorreTixAccount;
        private readonly StatusToViewTextConverter statusToViewTextConverter = new StatusToViewTextConverter();

        public bool NotUpdating
        {
            get { return (bool)GetValue(NotUpdatingProperty); }
            set { SetValue(NotUpdatingProperty, value); }
        }

        /// <summary>
        /// Same rule as AgentWorkerWrapper.AgentServiceEnabled, evaluated on each use.
        /// </summary>
        private bool IsAgentServiceMode => settings.AgentServiceEnabled && licenseService.Features.AgentService.IsLicensed;

        public StatusModel StatusModel
        {
            get { return (StatusModel)GetValue(StatusModelProperty); }
            set { SetValue(StatusModelProperty, value); }
        }

        public string Filter
        {
            get { return this.filter; }
            // A row stays visible when the filter is null or empty, or when the filter occurs in
            // its job type, client name, group id, workflow ident, displayed state text or
            // document name. For example, the filter "sig" keeps every row whose job type is shown
            // as "Signatur".
            set
            {
                this.filter = value;
                foreach (var documentStatusViewModel in StatusModel.DocumentData)
                {
                    documentStatusViewModel.IsVisible = string.IsNullOrEmpty(value) ||
                                                        documentStatusViewModel.JobType.ToLowerInvariant().Contains(value.ToLowerInvariant())   ||
                                                        (documentStatusViewModel.ClientName ?? "").ToLowerInvariant().Contains(value.ToLowerInvariant())
                                                        || (documentStatusViewModel.LorreTixGroupId ?? "").ToLowerInvariant().Contains(value.ToLowerInvariant())
                                                        || (documentStatusViewModel.LorreTixWorkflowIdent ?? "").ToLowerInvariant().Contains(value.ToLowerInvariant())
                                                        || statusToViewTextConverter.Convert(documentStatusViewModel.State).ToLowerInvariant().Contains(this.filter.ToLowerInvariant())
                                                        || (documentStatusViewModel.DocumentName ?? "").ToLowerInvariant().Contains(this.filter.ToLowerInvariant());
                }
            }
        }

        public ICommand NavigateToDmsCommand { get; } = new NavigateDmsDocumentCommand();

        public StatusWindow(AgentWorkerWrapper agentWorkerWrapper, SettingsModel settings, DocumentDao documentDao, string lorreTixAccount,
            TorderelAgentClient torderelAgentClient, LicenseService      licenseService)
        {
            this.agentWorkerWrapper = agentWorkerWrapper;
            this.settings           = settings;
            this.agentWorkerWrapper.WorkFinished += AgentWorkerWrapper_WorkFinished;
            // Unsubscribing on close stops the wrapper from holding on to this window and
            // rebuilding a closed grid.
            Closed += (sender, e) => this.agentWorkerWrapper.WorkFinished -= AgentWorkerWrapper_WorkFinished;
            this.documentDao        = documentDao;
            this.lorreTixAccount      = lorreTixAccount;
            this.torderelAgentClient = torderelAgentClient;
            this.licenseService = licenseService;
            StatusModel = new StatusModel();
            InitializeComponent();
            UpdateDocuments();
            // The command gets the same StatusModel instance the grid is bound to, so it works on
            // the displayed rows.
            this.DeleteEntryCommand = new DeleteEntryCmnd(settings, StatusModel, documentDao, torderelAgentClient);
        }

        /// <summary>
        /// WorkFinished can be raised on a worker thread, so the rebuild and the flag change are
        /// marshalled onto the UI thread with Dispatcher.Invoke.
        /// </summary>
        private void AgentWorkerWrapper_WorkFinished()
        {
            Dispatcher.Invoke(() =>
            {
                UpdateDocuments();
                NotUpdating = true;
            });
        }

        private void Close_StatusWindow(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Refresh_Data(object sender, RoutedEventArgs e)
        {
            // NotUpdating stays false until AgentWorkerWrapper_WorkFinished sets it back, which
            // happens only when the wrapper raises WorkFinished.
            NotUpdating = false;
            agentWorkerWrapper.TriggerUpdate();
        }

        /// <summary>
        /// Rebuilds the grid from scratch from the remote service or the local database and applies
        /// the current filter to the new rows.
        /// </summary>
        private void UpdateDocuments()
        {
            documentDao.LorreTixAccount = lorreTixAccount;
            StatusModel.DocumentData.Clear();
            List<DocumentGroupWithDocuments> docGroups = null;
            if (IsAgentServiceMode)
            {
                docGroups = torderelAgentClient.ReadRemoteDocuments(lorreTixAccount);
            }
            else
            {
                docGroups = ReadLocalDocuments(documentDao);
            }

            foreach ( var dg in docGroups)
            {
                // Null groups and groups without a document list are skipped.
                if (dg?.Documents != null)
                {
                    foreach (var d in dg.Documents)
                    {
                        // A CancelledAfterRemind state also counts as deleted. When JobType is Signature, the row
                        // shows "Signatur" and leaves the workflow column empty.
                        var       documentStatusViewModel  = new DocumentStatusViewModel
                        {
                            Created             = dg.Created,
                            TorderelDocumentId     = d.TorderelDocumentId,
                            GroupId             = d.GroupId,
                            DocumentId          = d.Id,
                            LorreTixGroupId       = dg.LorreTixGroupId,
                            IsGroupWorkflow     = dg.Documents.Count > 1,
                            Creator             = dg.Creator,
                            LorreTixAccount       = dg.LorreTixAccount,
                            DeletedInLorreTix     = d.DeletedInLorreTix || d.State == DocumentState.CancelledAfterRemind,
                            ClientName          = dg.ClientName,
                            RemindCount         = dg.RemindCount ?? 0,
                            LorreTixWorkflowIdent = dg.JobType == JobType.Signature ? "" : d.LorreTixWorkflowId,
                            JobType             = dg.JobType == JobType.Signature ? "Signatur" : dg.JobType.ToString()  ,
                            State               = d.State,
                            StatusLastError     = d.StatusLastError,
                            DocumentName        = d.DocumentName,
                            HistoryLink         = $"{settings.LorreTixAppUrl}/request/history/{d.LorreTixWorkflowId}"
                        };

                        // Each row has IsGroupWorkflow true when its group holds more than one
                        // document, and RemindCount 0 when the group has no count. It also gets a
                        // history link built from the app URL and the workflow id, even for
                        // signature jobs.
                        StatusModel.DocumentData.Add(documentStatusViewModel);
                    }
                }
            }

            // Counts are taken over all rows, hidden or not. For example, rows from creators A, A
            // and B give 2 distinct creators, so HasMultipleCreators is true, while a single
            // creator or no rows gives false.
            var distinctDocumentCreatorCount = StatusModel.DocumentData.Select(doc => doc.Creator).Distinct().Count();
            StatusModel.HasMultipleCreators = distinctDocumentCreatorCount > 1;
            var distinctDocumentLorreTixAccountCount = StatusModel.DocumentData.Select(doc => doc.LorreTixAccount).Distinct().Count();
            StatusModel.HasMultipleLorreTixAccounts = distinctDocumentLorreTixAccountCount > 1;
            Filter = filter;
        }

        private static List<DocumentGroupWithDocuments> ReadLocalDocuments(DocumentDao documentDao)
        {
            return documentDao.ListAllDocumentGroupsWithDocuments();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // The URI is opened with the system's default handler, and marking the event handled
            // keeps WPF from navigating itself.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            // Handling Return stops the key from going on to other handlers of the routed event.
            if (e.Key == Key.Return)
            {
                e.Handled = true;
            }
        }
    }
}
