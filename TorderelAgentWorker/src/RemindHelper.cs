/*
 * Decides whether a document group gets a reminder, a cancellation or nothing. The constructor
 * turns the settings into a minute interval, a reminder limit and two enable flags. Every
 * GetRemindAction overload ends in the four-argument one, which tests cancellation before
 * reminding. Both tests apply only to workflow groups whose state from
 * DocumentUtil.EvaluateGroupState is WaitOnCompletion, and both count elapsed time from the last
 * reminder or, without one, from creation.
 */
using System;
using System.Collections.Generic;
using DE.Zalritec.Torderel.Configuration;
using DE.Zalritec.Torderel.Storage.Models;
using log4net;

namespace TorderelAgentWorker;

public class RemindHelper
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(RemindHelper));

    private readonly int remindMinutes;

    /// <summary>
    /// Reminder limit: below it a group can be reminded, and at or above it the group can only be
    /// cancelled.
    /// </summary>
    private readonly int remindCount;

    private readonly bool remindEnabled;

    private readonly bool cancelEnabled;

    public enum RemindAction
    {
        None,
        Remind,
        Cancel
    }

    public RemindHelper(SettingsModel settings)
    {
        Log.Debug("settings.RemindOlderThan: " + settings.RemindOlderThan);
        int minDaysFromUserSettings = settings.RemindOlderThan.Value;
        // Values below one day are raised to one, so a setting of 0 or -2 becomes 1 day, which
        // gives 1440 minutes.
        if (minDaysFromUserSettings < 1)
        {
            Log.Warn($"Remind-time of {minDaysFromUserSettings} is too short. Minimum is {1}.");
            minDaysFromUserSettings = 1;
        }

        remindMinutes = minDaysFromUserSettings * 60 * 24;
        remindCount = settings.RemindCount.Value;
        remindEnabled = settings.ReminderEnabled.Value;
        cancelEnabled = settings.CancelAfterRemindExpiry.Value;
    }

    public RemindAction GetRemindAction(GroupWithDocuments groupWithDocuments)
    {
        // Uses local time from DateTime.Now; the overloads that take calculationTime let the
        // caller fix the evaluation moment.
        return GetRemindAction(groupWithDocuments, DateTime.Now);
    }

    public RemindAction GetRemindAction(GroupWithDocuments groupWithDocuments, DateTime calculationTime)
    {
        return GetRemindAction(groupWithDocuments.DocumentGroup, groupWithDocuments.Documents, calculationTime);
    }

    public RemindAction GetRemindAction(DocumentGroup dg, List<Document> docs)
    {
        return GetRemindAction(dg, docs, DateTime.Now);
    }

    public RemindAction GetRemindAction(DocumentGroup dg, List<Document> docs, DateTime calculationTime)
    {
        // Cancellation is only reachable when reminders are also enabled, because this check
        // returns None first.
        if (!remindEnabled)
        {
            return RemindAction.None;
        }

        if (!IsRemindSupported(dg))
        {
            Log.Debug($"DocumentGroup {dg.Id} does not support remind/cancel actions.");
            return RemindAction.None;
        }

        // Cancel and remind exclude each other through the count: cancel needs RemindCount >=
        // remindCount, and remind needs it to be lower.
        if (IsCancelRequired(dg, docs, calculationTime))
        {
            Log.Debug($"DocumentGroup {dg.Id} allows cancellation.");
            return RemindAction.Cancel;
        }

        if (IsRemindRequired(dg, docs, calculationTime))
        {
            Log.Debug($"DocumentGroup {dg.Id} allows reminding.");
            return RemindAction.Remind;
        }

        Log.Debug($"DocumentGroup {dg.Id} does not require any remind-action.");
        return RemindAction.None;
    }

    private bool IsRemindSupported(DocumentGroup dg)
    {
        return dg.JobType == JobType.Workflow;
    }

    private bool IsRemindRequired(DocumentGroup dg, List<Document> docs, DateTime calculationTime)
    {
        if (!remindEnabled)
        {
            return false;
        }

        if (!IsRemindSupported(dg))
        {
            return false;
        }

        // max remind count reached?
        if (dg.RemindCount >= remindCount)
        {
            return false;
        }

        var isRemindable = DocumentUtil.EvaluateGroupState(docs) == DocumentState.WaitOnCompletion;
        var isTimeRemindable = IsRemindableByTimestamp(dg, calculationTime);
        Log.Debug($"DocumentGroup {dg.Id} is remindable: {isRemindable}");
        
        isRemindable &= isTimeRemindable;
        return isRemindable;
    }

    private bool IsRemindableByTimestamp(DocumentGroup dg, DateTime calculationTime)
    {
        // A group created at 08:00 with 1 day set becomes due at 08:00 the next day. Once
        // LastRemind is set, the interval counts from it instead.
        DateTime startTimeForRemind = dg.LastRemind ?? dg.Created;
        // The boundary is inclusive: the group is due when start plus interval equals
        // calculationTime or lies before it.
        return !(startTimeForRemind.AddMinutes(remindMinutes) > calculationTime);
    }

    private bool IsCancelRequired(DocumentGroup dg, List<Document> docs, DateTime calculationTime)
    {
        if (!cancelEnabled)
        {
            return false;
        }

        if (!IsRemindSupported(dg))
        {
            return false;
        }

        // max remind count not reached yet
        if (dg.RemindCount < remindCount)
        {
            return false;
        }

        var isRemindable = DocumentUtil.EvaluateGroupState(docs) == DocumentState.WaitOnCompletion;
        Log.Debug($"DocumentGroup {dg.Id} is remindable: {isRemindable}");

        var isTimeRemindable = IsRemindableByTimestamp(dg, calculationTime);

        isRemindable &= isTimeRemindable;
        return isRemindable;
    }
}
