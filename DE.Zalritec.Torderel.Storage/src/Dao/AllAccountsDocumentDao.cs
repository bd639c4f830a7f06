using DE.Zalritec.Torderel.Storage.Database;
using DE.Zalritec.Torderel.Storage.Models;
using System.Collections.Generic;

namespace DE.Zalritec.Torderel.Storage.Dao
{
	public class AllAccountsDocumentDao : DocumentDao
	{
		public AllAccountsDocumentDao(DBConnector dbConnector) : base(dbConnector)
		{
		}

		/// <summary>
		/// Finds visible groups that hold a token and have at least one unfinished document still
		/// lacking a workflow id.
		/// </summary>
		public override List<DocumentGroup> ListDocGroupsWithoutLorreTixWorkflow(string lorreTixAccount = null)
		{
			using (var connection = dbConnector.Connect())
			{
				var cmd = connection.CreateCommand();
				// The join yields one row per matching document; ToDocumentGroups keeps one row
				// per group.
				var query = @"
                    SELECT dg.* FROM document_group dg  
                    INNER JOIN document doc
	                    ON dg.id = doc.GroupId
                    WHERE dg.Hidden is FALSE 
                        AND doc.LorreTixWorkflowId IS NULL                                                             
                        AND dg.LorreTixToken IS NOT NULL
                        AND doc.State NOT IN  (" + DocumentStateHelper.FinishedStatesIntValuesJoined + @")
                        ";
                query += ";";
                cmd.CommandText = query;
                // Passes the LorreTixAccount property, not the lorreTixAccount argument, and the query
                // text has no account filter, so results cover all accounts.
                PopulateAccountForDocumentGroup(cmd, LorreTixAccount);
                return ToDocumentGroups(cmd.ExecuteReader());
			}
		}

		/// <summary>
		/// Returns every group, hidden ones included, newest Created first, because the query has
		/// no WHERE clause.
		/// </summary>
		public override IEnumerable<DocumentGroup> ListAllDocumentGroups(string lorreTixAccount = null)
		{
			using (var connection = dbConnector.Connect())
			{
				var cmd = connection.CreateCommand();
				var query = @"
                    SELECT * FROM document_group dg";
	            query += "  ORDER BY Created desc;";
	            cmd.CommandText = query;
				return ToDocumentGroups(cmd.ExecuteReader());
			}
		}

		/// <summary>
		/// Finds visible groups with at least one unfinished document that already has a workflow
		/// id; unlike ListDocGroupsWithoutLorreTixWorkflow, no token check applies here.
		/// </summary>
		public override List<DocumentGroup> ListOpenWorkflows()
		{
			using (var connection = dbConnector.Connect())
			{
				var cmd = connection.CreateCommand();

				var query = @"
                    SELECT dg.* FROM document_group dg
                    INNER JOIN document doc
	                    ON dg.id = doc.GroupId
                    WHERE doc.LorreTixWorkflowId IS NOT NULL
	                    AND doc.State NOT IN (" + DocumentStateHelper.FinishedStatesIntValuesJoined + @")
	                    AND dg.Hidden IS false
                        ";
                query += ";";

                cmd.CommandText = query;
				
				PopulateAccountForDocumentGroup(cmd, LorreTixAccount);
				
				return ToDocumentGroups(cmd.ExecuteReader());
			}
		}
	}
}
