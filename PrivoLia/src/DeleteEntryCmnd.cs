/*
 * Deletes finished entries from the status overview after the user confirms. CanExecute allows a
 * row only if it is a DocumentStatusViewModel, deletion is enabled in settings and its state
 * counts as finished. Execute removes either a whole group or a single document. It deletes
 * through the remote agent client when the agent service is enabled and through the local document
 * store otherwise, then drops the matching rows from statusModel.DocumentData. Exceptions are
 * logged and not rethrown.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using TorderelAgent.Remote.Client;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Dao;
using DE.Zalritec.Torderel.Storage.Models;
using PrivoLia.Model;
using log4net;

namespace PrivoLia
{
    public class DeleteEntryCmnd : ICommand
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DeleteEntryCmnd));
        private readonly DocumentDao documentDao;
        /// <summary>
        /// Read once in the constructor; a later settings change takes effect only for a newly
        /// created command.
        /// </summary>
        private readonly bool allowDeletion;
        /// <summary>
        /// Chooses where deletions go: the remote agent client when true, the local DocumentDao
        /// when false.
        /// </summary>
        private readonly bool isAgentServiceMode;
        private readonly TorderelAgentClient torderelAgentClient;
        private readonly StatusModel statusModel;

        public DeleteEntryCmnd(SettingsModel settings, StatusModel statusModel, DocumentDao documentDao, TorderelAgentClient torderelAgentClient)
        {
            this.documentDao = documentDao;
            allowDeletion = settings.AllowOverviewDeletion!.Value;
            isAgentServiceMode = settings.AgentServiceEnabled;
            this.statusModel = statusModel;
            this.torderelAgentClient = torderelAgentClient;
        }

        public bool CanExecute(object parameter)
        {
            // With AllowOverviewDeletion false this returns false for every row; a null or
            // differently typed parameter also gives false.
            return parameter is DocumentStatusViewModel model && allowDeletion && DocumentStateHelper.IsFinished(model.State);
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            try
            {
                if (!(parameter is DocumentStatusViewModel model))
                {
                    return;
                }

                var caption = "Löschen bestätigen";
                // A group entry removes every entry sharing its GroupId, not just the clicked row.
                // The prompt shows LorreTixGroupId while the deletion uses GroupId.
                if (model.IsGroupWorkflow)
                {
                    if (MessageBox.Show($"Bitte bestätigen Sie, dass alle Vorgänge der Gruppe {model.LorreTixGroupId} entfernt werden sollen.\r\nDies kann nicht rückgängig gemacht werden, die Vorgänge werden nicht aus ZENLEVIO Sign entfernt!",
                            caption, MessageBoxButton.OKCancel, MessageBoxImage.Warning)
                        == MessageBoxResult.OK)
                    {
                        log.Info("Removing all documents with GroupId " + model.GroupId);
                        if (isAgentServiceMode)
                        {
                            torderelAgentClient.DeleteByGroupId(model.GroupId!.Value);
                        }
                        else
                        {
                            documentDao.DeleteByGroupId(model.GroupId!.Value);
                        }

                        // Copied to a local so the filter lambda compares against a plain value.
                        var groupId = model.GroupId!.Value;
                        // ToList takes a snapshot first, so removing items does not change
                        // DocumentData while it is being enumerated.
                        foreach (var item in statusModel.DocumentData.Where(item => item.GroupId == groupId).ToList())
                        {
                            log.Debug("Removing item " + item.DocumentId + " | " + item.GroupId);
                            statusModel.DocumentData.Remove(item);
                        }

                        // Refreshes the default view so bound lists drop the removed rows; the
                        // null check covers a collection that has no view.
                        CollectionViewSource.GetDefaultView(statusModel.DocumentData)?.Refresh();
                    }
                }
                else if (model.DocumentId.HasValue)
                {
                    MessageBoxResult result;
                    // Only the prompt text differs between these three cases: signature jobs,
                    // entries without a workflow ident, and entries with one. The deletion that
                    // follows is the same.
                    if (model.JobType == "Signatur")
                    {
                        result = MessageBox.Show(
                            "Bitte bestätigen Sie, dass der Signaturvorgang entfernt werden soll.\r\nDies kann nicht rückgängig gemacht werden!",
                            caption,
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    }
                    else if (model.LorreTixWorkflowIdent == null)
                    {
                        result = MessageBox.Show(
                            "Bitte bestätigen Sie, dass der Vorgang entfernt werden soll.\r\nDies kann nicht rückgängig gemacht werden!",
                            caption,
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    }
                    else
                    {
                        result = MessageBox.Show(
                            $"Bitte bestätigen Sie, dass der Vorgang zum Dokument mit der Id {model.LorreTixWorkflowIdent} entfernt werden sollen.\r\nDies kann nicht rückgängig gemacht werden, der Vorgang wird nicht aus ZENLEVIO Sign entfernt!",
                            caption,
                            MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                    }

                    if (result == MessageBoxResult.OK)
                    {
                        if (isAgentServiceMode)
                        {
                            torderelAgentClient.DeleteByDocumentId(model.DocumentId!.Value);
                        }
                        else
                        {
                            documentDao.DeleteByDocumentId(model.DocumentId!.Value);
                        }

                        // Runs only after the delete call returns, so a failing delete leaves the
                        // row in the list.
                        statusModel.DocumentData.Remove(model);
                    }
                }
                else
                {
                    // Without a group flag or a document id nothing is deleted; the case is only
                    // logged.
                    log.Warn("No information available to delete entry");
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the dialogs or delete calls end here, and rows removed before
                // the failure stay removed.
                log.Warn(ex);
            }
        }
    }
}
