/*
 * Turns the untyped result tables of BaseQueryRows into QueryRow arrays. Each Get...QueryRows
 * method forwards its member names and values to the matching GetAllRows method of the base class.
 * It then passes the resulting table through Transform, which maps it row by row through the
 * virtual single-row Transform. GetRowByPK does the same for the primary key named in
 * queryMetadata and throws when nothing matches. Subclasses change the typed result by overriding
 * Transform(DataRow).
 */
using System;
using System.Data;
using Draverix.DataAccess.SQLStatements.Queries;
using Draverix.Common.Data;
using Draverix.SystemFrameworks.Exceptions.DAL;

namespace Draverix.DataAccess.SQLStatements.Queries
{
  public class BaseQuery : BaseQueryRows
  {
    #region Constructors

    /// <summary>
    /// Hands the metadata to BaseQueryRows. GetRowByPK later reads its primary key and table name
    /// back through queryMetadata.
    /// </summary>
    protected internal BaseQuery(QueryMetadata qryMetadata):base(qryMetadata)
    {
    }

    /// <summary>
    /// No metadata is passed on here. The query classes in this document rely on this constructor
    /// and use their own typed-row conversion instead of GetRowByPK.
    /// </summary>
    public BaseQuery()
    {
    }

    #endregion

    #region Transformations

    /// <summary>
    /// The default returns an empty QueryRow for every input row, so a subclass that does not
    /// override this gets one placeholder per table row.
    /// </summary>
    protected virtual QueryRow Transform(DataRow currentRow)
    { 
      return new QueryRow();
    }
    
    /// <summary>
    /// The result has exactly one entry per table row, in table order, and an empty table yields an
    /// empty array.
    /// </summary>
    protected QueryRow[] Transform(GenericDataTable table)
    {
      QueryRow [] rows = new QueryRow[table.Rows.Count];
      DataRowCollection rowCollection = table.Rows;
      for (int i = 0;i < rowCollection.Count; i++)
      {
        rows[i] = this.Transform(rowCollection[i]); 
      }
      return rows;
    }
    #endregion

    #region implementation

    public void GetRowByPK(object rowId, out QueryRow rowData)
    {
      // The key column is selected by its metadata member name, not its database column name.
      GenericDataTable table = this.GetAllRowsByColumnValue(queryMetadata.PrimaryKey.MemberName, rowId);
      // Zero rows throws DALRecordNotFound naming TableName2. With several matches, only the first
      // row is transformed.
      if (table.Rows.Count == 0)
      {
        throw new DALRecordNotFound(String.Format("Inregistrarea nu a fost gasita in baza de date, tabela {0}.", queryMetadata.TableName2));
      }
      else
      {
        rowData = this.Transform(table.Rows[0]);
      }
    }
    
    protected QueryRow[] GetQueryRowsAllWhere(String where)
    {
      return Transform(GetAllRowsWhere(where));
    }
    public QueryRow[] GetQueryRowsAll()
    {
      return Transform(GetAllRows());
    }

    protected QueryRow[] GetQueryRowsByColumnValue(String memberName, object columnValue)
    {
      return Transform(GetAllRowsByColumnValue(memberName, columnValue));
    }

    /// <summary>
    /// Member 3 is a column name only, with no value; the rows are sorted by that column.
    /// </summary>
    protected QueryRow[] GetQueryRowsByColumnValueAndOrderBy(String memberName1, object columnValue1, String memberName2, object columnValue2, String memberName3)
    {
      return Transform(GetAllRowsByColumnValueAndOrderBy(memberName1, columnValue1, memberName2, columnValue2, memberName3));
    }

      /// <summary>
      /// Forwards one value and three member names to GetAllRowsByColumnValueAndOrderBy2 and
      /// converts the table it returns.
      /// </summary>
      protected QueryRow[] GetQueryRowsByColumnValueAndOrderBy2(String memberName1, object columnValue1, String memberName2, String memberName3)
      {
          return Transform(GetAllRowsByColumnValueAndOrderBy2( memberName1,  columnValue1,  memberName2,  memberName3));
      }

      protected QueryRow[] GetQueryRowsByColumnValueAndOrderBy2( String memberName1, object columnValue1, String memberName2,   object columnValue2,  String memberName3,  String memberName4)
      {
          return Transform(GetAllRowsByColumnValueAndOrderBy2( memberName1,  columnValue1, memberName2,   columnValue2, memberName3,  memberName4));
      }

      protected QueryRow[] GetQueryRowsByColumnValue(String memberName1, object columnValue1, String memberName2, object columnValue2)
    {
      return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2));
    }

    protected QueryRow[] GetQueryRowsByColumnValue(String memberName1, object columnValue1, String memberName2, object columnValue2, String memberName3, object columnValue3)
    {
      return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3));
    }
    protected QueryRow[] GetQueryRowsByColumnValue(String memberName1, object columnValue1, String memberName2, object columnValue2,
                                                   String memberName3, object columnValue3, String memberName4, object columnValue4)
    {
      return Transform(GetAllRowsByColumnValue(memberName1, columnValue1, memberName2, columnValue2, memberName3, columnValue3,memberName4, columnValue4));
    }
    /// <summary>
    /// The whole columnIn array is forwarded together with memberName2. Row selection happens in
    /// GetAllRowsByColumnValueNotIn.
    /// </summary>
    protected QueryRow[] GetQueryRowsByColumnValueNotIn(String memberName1, object columnValue1, String memberName2, object[] columnIn)
    {
      return Transform(GetAllRowsByColumnValueNotIn(memberName1, columnValue1, memberName2, columnIn));
    }
    #endregion
  }
}
