using DE.Zalritec.Torderel.CommonLib.Settings;
using log4net;
using Microsoft.Data.Sqlite;
using System;

namespace DE.Zalritec.Torderel.Storage.Database
{
    public class DBConnector
    {
        private static readonly ILog log = LogManager.GetLogger(typeof(DBConnector));

        /// <summary>
        /// Holds the given path, or PathNames.DatabaseFile when the argument is null or empty; it
        /// is fixed once the constructor has run.
        /// </summary>
        private readonly string dbFile;

        /// <summary>
        /// Becomes true only after every pending migration step has committed; it stays false if
        /// any step throws.
        /// </summary>
        public bool Initialized { get; private set; }

        /// <summary>
        /// The schema version reached by the last migration run, 9 after a full run from an empty
        /// file.
        /// </summary>
        public int SchemaVersion { get; private set; }

        public DBConnector(string dbFile)
        {
            this.dbFile = dbFile;
            if (string.IsNullOrEmpty(this.dbFile))
            {
                this.dbFile = PathNames.DatabaseFile;
                log.Debug("using default-value for dbFile");
            }

            log.Info("Using db file " + this.dbFile);

            log.Debug("Checking for up to date schema");
            // The migration runs inside the constructor, so any SQL error thrown by a step
            // propagates out of new DBConnector and no instance is returned.
            CheckAndUpdateSchema();
        }

        /// <summary>
        /// Builds the connection string from the file path alone and opens the connection before
        /// returning it. Each call creates a separate connection, and the caller owns it.
        /// </summary>
        public SqliteConnection Connect()
        {
            var builder = new SqliteConnectionStringBuilder
            {
                DataSource = dbFile
            };

            var conn = new SqliteConnection(builder.ConnectionString);
            conn.Open();
            return conn;
        }

