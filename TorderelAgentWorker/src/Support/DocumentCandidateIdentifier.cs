using System;
using System.Collections.Generic;
using System.Linq;
using TorderelConnectorService.Extensions;
using DE.Zalritec.Torderel.TorderelLib.Models;
using DE.Zalritec.Torderel.Storage.Models;
using DocumentInfo = DE.Zalritec.Torderel.TorderelLib.Models.DocumentInfo;
using log4net;

namespace TorderelAgentWorker.Support;

/// <summary>
/// Finds the DMS document that corresponds to an earlier saved record and returns it only when the
/// match is unique.
/// </summary>
public static class DocumentCandidateIdentifier
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(DocumentCandidateIdentifier));

    /// <summary>
    /// Tries to identify the candidate from the DMS, which corresponds to a DocumentInformation, which has been saved earlier.
    /// The local information has to be passed as an argument plus a list containing all current documents found by REST-client in target folder.
    /// </summary>
    /// <param name="srcInformation">A DocumentInformation, which has been saved earlier</param>
    /// <param name="existingDocuments">All current documents found by REST-client</param>
    /// <returns>The found candidate or null, if it has not been found</returns>
    public static DocumentInfo IdentifyCandidate(DocumentInformation srcInformation, List<DocumentInfo> existingDocuments)
    {
        if (srcInformation == null)
        {
            Log.Info("No saved document information found");
            return null;
        }

        if (existingDocuments == null || existingDocuments.Count == 0)
        {
            Log.Warn("No DMS document information found");
            return null;
        }

        Log.Info("Trying to detect original document");

        var infoMap = new Dictionary<DocumentInformation, DocumentInfo>();
        foreach (DocumentInfo d in existingDocuments)
        {
            // Each DMS document is keyed by its converted DocumentInformation, so two documents
            // whose conversions compare equal make Add throw ArgumentException and abort the whole
            // search.
            infoMap.Add(d.ToDocumentInformation(), d);
        }

        // Only the document file id is compared, so the saved record is matched to a DMS document
        // purely by that id.
        var fileIdMatches = CheckMatch(srcInformation, infoMap, (a, b) => a.DocumentFileId == b.DocumentFileId);
        LogMatch("documentFileId", fileIdMatches);

        // A single criterion list is passed, so the intersection is that list itself and any
        // duplicate id yields no match rather than a guess.
        DocumentInfo matchedDocument = GetMatch(fileIdMatches);
        if (matchedDocument == null)
        {
            Log.Info("No matching candidate found");
            return null;
        }

        Log.Info("Found matching candidate: " + matchedDocument.StructureItemId);

        return matchedDocument;
    }

    /// <summary>
    /// Gets a matching document.
    /// If parameter <paramref name="matchlists"/> has more than one element, the intersection of these lists is used to search for the match.
    /// If no matching document is found or the contents of the lists does not match or more than one match is found, <code>null</code> is returned.
    /// </summary>
    /// <param name="matchlists">One or more lists of matching criterias to be used to search for a candidate</param>
    /// <returns>The found candidate or <code>null</code></returns>
    private static DocumentInfo GetMatch(params List<DocumentInfo>[] matchlists)
    {
        // Any empty or null list would empty the intersection anyway, so it returns early; this
        // also keeps IntersectAll from calling First on a list that has nothing to intersect.
        if (matchlists.Where(lst => lst == null || lst.Count == 0).Any())
        {
            Log.Debug("Found empty matchlist -> no result");
            return null;
        }

        // Exactly one survivor is required; zero or several both give null, so an ambiguous match
        // is never picked.
        var intersection = IntersectAll(matchlists);
        DocumentInfo ret = null;
        if (intersection == null || intersection.Count == 0)
        {
            Log.Debug("No intersection found");
        }
        else if (intersection.Count == 1)
        {
            Log.Debug("Found exactly one intersection");
            ret = intersection[0];
        }
        else
        {
            Log.Debug("Found multiple intersections -> no decision possible");
        }

        return ret;
    }

    /// <summary>
    /// Returns the intersection of all elements of lists.
    /// </summary>
    /// <typeparam name="T">Type of the list elements</typeparam>
    /// <param name="lists">List to calculate intersection of the elements of this list</param>
    /// <returns>The intersection of all elements of lists</returns>
    private static List<T> IntersectAll<T>(IEnumerable<IEnumerable<T>> lists)
    {
        // Expects at least one list, since First throws on an empty sequence; the HashSet relies
        // on the element type's equality, so the same instance across lists counts as one.
        HashSet<T> hashSet = new HashSet<T>(lists.First());
        foreach (IEnumerable<T> list in lists.Skip(1))
        {
            hashSet.IntersectWith(list);
        }

        return hashSet.ToList();
    }

    private static void LogMatch(string description, List<DocumentInfo> matches)
    {
        if (matches.Count == 0)
        {
            Log.Info($"{description} does not match");
        }
        else if (matches.Count == 1)
        {
            Log.Info($"{description} does match");
        }
        else
        {
            Log.Info($"{description} does match multiple times");
        }
    }

    private static List<DocumentInfo> CheckMatch(DocumentInformation srcInformation, Dictionary<DocumentInformation, DocumentInfo> infoMap,
        Func<DocumentInformation, DocumentInformation, bool> matcher)
    {
        var ret = new List<DocumentInfo>();
        // Iterates keys and looks each value up again, which keeps the list order of the
        // dictionary rather than of the input list.
        foreach (var candidateInformation in infoMap.Keys)
        {
            if (matcher(srcInformation, candidateInformation))
            {
                ret.Add(infoMap[candidateInformation]);
            }
        }

        return ret;
    }
}
