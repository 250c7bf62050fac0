/*
 * Supplies the SQL Server text of three select statements over the view named by
 * AlertaDestinatarQueryMetadata.ViewName: every row, the rows matching the IdAlerta column, and
 * the row matching the metadata's primary key. Each property getter builds a new QueryStatement on
 * every read, takes its field list from a fresh metadata instance, and leaves binding parameter
 * values to whoever runs the statement.
 */
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.DataAccess.SQLStatements.Queries.SQLServer;
using Draverix.InterProj.Common.Data.Queries;
using Draverix.InterProj.Common.Data.Queries.Metadata;
using Draverix.InterProj.Common.Data.Queries.Row;
using Draverix.Common.Data;


namespace Draverix.DataAccess.InterProj.Queries.Definitions.SQLServer
{
	public class AlertaDestinatarSQLStatementSQLServer : AlertaDestinatarSQLStatement
	{
		public override QueryStatement GetAllAlertaDestinatar
		{
			get
			{
				AlertaDestinatarQueryMetadata metadata = new AlertaDestinatarQueryMetadata();
				const QueryStatement.SelectType selectType = QueryStatement.SelectType.Select;
                string fieldList = new SqlBuilderFromMetadataSQLServer().GetFieldList(metadata);
                // The view name is wrapped in double quotes, so it is read as a delimited
                // identifier even if it contains spaces or reserved words.
                string source = "\"" + AlertaDestinatarQueryMetadata.ViewName + "\"";
                string where = string.Empty;
                const string orderBy = null;
				
                return new QueryStatement(selectType, fieldList , source , where , orderBy );
            }
        }

        public override QueryStatement GetAlertaDestinatarByAlertaId
		{
				get
				{
						AlertaDestinatarQueryMetadata metadata = new AlertaDestinatarQueryMetadata();
						const QueryStatement.SelectType selectType = QueryStatement.SelectType.Select;
                		string fieldList =  new SqlBuilderFromMetadataSQLServer().GetFieldList(metadata);
						string source = "\"" + AlertaDestinatarQueryMetadata.ViewName + "\"";
						// The parameter is named after the column itself, e.g. a column X gives
						// "X"=@X, so the caller must set a parameter with exactly the IdAlerta
						// column name.
						string where = "\"" + AlertaDestinatarQueryMetadata.IdAlerta + "\"=@" + AlertaDestinatarQueryMetadata.IdAlerta;
						string orderBy = string.Empty;
				
                		return new QueryStatement(selectType, fieldList , source , where , orderBy );
				}
		}
		
		public override QueryStatement GetAlertaDestinatarById
		{
				get
				{
						AlertaDestinatarQueryMetadata metadata = new AlertaDestinatarQueryMetadata();
						const QueryStatement.SelectType selectType = QueryStatement.SelectType.Select;
                		string fieldList =  new SqlBuilderFromMetadataSQLServer().GetFieldList(metadata);
						string source = "\"" + AlertaDestinatarQueryMetadata.ViewName + "\"";
						// Same pattern, but the column comes from the metadata instance's primary
						// key rather than from a constant.
						string where = "\"" + metadata.PrimaryKey.ColumnName + "\"=@" + metadata.PrimaryKey.ColumnName;
						string orderBy = string.Empty;
				
                		return new QueryStatement(selectType, fieldList , source , where , orderBy );
				}
		}
		
	   public AlertaDestinatarSQLStatementSQLServer()
		{
		}
		
	}
}