        private void CheckAndUpdateSchema()
        {
            // The guard makes a second call do nothing; the method is private and the constructor
            // calls it once per instance.
            if (Initialized) return;

            // Declared outside the try so the finally block can close whichever connection is
            // current, since the version 5 step replaces it twice.
            SqliteConnection conn = null;
            try
            {
                conn = Connect();
                // SQLite reports user_version 0 for a database where it was never set, such as a
                // newly created file, and that case builds the base schema.
                var version = GetSchemaVersion(conn);
                if (version == 0)
                {
                    var transaction = conn.BeginTransaction();
                    // Creates the first form of the document table plus four indexes; later steps
                    // add columns to this table and version 5 rebuilds it.
                    ExecuteCommand($@"
                        create table document
                        (
	                        Id integer primary key autoincrement,
	                        DocumentName nvarchar(200) not null,
	                        ClientName nvarchar(500),
	                        LorreTixWorkflowIdent nvarchar(100),
	                        LorreTixToken nvarchar(100) not null,
	                        LorreTixTokenExpiry TEXT not null,
	                        TorderelDocumentId nvarchar(100) not null,
	                        TorderelStructureItemId nvarchar(100) not null,
	                        TorderelStructureItemFileId nvarchar(100) not null,
	                        State int default 1 not null,
	                        StatusLastError nvarchar(5000),
	                        Created TEXT not null,
	                        LastUpdate TEXT not null,
                            Hidden integer default 0 not null,
                            Failed datetime,
	                        JobType int default 1 not null
                        );
                        CREATE INDEX document_hidden_idx ON document (Hidden);
                        CREATE INDEX document_failed_idx ON document (Failed);
                        CREATE INDEX document_fps_wf_idx ON document (LorreTixWorkflowIdent);
                        CREATE INDEX document_fps_token_idx ON document (LorreTixToken);
                        ", conn, transaction);
                    // The new version is written inside the same transaction as the DDL, so the
                    // schema change and its number commit or roll back together.
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    // Raising the local copy lets the next if block run in this same call, so the
                    // steps chain, for example 0 to 1, then 1 to 2, and so on.
                    version++;
                }

                // V2
                if (version == 1)
                {
                    log.Info("Updating Database to Version 2");
                    var transaction = conn.BeginTransaction();
                    ExecuteCommand($@"ALTER TABLE document ADD COLUMN LorreTixAccount nvarchar(256)", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V3
                if (version == 2)
                {
                    log.Info("Updating Database to Version 3");
                    var transaction = conn.BeginTransaction();
                    ExecuteCommand($@"CREATE INDEX document_fps_account ON document(LorreTixAccount)", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V4
                // second migration: we need columns to support re-sends
                if (version == 3)
                {
                    log.Info("Updating Database to Version 4");
                    var transaction = conn.BeginTransaction();
                    ExecuteCommand($@"ALTER TABLE document ADD COLUMN LastRemind datetime", conn, transaction);
                    // Existing rows get RemindCount 0 from the default, while LastRemind starts as
                    // NULL.
                    ExecuteCommand($@"ALTER TABLE document ADD COLUMN RemindCount integer default 0 ", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V 5
                // third|fourth migration: we need to modify the document table
                // column "State" needs to be moved to another document_group table
                // we can not alter the table, so we create a tmp table, create a backup and a new table
                // to be safe, this needs to be transferred into steps due to the SQLite limitations
                if (version == 4)
                {
                    var transaction = conn.BeginTransaction();
                    // Backing up and dropping document are each committed on a fresh connection
                    // before the rebuild. If the rebuild then fails, the stored version stays 4
                    // and document_bak_v4 still holds the copied rows; IF NOT EXISTS keeps an
                    // existing backup from being replaced.
                    ExecuteCommand($@"
                        -- backup
                        create table IF NOT EXISTS document_bak_v4 as select * from document;", conn, transaction);
                    transaction.Commit();
                    conn.Close();

                    conn = Connect();
                    transaction = conn.BeginTransaction();
                    ExecuteCommand($@"DROP TABLE IF EXISTS document;", conn, transaction);
                    transaction.Commit();
                    conn.Close();

                    conn = Connect();
                    transaction = conn.BeginTransaction();
                    // Rebuilds document with a NOT NULL GroupId reference and copies per-document
                    // fields into a new document_group table. Rows come back from the backup by
                    // position through SELECT *, so the new table lists the old columns in their
                    // creation order with GroupId last. Every row first points at placeholder
                    // group -1. Next, one group row is inserted per document with that document's
                    // Id in tmpDocId. GroupId is then set by matching on tmpDocId: a document with
                    // Id 7 gets the group whose tmpDocId is 7. Finally the placeholders and the
                    // copied columns are removed.
                    ExecuteCommand($@"
                        -- we need a temporary table
                        CREATE TABLE  document_tmp AS SELECT * FROM document_bak_v4;

                        CREATE TABLE ""document_group"" (
	                        ""Id"" INTEGER PRIMARY KEY,
	                        ""ClientName"" VARCHAR(500) NULL,
	                        ""LorreTixGroupId"" VARCHAR(100) NULL,
	                        ""LorreTixToken"" VARCHAR(100) NOT NULL,
	                        ""LorreTixTokenExpiry"" TEXT NOT NULL,
	                        ""LorreTixAccount"" TEXT NULL,
	                        ""State"" INTEGER NOT NULL,
	                        ""StatusLastError"" VARCHAR(5000) NULL,
	                        ""Created"" TEXT NOT NULL,
	                        ""LastUpdate"" TEXT NOT NULL,
	                        ""Hidden"" INTEGER NOT NULL,
	                        ""Failed"" DATETIME NULL,
	                        ""JobType"" INTEGER NOT NULL,
	                        ""LastRemind"" DATETIME NULL,
	                        ""RemindCount"" INTEGER NULL,
	                        tmpDocId INTEGER NULL
                        )
                        ;

                        -- temporary entry for the foreign key
                        INSERT INTO document_group (Id, LorreTixToken, LorreTixTokenExpiry, ""State"", Created, LastUpdate, Hidden, JobType)
                                      VALUES (-1, '', '', -1, '', '', 1, -1);
                        ALTER TABLE document_tmp ADD COLUMN ""GroupId"" INTEGER;
                        UPDATE document_tmp SET GroupId = -1;

                        -- sqlite can only add a foreign key on table creation              
                        CREATE TABLE ""document"" (
	                        ""Id"" INTEGER PRIMARY KEY,
	                        ""DocumentName"" TEXT NULL,
	                        ""ClientName"" TEXT NULL,
	                        ""LorreTixWorkflowIdent"" TEXT NULL,
	                        ""LorreTixToken"" TEXT NULL,
	                        ""LorreTixTokenExpiry"" TEXT NULL,
	                        ""TorderelDocumentId"" TEXT NULL,
	                        ""TorderelStructureItemId"" TEXT NULL,
	                        ""TorderelStructureItemFileId"" TEXT NULL,
	                        ""State"" INTEGER NULL,
	                        ""StatusLastError"" TEXT NULL,
	                        ""Created"" TEXT NULL,
	                        ""LastUpdate"" TEXT NULL,
	                        ""Hidden"" INTEGER NULL,
	                        ""Failed"" UNKNOWN NULL,
	                        ""JobType"" INTEGER NULL,
	                        ""LorreTixAccount"" TEXT NULL,
	                        ""LastRemind"" UNKNOWN NULL,
	                        ""RemindCount"" INTEGER NULL,
	                        ""GroupId"" REFERENCES document_group(Id) NOT NULL
                        )
                        ;

                        -- migrate data
                        INSERT INTO document SELECT * FROM document_tmp;
                        -- some data is moved to document_group
                        INSERT INTO document_group(ClientName, LorreTixToken, LorreTixTokenExpiry, LorreTixAccount, State, StatusLastError, Created,
							                        LastUpdate, Hidden, Failed, JobType, LastRemind, RemindCount, tmpDocId)
	                        SELECT ClientName, LorreTixToken, LorreTixTokenExpiry, LorreTixAccount, State, StatusLastError, Created, 
							                        LastUpdate, Hidden, Failed, JobType, LastRemind, RemindCount, id
	                        FROM document;

                        -- ... and we need to add the foreign key
                        UPDATE document
	                        SET GroupId = (SELECT id FROM document_group  WHERE document_group.tmpDocId = document.id);
                        ALTER TABLE document_group DROP COLUMN ""tmpDocId"";

                        -- every document needs a tag
                        ALTER TABLE document ADD COLUMN LorreTixTag TEXT NULL;

                        -- cleanup 
                        DELETE FROM document WHERE GroupId = -1;
                        DELETE FROM document_group WHERE id = -1;
                        DROP TABLE document_tmp;

                        -- remove migrated columns
                        ALTER TABLE document DROP COLUMN ClientName;
                        ALTER TABLE document DROP COLUMN LorreTixToken;
                        ALTER TABLE document DROP COLUMN Created;
                        ALTER TABLE document DROP COLUMN LorreTixTokenExpiry;
                        ALTER TABLE document DROP COLUMN LorreTixAccount;
                        -- ALTER TABLE document DROP COLUMN State;
                        ALTER TABLE document DROP COLUMN Hidden;
                        ALTER TABLE document DROP COLUMN JobType;
                        ALTER TABLE document DROP COLUMN LastRemind;
                        ALTER TABLE document DROP COLUMN RemindCount;


                        ALTER TABLE document RENAME COLUMN LorreTixWorkflowIdent TO LorreTixWorkflowId;
                        ", conn, transaction);
                    // The version is set in the third transaction, so the stored number only
                    // reaches 5 once the whole rebuild script has succeeded.
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    // From here on, conn is the connection opened for the rebuild, and the later
                    // steps and the finally block use it.
                    version++;
                }

                // V 6
                if (version == 5)
                {
                    var transaction = conn.BeginTransaction();
                    ExecuteCommand($@"
                        ALTER TABLE document ADD COLUMN DeletedInLorreTix int NOT NULL default 0;
                        ", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V 7 add "Creator" to support "makeRequest" / "SigningCreatedInDms"
                if (version == 6)
                {
                    var transaction = conn.BeginTransaction();
                    ExecuteCommand($@"
                        ALTER TABLE document_group ADD COLUMN Creator nvarchar(256);
                        ", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V 8 add "ErrorCount" to show failed signings (missing files etc. due to a user error)
                if (version == 7)
                {
                    var transaction = conn.BeginTransaction();
                    // As in version 6, the default 0 lets the NOT NULL column be added to a table
                    // that already has rows.
                    ExecuteCommand($@"ALTER TABLE document ADD COLUMN ErrorCount int NOT NULL default 0;", conn,
                        transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                    transaction.Commit();
                    version++;
                }

                // V 9 - add "document_information" to backup document information
                if (version == 8)
                {
                    var transaction = conn.BeginTransaction();
                    // DocumentId is the primary key, so each document has at most one row here. ON
                    // DELETE CASCADE removes that row with its document only while foreign-key
                    // enforcement is on for the connection.
                    ExecuteCommand($@"
                        CREATE TABLE document_information
                        (
	                        DocumentId INTEGER NOT NULL PRIMARY KEY,
	                        DocumentName TEXT NULL,
	                        DocumentFileId TEXT NULL,
	                        CreationDate Text Null,
	                        LastModificationDate Text Null,
	                        FileSize INTEGER NULL,

                          CONSTRAINT fk_docinfo_doc
                            FOREIGN KEY (DocumentId)
                            REFERENCES document (Id)
                            ON DELETE CASCADE
                        );", conn, transaction);
                    SetSchemaVersion(version + 1, conn, transaction);
                        transaction.Commit();
                    version++;
                }

                // Both properties are set after the last step, so an exception in any step leaves
                // Initialized false.
                SchemaVersion = version;
                Initialized = true;
            }
            finally
            {
                // Closes the connection conn holds last; the two earlier connections in the
                // version 5 step were closed where they were replaced.
                conn?.Close();
            }
        }

        /// <summary>
        /// Runs SQL text that returns no rows on the given connection and transaction.
        /// Microsoft.Data.Sqlite executes multi-statement text one statement after another, which
        /// the version 1 and version 5 scripts rely on.
        /// </summary>
        private static void ExecuteCommand(string sql, SqliteConnection conn, SqliteTransaction transaction)
        {
            new SqliteCommand(sql, conn, transaction)
                .ExecuteNonQuery();
        }

        private static void SetSchemaVersion(int version, SqliteConnection conn, SqliteTransaction transaction)
        {
            ExecuteCommand($"PRAGMA user_version = {version.ToString()}", conn, transaction);
        }

        private static int GetSchemaVersion(SqliteConnection conn)
        {
            using (var cmd = new SqliteCommand("PRAGMA user_version", conn))
            using (var reader = cmd.ExecuteReader())
            {
                if (reader.Read())
                    return Convert.ToInt32(reader["user_version"]);
            }

            return 0;
        }
    }
}
