/*
 * Runs commands through a SqlCommand. The execute and prepare overrides forward to it, and
 * GetParameterInfo renders one SqlParameter as text.
 */
using System.Data;
using System.Data.SqlClient;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	/// <summary> 
	/// Summary description for SqlCommandWrapper
	/// </summary>
	internal class SqlCommandWrapper : AbstractCommandWrapper
	{
		#region Constructors
		public SqlCommandWrapper(SqlCommand cmd):base(cmd)
		{
		}
		#endregion

		#region Methods
	  
		public override int InternalExecuteNonQuery()
		{
			return Command.ExecuteNonQuery();
		}

		public override IDataReader InternalExecuteReader(CommandBehavior behavior)
		{
			return Command.ExecuteReader(behavior);
		}

		public override object InternalExecuteScalar()
		{
			return Command.ExecuteScalar();
		}

		public override void Prepare()
		{
			Command.Prepare();
		}

		#endregion
		
		#region Properties

		/// <summary>
		/// Hides the base Command with a typed view. The cast holds because the constructor only
		/// accepts a SqlCommand.
		/// </summary>
		internal new SqlCommand Command
		{
			get { return (SqlCommand)base.Command; }
		}
		#endregion

		#region Overridable methods

		protected override string GetParameterInfo(object parameter)
		{
			SqlParameter sqlParam = (SqlParameter)parameter;
						
			return string.Format("{0}, {1}, {2}, {3}, {4}", sqlParam.ParameterName, 
																										 sqlParam.DbType.ToString(),
																										 sqlParam.SqlDbType.ToString(),
																										 sqlParam.Direction.ToString(),
																										 (sqlParam.Value == null)?"<NULL>":sqlParam.Value);
		}	
		#endregion
  }
}
