/*
 * Maps document groups, their documents and per-document information between model objects and a
 * SQLite database reached through DBConnector. Most methods open a short-lived connection per
 * call, build SQL text from interpolated integers or bound parameters, and turn result rows into
 * models through the private To and Read helpers. Account filtering keeps rows whose account is
 * null or equal to a lowercased account, with the LorreTixAccount property as the fallback when no
 * account argument is given. Timestamps are written as UTC and read back as local time. Inserts
 * learn their new Id from last_insert_rowid on the same connection that ran them.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using DE.Zalritec.Torderel.Storage.Models;
using Microsoft.Data.Sqlite;

namespace DE.Zalritec.Torderel.Storage.Dao;

using DE.Zalritec.Torderel.Storage.Database;

public class DocumentDao
{
    /// <summary>
    /// REPLACE INTO is SQLite's INSERT OR REPLACE: a row that would break a uniqueness constraint
    /// is removed and the new one inserted, so one statement serves both the first save and later
    /// saves of document information.
    /// </summary>
    private const string SQL_INSERT_REPLACE_DOC_INFO = 
        "REPLACE INTO document_information "+
        "(DocumentId, DocumentName, DocumentFileId, CreationDate, LastModificationDate, FileSize)"+
        "VALUES (@DocumentId, @DocumentName, @DocumentFileId, @CreationDate, @LastModificationDate, @FileSize);";

    /// <summary>
    /// Id is left out so SQLite assigns it; SaveOrUpdate reads it back afterwards with
    /// last_insert_rowid.
    /// </summary>
    private const string SQL_INSERT_DOC =
        "INSERT INTO document "+
        "(DocumentName, LorreTixWorkflowId, TorderelDocumentId, TorderelStructureItemId, State, StatusLastError, LastUpdate, GroupId, Failed, DeletedInLorreTix, ErrorCount, LorreTixTag)" +
        "VALUES (@DocumentName, @LorreTixWorkflowId, @TorderelDocumentId, @TorderelStructureItemId, @State, @StatusLastError, @LastUpdate, @GroupId, @Failed, @DeletedInLorreTix, @ErrorCount, @LorreTixTag);";

    private const string SQL_UPDATE_DOC = @"
            UPDATE document
            SET DocumentName = @DocumentName, DocumentName = @DocumentName, LorreTixWorkflowId = @LorreTixWorkflowId, TorderelDocumentId = @TorderelDocumentId, TorderelStructureItemId = @TorderelStructureItemId, State = @State, StatusLastError = @StatusLastError, LastUpdate = @LastUpdate, GroupId = @GroupId, DeletedInLorreTix = @DeletedInLorreTix, ErrorCount = @ErrorCount, Failed = @Failed, LorreTixTag = @LorreTixTag WHERE Id = @Id;";
        
    /// <summary>
    /// As with documents, Id is assigned by SQLite; State comes from a parameter that
    /// PopulateCommand(DocumentGroup) always sets to 0.
    /// </summary>
    private const string SQL_INSERT_DG =
        "INSERT INTO document_group " +
        "(ClientName, LorreTixGroupId, LorreTixToken, LorreTixTokenExpiry, LorreTixAccount, State, StatusLastError, Created, LastUpdate, LastRemind, RemindCount, Hidden, Failed, Creator, JobType)" +
        "VALUES (@ClientName, @LorreTixGroupId, @LorreTixToken, @LorreTixTokenExpiry, @LorreTixAccount, @State, @StatusLastError, @Created, @LastUpdate, @LastRemind, @RemindCount, @Hidden, @Failed, @Creator, @JobType);";
    
    private const string SQL_UPDATE_DG = @"
            UPDATE document_group
            SET ClientName = @ClientName, LorreTixGroupId = @LorreTixGroupId, LorreTixToken = @LorreTixToken, LorreTixTokenExpiry = @LorreTixTokenExpiry, LorreTixAccount = @LorreTixAccount, StatusLastError = @StatusLastError, Created = @Created, LastUpdate = @LastUpdate, LastRemind = @LastRemind, RemindCount = @RemindCount, Hidden = @Hidden, Failed = @Failed, Creator = @Creator, JobType = @JobType WHERE Id = @Id;";
    /// <summary>
    /// Source of connections; each querying method opens one and disposes it with using when it
    /// returns.
    /// </summary>
    private protected readonly DBConnector dbConnector;
    
    /// <summary>
    /// Default account filter for the list queries when no account argument is passed; null or
    /// empty means only groups without an account match.
    /// </summary>
    public string? LorreTixAccount { get; set; }

    /// <summary>
    /// Only keeps the connector; no connection is opened until a method runs.
    /// </summary>
    public DocumentDao(DBConnector dbConnector)
    {
        this.dbConnector = dbConnector;
    }

    /// <summary>
    /// Returns visible groups that hold a token and have at least one unfinished document not yet
    /// linked to a workflow, limited by the account filter.
    /// </summary>
    public virtual List<DocumentGroup> ListDocGroupsWithoutLorreTixWorkflow(string? lorreTixAccount = null)
   {
        // An explicit argument takes precedence over the LorreTixAccount property.
        string? account = lorreTixAccount ?? this.LorreTixAccount;
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT dg.* FROM document_group dg  
                    INNER JOIN document doc
	                    ON dg.id = doc.GroupId
                    WHERE dg.Hidden is FALSE 
                        AND doc.LorreTixWorkflowId IS NULL                                                             
                        AND dg.LorreTixToken IS NOT NULL
                        AND doc.State NOT IN  ({DocumentStateHelper.FinishedStatesIntValuesJoined})";
        // The account condition is opened as a parenthesis so its OR cannot widen the AND
        // conditions above; with account "ab" the tail reads AND (dg.LorreTixAccount is NULL OR
        // dg.LorreTixAccount = @LorreTixAccount).
        cmd.CommandText += @"
                        AND (dg.LorreTixAccount is NULL";

        if (! string.IsNullOrEmpty(account))
        {
            cmd.CommandText += @"
 OR dg.LorreTixAccount = @LorreTixAccount";
        }
        // Closes the parenthesis in both branches; without an account the condition is just
        // dg.LorreTixAccount is NULL.
        cmd.CommandText += @"
)";


        cmd.CommandText += ";";
        // This query compares the stored account without lower(), so it depends on stored accounts
        // already being lowercase, as PopulateCommand(DocumentGroup) writes them.
        PopulateAccountForDocumentGroup(cmd, account);
        return ToDocumentGroups(cmd.ExecuteReader());
    }

   /// <summary>
   /// Delegates with no date limit, so every group passing the account filter is returned, newest
   /// first.
   /// </summary>
   public virtual IEnumerable<DocumentGroup> ListAllDocumentGroups(string? lorreTixAccount = null)
    {
        return this.ListAllDocumentGroups(lorreTixAccount, null);
    }

    /// <summary>
    /// Lists groups whose account is null or equals the lowercased account, ordered by Created
    /// descending, optionally keeping only groups created strictly after a given time.
    /// </summary>
    public IEnumerable<DocumentGroup> ListAllDocumentGroups(string? lorreTixAccount, DateTime? after)
    {
        string? account = lorreTixAccount ?? this.LorreTixAccount;

        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = @"
                    SELECT * FROM document_group dg WHERE (dg.LorreTixAccount is NULL";

        if (! string.IsNullOrEmpty(account))
        {
            cmd.CommandText += " OR lower(dg.LorreTixAccount) = @LorreTixAccount";
        }

        cmd.CommandText += ")";
        cmd.CommandText = cmd.CommandText ?? "";

        // Parameters are matched by name, so binding before the ORDER BY is appended to the text
        // has no effect on the result.
        PopulateAccountForDocumentGroup(cmd, account);

        cmd.CommandText += "  ORDER BY Created desc;";

        var allDocumentGroups = ToDocumentGroups(cmd.ExecuteReader());

        // The date filter runs in memory after all matching rows are read; both sides are local
        // times because ReadDocumentGroup converts Created, and a group whose Created equals the
        // limit is left out.
        if (after != null)
        {
            allDocumentGroups = allDocumentGroups.Where(dg => dg.Created > after).ToList();
        }

        return allDocumentGroups;
    }


    /// <summary>
    /// Filters by the LorreTixAccount property and runs one extra document query per group.
    /// </summary>
    public List<DocumentGroupWithDocuments> ListAllDocumentGroupsWithDocuments()
    {
        return this.ListAllDocumentGroups().Select(dg => this.PopulateDocuments(dg)).ToList();
    }

    /// <summary>
    /// Returns the groups of dg's account created after dg, each with documents; dg itself drops
    /// out through the strict comparison. A null dg or one without account yields an empty list
    /// instead of falling back to the LorreTixAccount property.
    /// </summary>
    public List<DocumentGroupWithDocuments> ListAllDocumentGroupsAfter(DocumentGroup dg)
    {
        string? account = dg?.LorreTixAccount;
        DateTime? after = dg?.Created;

        if (account == null || after == null)
        {
            return new List<DocumentGroupWithDocuments>();
        }

        return this.ListAllDocumentGroups(account, after).Select(dgrp => this.PopulateDocuments(dgrp)).ToList();
    }

    /// <summary>
    /// Pairs the group with its documents; document information is not loaded here, unlike
    /// PopulateDocumentsV2.
    /// </summary>
    public DocumentGroupWithDocuments PopulateDocuments(DocumentGroup dg)
    {
        List<Document> docs = this.GetDocumentsForGroup(dg);

        return new DocumentGroupWithDocuments(dg, docs);
    }

    /// <summary>
    /// Loads the group's documents, then the information row of each, one query per document.
    /// </summary>
    public GroupWithDocuments PopulateDocumentsV2(DocumentGroup dg)
    {
        var documents = this.GetDocumentsForGroup(dg);
        foreach (var document in documents)
        {
            // Id is always set on documents read back, since ReadDocument assigns it from the Id
            // column; a document without an information row gets null.
            document.DocumentInformation = this.GetDocumentInformation(document.Id!.Value);
        }
         

        return new GroupWithDocuments()
        {
            DocumentGroup = dg,
            Documents = documents
        };
    }

    /// <summary>
    /// Finds the group owning the given document and returns it fully populated through
    /// PopulateDocumentsV2, or null when no joined row exists.
    /// </summary>
    public GroupWithDocuments? GetDocumentGroupForDocumentId(int documentId)
    {
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT document_group.*
                    FROM document_group
                    JOIN document ON document_group.id = document.GroupId
                    WHERE document.id = {documentId}";
        var res = cmd.ExecuteReader();
        // Only the first row is mapped; a single document id joins to at most one group.
        if (!res.Read()) return null;

        var documentGroup = ReadDocumentGroup(res);
       
        return this.PopulateDocumentsV2(documentGroup);
    }

    /// <summary>
    /// Works like GetDocumentGroupForDocumentId but looks the group up by its own id.
    /// </summary>
    public GroupWithDocuments? GetDocumentGroupForId(int documentGroupId)
    {
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT document_group.*
                    FROM document_group
                    WHERE document_group.id = {documentGroupId}";
        var res = cmd.ExecuteReader();
        if (!res.Read()) return null;

        var documentGroup = ReadDocumentGroup(res);

        return this.PopulateDocumentsV2(documentGroup);
    }

    /// <summary>
    /// Returns the information row of a document, or null when none exists; only the first matching
    /// row is mapped.
    /// </summary>
    public DocumentInformation? GetDocumentInformation(int documentId)
    {
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT * FROM document_information docInfo
                    WHERE docInfo.DocumentId = {documentId}";
        var res = cmd.ExecuteReader();
        // HasRows checks for rows without consuming one; ReadDocumentInformation then calls Read
        // itself to move onto the first row.
        if (!res.HasRows)
            return null;
        return ReadDocumentInformation(res);
    }

    /// <summary>
    /// Returns every document whose GroupId equals the group's Id, or an empty list when there are
    /// none.
    /// </summary>
    public List<Document> GetDocumentsForGroup(DocumentGroup dg)
    {
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT * FROM document doc 
                    WHERE doc.GroupId = {dg.Id}";
        return ToDocuments(cmd.ExecuteReader());
    }

    /// <summary>
    /// Returns visible groups with at least one unfinished document already linked to a workflow,
    /// limited by the LorreTixAccount property.
    /// </summary>
    public virtual List<DocumentGroup> ListOpenWorkflows()
    {
        using var conn = dbConnector.Connect();
        var cmd = conn.CreateCommand();
        cmd.CommandText = $@"
                    SELECT dg.* FROM document_group dg
                    INNER JOIN document doc
	                    ON dg.id = doc.GroupId
                    WHERE doc.LorreTixWorkflowId IS NOT NULL
	                    AND doc.State NOT IN ({DocumentStateHelper.FinishedStatesIntValuesJoined})
	                    AND dg.Hidden IS false";
        cmd.CommandText += @"
                        AND(dg.LorreTixAccount is NULL";

        // Uses only the LorreTixAccount property, because this method takes no account argument.
        if (! string.IsNullOrEmpty(this.LorreTixAccount))
        {
            cmd.CommandText += " OR lower(dg.LorreTixAccount) = @LorreTixAccount";
        }

        cmd.CommandText += ")";

        cmd.CommandText += ";";

        PopulateAccountForDocumentGroup(cmd, this.LorreTixAccount);
        return ToDocumentGroups(cmd.ExecuteReader());
    }

    /// <summary>
    /// Maps every row, then keeps the first group for each Id, dropping repeats produced by
    /// document joins; rows with Ids 5, 5, 7 give two groups, 5 and 7, in that order.
    /// </summary>
    protected static List<DocumentGroup> ToDocumentGroups(SqliteDataReader reader)
    {
        var documentGroups = new List<DocumentGroup>();
        while (reader.Read())
        {
            documentGroups.Add(ReadDocumentGroup(reader));
        }

        return documentGroups
            .GroupBy(dg=>dg.Id)
            .Select(dgg=>dgg.First())
            .ToList();
    }
    
    /// <summary>
    /// Maps each row in order; no deduplication is done, as each document row is distinct.
    /// </summary>
    private static List<Document> ToDocuments(SqliteDataReader reader)
    {
        var documents = new List<Document>();
        while (reader.Read())
        {
            documents.Add(ReadDocument(reader));
        }
        return documents;
    }

   /// <summary>
   /// Maps one group row; timestamps are tagged UTC when their kind is Unspecified and then
   /// converted to local time, so a stored 08:00 becomes 10:00 in a zone two hours ahead of UTC.
   /// </summary>
   private static DocumentGroup ReadDocumentGroup(SqliteDataReader rdr)
    {
        // A null RemindCount reads as 0, while LorreTixTokenExpiry, Created, LastUpdate, Hidden
        // and JobType use non-nullable getters and expect a value in every row.
        var docGroup = new DocumentGroup()
        {
            Id = rdr.GetInt32(rdr.GetOrdinal("Id")),
            ClientName = rdr.GetNullableString(rdr.GetOrdinal("ClientName")),
            LorreTixGroupId = rdr.GetNullableString(rdr.GetOrdinal("LorreTixGroupId")),
            LorreTixToken = rdr.GetNullableString(rdr.GetOrdinal("LorreTixToken")),
            LorreTixTokenExpiry = rdr.GetDateTime(rdr.GetOrdinal("LorreTixTokenExpiry")),
            LorreTixAccount = rdr.GetNullableString(rdr.GetOrdinal("LorreTixAccount")),
            StatusLastError = rdr.GetNullableString(rdr.GetOrdinal("StatusLastError")),
            Created = rdr.GetDateTime(rdr.GetOrdinal("Created")),
            LastUpdate = rdr.GetDateTime(rdr.GetOrdinal("LastUpdate")),
            LastRemind = rdr.GetNullableDateTime(rdr.GetOrdinal("LastRemind")),
            RemindCount = rdr.GetNullableInt32(rdr.GetOrdinal("RemindCount")) ?? 0,
            Hidden = rdr.GetBoolean(rdr.GetOrdinal("Hidden")),
            Failed = rdr.GetNullableDateTime(rdr.GetOrdinal("Failed")),
            Creator = rdr.GetNullableString(rdr.GetOrdinal("Creator")),
            JobType = (JobType)rdr.GetInt32(rdr.GetOrdinal("JobType")),
        };
        // Marking Unspecified values as UTC first makes the following ToLocalTime shift them from
        // UTC; values already tagged Utc or Local keep their kind.
        docGroup.LorreTixTokenExpiry = SpecifyUtcZone(docGroup.LorreTixTokenExpiry);
        docGroup.Created = SpecifyUtcZone(docGroup.Created);
        docGroup.LastUpdate = SpecifyUtcZone(docGroup.LastUpdate);
        docGroup.Failed = SpecifyUtcZone(docGroup.Failed);
        docGroup.LastRemind = SpecifyUtcZone(docGroup.LastRemind);
        // ToLocalTime converts Utc values and leaves Local ones unchanged; the nullable fields
        // stay null.
        docGroup.LorreTixTokenExpiry = docGroup.LorreTixTokenExpiry.ToLocalTime();
        docGroup.Created = docGroup.Created.ToLocalTime();
        docGroup.LastUpdate = docGroup.LastUpdate.ToLocalTime();
        docGroup.Failed = docGroup.Failed?.ToLocalTime();
        docGroup.LastRemind = docGroup.LastRemind?.ToLocalTime();
        return docGroup;
    }
    
    /// <summary>
    /// Maps one document row with the same UTC-to-local handling as groups; a NULL GroupId becomes
    /// -1.
    /// </summary>
    private static Document ReadDocument(SqliteDataReader rdr)
    {
        var doc = new Document()
        {
            Id = rdr.GetInt32(rdr.GetOrdinal("Id")),
            DocumentName = rdr.GetString(rdr.GetOrdinal("DocumentName")),
            LorreTixWorkflowId = rdr.GetNullableString(rdr.GetOrdinal("LorreTixWorkflowId")),
            TorderelDocumentId = rdr.GetNullableString(rdr.GetOrdinal("TorderelDocumentId")),
            TorderelStructureItemId = rdr.GetNullableString(rdr.GetOrdinal("TorderelStructureItemId")),
            State = (DocumentState)rdr.GetInt32(rdr.GetOrdinal("State")),
            StatusLastError = rdr.GetNullableString(rdr.GetOrdinal("StatusLastError")),
            LastUpdate = rdr.GetDateTime(rdr.GetOrdinal("LastUpdate")),
            GroupId = rdr.GetNullableInt32(rdr.GetOrdinal("GroupId")) ?? -1,
            Failed = rdr.GetNullableDateTime(rdr.GetOrdinal("Failed")),
            DeletedInLorreTix = rdr.GetBoolean(rdr.GetOrdinal("DeletedInLorreTix")),
            ErrorCount = rdr.GetInt32(rdr.GetOrdinal("ErrorCount")),
            LorreTixTag = rdr.GetNullableString(rdr.GetOrdinal("LorreTixTag"))
        };
        doc.LastUpdate = SpecifyUtcZone(doc.LastUpdate);
        doc.Failed = SpecifyUtcZone(doc.Failed);
        doc.LastUpdate = doc.LastUpdate.ToLocalTime();
        doc.Failed = doc.Failed?.ToLocalTime();
        return doc;
    }

    /// <summary>
    /// Advances to the first row itself and maps only that row; returns null when no row is left.
    /// </summary>
    private static DocumentInformation? ReadDocumentInformation(SqliteDataReader rdr)
    {
        if (!rdr.Read())
            return null;
        
        // Creation and modification dates are kept as strings and not converted like the
        // timestamps of groups and documents.
        return new DocumentInformation()
        {
            DocumentId = rdr.GetInt32(rdr.GetOrdinal("DocumentId")),
            DocumentName = rdr.GetNullableString(rdr.GetOrdinal("DocumentName")),
            DocumentFileId = rdr.GetNullableString(rdr.GetOrdinal("DocumentFileId")),
            CreationDate = rdr.GetNullableString(rdr.GetOrdinal("CreationDate")),
            LastModificationDate = rdr.GetNullableString(rdr.GetOrdinal("LastModificationDate")),
            FileSize = rdr.GetNullableInt32(rdr.GetOrdinal("FileSize"))
        };
    }

    /// <summary>
    /// Null passes through as null; any other value goes to the non-nullable overload.
    /// </summary>
    private static DateTime? SpecifyUtcZone(DateTime? dateTime)
    {
        if (dateTime == null)
            return null;
         
        return SpecifyUtcZone(dateTime.Value);
    }

    /// <summary>
    /// Only Unspecified values are relabelled as UTC, keeping their clock time; Utc and Local
    /// values are returned unchanged.
    /// </summary>
    private static DateTime SpecifyUtcZone(DateTime dateTime)
    {
        if (dateTime.Kind == DateTimeKind.Unspecified)
        {
            return DateTime.SpecifyKind(dateTime, DateTimeKind.Utc);
        }

        return dateTime;
    }

    protected static void PopulateAccountForDocumentGroup(SqliteCommand cmd, string? lorreTixAccount)
    {
        // The account is lowercased to match lower(dg.LorreTixAccount) and the lowercased value
        // written by PopulateCommand. A null account becomes DBNull, so the parameter is bound
        // even when the query text never uses it.
        cmd.Parameters.AddWithValue("@LorreTixAccount", (object?)lorreTixAccount?.ToLower() ?? DBNull.Value);
    }

    /// <summary>
    /// Removes the group's documents first and then the group row, both keyed by dg.Id on one
    /// connection; other groups are untouched.
    /// </summary>
    public void Delete(DocumentGroup dg)
    {
        using var conn = this.dbConnector.Connect();
        using var command = conn.CreateCommand();
        command.CommandText = "DELETE FROM document WHERE GroupId = @GroupId;";
        command.Parameters.AddWithValue("GroupId", dg.Id);
        command.ExecuteNonQuery();

        using var groupCommand = conn.CreateCommand();
        groupCommand.CommandText = "DELETE FROM document_group WHERE Id = @GroupId;";
        groupCommand.Parameters.AddWithValue("GroupId", dg.Id);
        groupCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Deletes the whole group that owns the document, including all its sibling documents, not
    /// only the given document.
    /// </summary>
    public void DeleteByDocumentId(int documentId)
    {
        using var conn = this.dbConnector.Connect();
        using var countCommand = conn.CreateCommand();
        countCommand.CommandText = "SELECT COUNT(*) FROM document WHERE Id = @documentId;"; // no injection risk since the params are Int32
        countCommand.Parameters.AddWithValue("documentId", documentId);
        var reader  = countCommand.ExecuteReader();
        reader.Read();
        var count = reader.GetInt32(0);

        // With no document of that id the count is 0 and the message starts with "0 associated
        // with id".
        if (count != 1)
        {
            throw new ArgumentException($"{count} associated with id {documentId}");
        }

        // Resolves the owning group id through the document's GroupId before anything is deleted.
        using var groupIdCommand = conn.CreateCommand();
        groupIdCommand.CommandText = @"SELECT id FROM document_group WHERE document_group.id 
                    IN (
                        SELECT document.GroupId FROM document WHERE document.id = @documentId
                    );";
        groupIdCommand.Parameters.AddWithValue("documentId", documentId);
        reader = groupIdCommand.ExecuteReader();
        reader.Read();
        var documentGroupId= reader.GetInt32(0);
        // Reuses the open connection instead of opening a second one.
        DeleteByGroupId(documentGroupId, conn);
    }

    /// <summary>
    /// Public entry that opens a connection for the private overload.
    /// </summary>
    public void DeleteByGroupId(int documentGroupId)
    {
        using var conn = this.dbConnector.Connect();
        this.DeleteByGroupId(documentGroupId, conn);
    }

    /// <summary>
    /// Documents go before their group row; an id with no rows changes nothing and raises no error.
    /// </summary>
    private void DeleteByGroupId(int documentGroupId, SqliteConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM document WHERE GroupId = @GroupId;";
        command.Parameters.AddWithValue("GroupId", documentGroupId);
        command.ExecuteNonQuery();

        using var groupCommand = connection.CreateCommand();
        groupCommand.CommandText = "DELETE FROM document_group WHERE Id = @GroupId;";
        groupCommand.Parameters.AddWithValue("GroupId", documentGroupId);
        groupCommand.ExecuteNonQuery();
    }

    /// <summary>
    /// Sets every document of the group to Aborted, in memory as well, and saves each before saving
    /// dgWithDocs itself through the matching SaveOrUpdate overload.
    /// </summary>
    public void Update(DocumentGroupWithDocuments dgWithDocs)
    {
        foreach (Document document in dgWithDocs.Documents)
        {
            document.State = DocumentState.Aborted;
            this.SaveOrUpdate(document);
        }

        this.SaveOrUpdate(dgWithDocs);
    }
    
 
    
    /// <summary>
    /// Inserts when Id is null, otherwise updates the row with that Id; returns true only when
    /// exactly one row changed, so updating an Id that no longer exists returns false.
    /// </summary>
    public bool SaveOrUpdate(Document document)
    {
        using var conn = this.dbConnector.Connect();
        using var cmd = conn.CreateCommand();
        // save non existing
        if (document.Id == null)
        {
            cmd.CommandText = SQL_INSERT_DOC;
        }
        else
        {
            // SQL for update existing one
            cmd.CommandText = SQL_UPDATE_DOC;
            cmd.Parameters.AddWithValue("@Id", document.Id);
        }

        PopulateCommand(cmd, document);
        int result = cmd.ExecuteNonQuery();

        // Retrieve and assign last inserted Id
        if (document.Id == null)
        {
            // last_insert_rowid is per connection, so it must be read on conn, which ran the
            // insert and stays open until the method returns.
            document.Id = GetLastInsertedId(conn);
        }

        return result == 1;
    }
    
    /// <summary>
    /// Needs no Id check because REPLACE INTO covers both first and later saves; returns true when
    /// one changed row is reported.
    /// </summary>
    public bool SaveOrUpdate(DocumentInformation di)
    {
        using var conn = this.dbConnector.Connect();
        using var cmd = conn.CreateCommand();
        cmd.CommandText = SQL_INSERT_REPLACE_DOC_INFO;
        PopulateCommand(cmd, di);
        int result = cmd.ExecuteNonQuery();

        return (result == 1);
    }

    /// <summary>
    /// Same insert-or-update rule and return value as the document overload, applied to
    /// document_group.
    /// </summary>
    public bool SaveOrUpdate(DocumentGroup dg)
    {
        using var conn = this.dbConnector.Connect();
        using var cmd = conn.CreateCommand();
        // save non existing
        if (dg.Id == null)
        {
            cmd.CommandText = SQL_INSERT_DG;
        }
        else
        {
            // SQL for update existing one
            cmd.CommandText = SQL_UPDATE_DG;
            cmd.Parameters.AddWithValue("@Id", dg.Id);
        }

        PopulateCommand(cmd, dg);
        int result = cmd.ExecuteNonQuery();

        // Retrieve and assign last inserted Id
        if (dg.Id == null)
        {
            dg.Id = GetLastInsertedId(conn);
        }

        return result == 1;
    }

    /// <summary>
    /// Saves the group before its documents and ignores each result, so it returns true whenever no
    /// exception occurs; a newly assigned group Id is not copied into the documents' GroupId here.
    /// </summary>
    public bool SaveOrUpdate(GroupWithDocuments dgrp)
    {
        this.SaveOrUpdate(dgrp.DocumentGroup);
        foreach (var doc in dgrp.Documents)
        {
            SaveOrUpdate(doc);
        }

        return true;
    }

    
    /// <summary>
    /// last_insert_rowid yields a 64-bit integer boxed as long, so it is unboxed to long before
    /// narrowing to int.
    /// </summary>
    private int GetLastInsertedId(SqliteConnection conn)
    {
        var cmd = conn.CreateCommand();
        cmd.CommandText = "select last_insert_rowid()";
        return (int)(long)cmd.ExecuteScalar();
    }
    
    /// <summary>
    /// Binds every column of SQL_INSERT_DOC and SQL_UPDATE_DOC except Id; null strings become
    /// DBNull and timestamps go to UTC, matching the UTC-to-local conversion in ReadDocument.
    /// </summary>
    private static void PopulateCommand(SqliteCommand cmd, Document document)
    {

        cmd.Parameters.AddWithValue("@DocumentName", document.DocumentName ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LorreTixWorkflowId", document.LorreTixWorkflowId ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@TorderelDocumentId", document.TorderelDocumentId ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@TorderelStructureItemId", document.TorderelStructureItemId ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@State", (int)document.State);
        cmd.Parameters.AddWithValue("@StatusLastError", document.StatusLastError ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LastUpdate", document.LastUpdate.ToUniversalTime());
        cmd.Parameters.AddWithValue("@GroupId", document.GroupId);
        cmd.Parameters.AddWithValue("@DeletedInLorreTix", document.DeletedInLorreTix);
        cmd.Parameters.AddWithValue("@Failed", (document.Failed)?.ToUniversalTime() ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@ErrorCount", document.ErrorCount);
        cmd.Parameters.AddWithValue("@LorreTixTag", document.LorreTixTag ?? (object)DBNull.Value);
    }
    
    /// <summary>
    /// Binds all six columns of SQL_INSERT_REPLACE_DOC_INFO, DocumentId included; null values
    /// become DBNull.
    /// </summary>
    private static void PopulateCommand(SqliteCommand cmd, DocumentInformation docInfo)
    {
        cmd.Parameters.AddWithValue("@DocumentId", docInfo.DocumentId);
        cmd.Parameters.AddWithValue("@DocumentName", docInfo.DocumentName ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@DocumentFileId", docInfo.DocumentFileId ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@CreationDate", docInfo.CreationDate ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LastModificationDate", docInfo.LastModificationDate ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@FileSize", docInfo.FileSize ?? (object)DBNull.Value);
    }

    private static void PopulateCommand(SqliteCommand cmd, DocumentGroup dg)
    {
        
        cmd.Parameters.AddWithValue("@ClientName", dg.ClientName ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LorreTixGroupId", dg.LorreTixGroupId ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LorreTixToken", dg.LorreTixToken ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@LorreTixTokenExpiry", dg.LorreTixTokenExpiry.ToUniversalTime());
        cmd.Parameters.AddWithValue("@LorreTixAccount", (object?)dg.LorreTixAccount?.ToLowerInvariant() ?? DBNull.Value);
        cmd.Parameters.AddWithValue("@State", 0);
        cmd.Parameters.AddWithValue("@StatusLastError", dg.StatusLastError ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@Created", dg.Created.ToUniversalTime());
        cmd.Parameters.AddWithValue("@LastUpdate", dg.LastUpdate.ToUniversalTime());
        cmd.Parameters.AddWithValue("@LastRemind", (dg.LastRemind)?.ToUniversalTime() ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@RemindCount", dg.RemindCount ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@Hidden", dg.Hidden);
        cmd.Parameters.AddWithValue("@Failed", dg.Failed?.ToUniversalTime() ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@Creator", dg.Creator ?? (object)DBNull.Value);
        cmd.Parameters.AddWithValue("@JobType", (int)dg.JobType);
    }
}
