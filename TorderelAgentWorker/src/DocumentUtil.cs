/*
 * Reduces the states of a group's documents to a single group state by fixed priority. A document
 * in UnknownDocument, Error, Aborted, Expired, Sending, WaitOnCompletion, ChangedInDms,
 * CheckedOut, DeletedInDms or ReadOnly decides the result, tested in that order. Complete or
 * Rejected is returned only when every document has that same state.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using DE.Zalritec.Torderel.Storage.Models;

namespace TorderelAgentWorker;

public static class DocumentUtil
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentUtil));

    public static DocumentState EvaluateGroupState(List<Document> docs)
    {
        // Distinct removes duplicates, so five Complete documents yield the one-element list
        // [Complete]. A null list throws ArgumentNullException from Select.
        var states = docs.Select(doc => doc.State).Distinct().ToList();

        // The first state that matches in this chain wins: a group with one Error document and one
        // Sending document yields Error.
        if (states.Contains(DocumentState.UnknownDocument))
        {
            Log.Debug("At least on state is DocumentState.UnknownDocument");
            return DocumentState.UnknownDocument;
        }

        if (states.Contains(DocumentState.Error))
        {
            Log.Debug("At least on state is DocumentState.Error");
            return DocumentState.Error;
        }

        if (states.Contains(DocumentState.Aborted))
        {
            Log.Debug("At least on state is DocumentState.Aborted");
            return DocumentState.Aborted;
        }

        if (states.Contains(DocumentState.Expired))
        {
            Log.Debug("At least on state is DocumentState.Expired");
            return DocumentState.Expired;
        }

        if (states.Contains(DocumentState.Sending))
        {
            Log.Debug("At least on state is DocumentState.Sending");
            return DocumentState.Sending;
        }

        if (states.Contains(DocumentState.WaitOnCompletion))
        {
            Log.Debug("At least on state is DocumentState.WaitOnCompletion");
            return DocumentState.WaitOnCompletion;
        }

        if (states.Contains(DocumentState.ChangedInDms))
        {
            Log.Debug("At least on state is DocumentState.ChangedInDms");
            return DocumentState.ChangedInDms;
        }

        if (states.Contains(DocumentState.CheckedOut))
        {
            Log.Debug("At least on state is DocumentState.CheckedOut");
            return DocumentState.CheckedOut;
        }

        if (states.Contains(DocumentState.DeletedInDms))
        {
            Log.Debug("At least on state is DocumentState.DeletedInDms");
            return DocumentState.DeletedInDms;
        }

        if (states.Contains(DocumentState.ReadOnly))
        {
            Log.Debug("At least on state is DocumentState.ReadOnly");
            return DocumentState.ReadOnly;
        }

        // Complete needs every document to be Complete; a mix of Complete and Rejected passes
        // every check and falls through to Error.
        if (states.Count == 1 && states[0] == DocumentState.Complete)
        {
            return DocumentState.Complete;
        }

        if (states.Count == 1 && states[0] == DocumentState.Rejected)
        {
            return DocumentState.Rejected;
        }

        // Reached for an empty list, for a mix of Complete and Rejected, and for any other state
        // not tested above; all of these map to Error.
        Log.Warn("Unsupported states: " + states.Select(s => s.ToString()).Aggregate("", (current, next) => current + ", " + next));

        return DocumentState.Error;
    }
}
