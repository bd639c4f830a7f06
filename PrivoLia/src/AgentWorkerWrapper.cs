/*
 * Gives the UI a single worker facade that switches between a local AgentWorker and the remote
 * AgentServiceWorker. AgentServiceEnabled makes the choice on every call, and it needs both the
 * service setting and a licensed agent service feature. Both workers stay subscribed from
 * construction on. Each handler forwards a worker's event only when the current mode matches that
 * worker, so listeners hear one source at a time. PostInit acts only in service mode: it checks
 * that the central service is reachable and has the right version, then offers to move locally
 * stored document groups to the server.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DE.Zalritec.Torderel.CommonLib.Events;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Models;
using TorderelAgent.Remote.Client;
using TorderelAgentWorker;
using log4net;
using License;

namespace PrivoLia
{
    public class AgentWorkerWrapper : INotifyPropertyChanged
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(AgentWorkerWrapper));

        private readonly SettingsModel settings;
        private readonly LicenseService licenseService;

        private readonly AgentWorker agentWorker;
        private readonly AgentServiceWorker agentServiceWorker;
        private readonly TorderelAgentClient torderelAgentClient;
        private readonly DocumentDao documentDao;

        public AgentWorkerWrapper(AgentWorker agentWorker, AgentServiceWorker agentServiceWorker, TorderelAgentClient torderelAgentClient, 
            DocumentDao documentDao, SettingsModel settings, LicenseService licenseService)
        {
            this.agentWorker = agentWorker;
            this.agentServiceWorker = agentServiceWorker;
            this.licenseService = licenseService;
            this.settings = settings;
            this.torderelAgentClient = torderelAgentClient;
            this.documentDao = documentDao;
            agentWorker.ProcessingFinished += AgentWorker_ProcessingFinished;
            agentWorker.WorkStarted += AgentWorker_WorkStarted;
            agentWorker.WorkFinished += AgentWorker_WorkFinished;
            agentWorker.WorkError += AgentWorker_WorkError;
            agentWorker.PropertyChanged += Worker_PropertyChanged;

            agentServiceWorker.ProcessingFinished += AgentServiceWorker_ProcessingFinished;
            agentServiceWorker.WorkStarted += AgentServiceWorker_WorkStarted;
            agentServiceWorker.WorkFinished += AgentServiceWorker_WorkFinished;
            agentServiceWorker.WorkError += AgentServiceWorker_WorkError;
        }

        /// <summary>
        /// Only the local AgentWorker's property changes are subscribed; a change to its Working is
        /// raised again as this wrapper's Working.
        /// </summary>
        private void Worker_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(AgentWorker.Working))
            {
                OnPropertyChanged(nameof(Working));
                return;
            }

            if (e.PropertyName == nameof(AgentServiceWorker.Working))
            {
                OnPropertyChanged(nameof(Working));
                return;
            }
        }

        /// <summary>
        /// Unlike the other handlers, this one forwards without checking the mode.
        /// </summary>
        private void AgentServiceWorker_ProcessingFinished(Event evt)
        {
            ProcessingFinished(evt);
        }

        private void AgentServiceWorker_WorkStarted()
        {
            if (AgentServiceEnabled)
                WorkStarted?.Invoke();
        }

        private void AgentServiceWorker_WorkFinished()
        {
            if (AgentServiceEnabled)
                WorkFinished?.Invoke();
        }

        private void AgentServiceWorker_WorkError(string msg)
        {
            if (AgentServiceEnabled)
                WorkError?.Invoke(msg);
        }

        /// <summary>
        /// The local worker reports a document and its group. They are turned into the same Event
        /// shape that the remote service delivers, so ProcessingFinished listeners handle both
        /// modes alike.
        /// </summary>
        private void AgentWorker_ProcessingFinished(Document doc, DocumentGroup dg)
        {
            if (!AgentServiceEnabled)
            {
                Event evt = new Event
                {
                    Message = "Processsing finished",
                    ClientName = dg.ClientName,
                    TorderelDocumentId = doc.TorderelDocumentId,
                    DocumentName = doc.DocumentName
                };
                ProcessingFinished?.Invoke(evt);
            }
        }

        private void AgentWorker_WorkStarted()
        {
            if (!AgentServiceEnabled)
                WorkStarted?.Invoke();
        }

        private void AgentWorker_WorkFinished()
        {
            if (!AgentServiceEnabled)
                WorkFinished?.Invoke();
        }

        private void AgentWorker_WorkError(string msg)
        {
            if (!AgentServiceEnabled)
                WorkError?.Invoke(msg);
        }

        public event Action<Event> ProcessingFinished;
        public event Action WorkStarted;
        public event Action WorkFinished;
        public event Action<string> WorkError;

        /// <summary>
        /// Read anew on each access, so a settings or license change redirects the next Update,
        /// StartWork or Working call without rebuilding the wrapper.
        /// </summary>
        public bool AgentServiceEnabled
        {
            get
            {
                return this.settings.AgentServiceEnabled && licenseService.Features.AgentService.IsLicensed;
            }
        }

        /// <summary>
        /// In service mode the workflow and token ids are not used; the remote service is only
        /// asked to refresh.
        /// </summary>
        public void Update(string workflowId, string tokenId)
        {
            if (AgentServiceEnabled)
            {
                agentServiceWorker.TriggerUpdate();
            }
            else
            {
                agentWorker.Update(workflowId, tokenId);
            }
        }

        public void TriggerUpdate()
        {
            if (AgentServiceEnabled)
            {
                agentServiceWorker.TriggerUpdate();
            }
            else
            {
                agentWorker.TriggerUpdate();
            }
        }

        /// <summary>
        /// In service mode this call does not return, because AgentServiceWorker.StartWork loops
        /// forever.
        /// </summary>
        public void StartWork()
        {
            if (AgentServiceEnabled)
            {
                agentServiceWorker.StartWork();
            }
            else
            {
                agentWorker.StartWork();
            }
        }

        /// <summary>
        /// Reports the worker of the current mode. For example, it is false in local mode even
        /// while a remote fetch is running.
        /// </summary>
        public bool Working
        {
            get
            {
                if (AgentServiceEnabled)
                    return agentServiceWorker.Working;
                
                return agentWorker.Working;
            }
        }

        #region INotifyPropertyChanged impl
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged ([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        /// <summary>
        /// Does nothing in local mode. In service mode it throws AgentStartupException with a
        /// German message when the service cannot be reached or reports a different version, and
        /// only after both checks pass does it look at local data.
        /// </summary>
        public void PostInit()
        {
            if (AgentServiceEnabled)
            {
                log.Info("Checking for unmigrated data");
                if (!torderelAgentClient.IsAvailable())
                {
                    throw new AgentStartupException("Zentraler Agent Service ist nicht erreichbar.\r\nPrüfen Sie die Anwendungsprotokolle und wenden Sie sich ggf. an Ihren Administrator.");
                }
                if (!torderelAgentClient.IsCorrectVersion())
                {
                    throw new AgentStartupException("Zentraler Agent Service hat die falsche Version. Der FP Sign TORDEREL Connector und Agent Service müssen in derselben Version installiert sein. Kontaktieren Sie Ihren Administrator, damit die Versionen entsprechend aktualisiert werden.");
                }
                IEnumerable<DocumentGroup> docGroups = documentDao.ListAllDocumentGroups();
                // Migration needs at least one local group and a Yes answer in the message box.
                // Answering No leaves local data untouched, and the question is asked again on the
                // next PostInit.
                if (docGroups.Any() && System.Windows.MessageBox.Show("Es sind lokale Daten vorhanden - sollen diese auf den zentralen Server migriert werden?",
                                "FP Sign TORDEREL Connector - Datenmigration", System.Windows.MessageBoxButton.YesNo) == System.Windows.MessageBoxResult.Yes)
                {
                    try
                    {
                        foreach (var group in docGroups)
                        {
                            // The local id is saved before ResetIds so that the delete afterwards
                            // targets the local rows, whatever ResetIds changes on the uploaded
                            // copy.
                            int oldGroupId = group.Id.Value;
                            log.Info($"Migrating document group {group.Id}");
                            GroupWithDocuments groupWithDocuments = documentDao.PopulateDocumentsV2(group);
                            groupWithDocuments.ResetIds();
                            log.Debug("Uploading document group");
                            torderelAgentClient.SaveRemote(groupWithDocuments);
                            log.Debug($"Deleting local dataset with id {group.Id}");
                            // The local group is deleted only after SaveRemote returns, so a
                            // failed upload keeps that group locally. Groups already moved stay
                            // deleted, the loop stops at the first failure and the catch shows an
                            // error box, so a later run retries the rest.
                            documentDao.DeleteByGroupId(oldGroupId);
                        }
                        System.Windows.MessageBox.Show("Migration erfolgreich abgeschlossen",
                                "FP Sign TORDEREL Connector - Datenmigration", System.Windows.MessageBoxButton.OK);
                    }
                    catch(Exception ex)
                    {
                        log.Warn(ex);
                        System.Windows.MessageBox.Show("Bei der Migration ist ein Fehler aufgetreten. Versuchen Sie es später erneut",
                                "FP Sign TORDEREL Connector - Datenmigration", System.Windows.MessageBoxButton.OK);
                    }
                }
            }
        }
    }
}
