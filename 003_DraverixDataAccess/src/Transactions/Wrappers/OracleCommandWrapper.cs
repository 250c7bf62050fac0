/*
 * Adapts AbstractCommandWrapper to the Oracle client: each internal execute runs on the wrapped
 * OracleCommand, readers come back wrapped in DataReaderWrapper, and parameters are formatted for
 * ToString.
 */
using System.Data;
using System.Data.OracleClient;

using Draverix.DataAccess.SQLStatements.Queries;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	/// <summary> 
	/// Summary description for OracleCommandWrapper
	/// </summary>
	internal class OracleCommandWrapper : AbstractCommandWrapper
	{
		#region Constructors
		public OracleCommandWrapper() : this(new OracleCommand())
		{
		}
		
		public OracleCommandWrapper(OracleCommand cmd):base(cmd)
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
			// The provider reader is wrapped before it is returned, so callers get a
			// DataReaderWrapper rather than the raw reader.
			return new DataReaderWrapper(Command.ExecuteReader(behavior));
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
		/// Hides the base property with a typed view; the cast holds because both constructors pass
		/// an OracleCommand.
		/// </summary>
		internal new OracleCommand Command
		{
			get { return (OracleCommand)base.Command; }
		}
		#endregion

		#region Overridable methods

		protected override string GetParameterInfo(object parameter)
		{
			// Casts unconditionally, so a non-Oracle parameter in the collection makes ToString
			// throw. Only a C# null value prints as <NULL>.
			OracleParameter oParam = (OracleParameter)parameter;
						
			return string.Format("{0}, {1}, {2}, {3}, {4}", oParam.ParameterName, 
																										 oParam.DbType.ToString(),
																										 oParam.OracleType.ToString(),
																										 oParam.Direction.ToString(),
																										 (oParam.Value == null)?"<NULL>":oParam.Value);
		}	
		#endregion
  }
}
