/*
 * Wraps a real DbDataAdapter so that each Fill call is logged through the connection wrapper
 * before and after it runs. The four command properties read and write the inner adapter's
 * commands, so SelectCommand here is the one the inner adapter fills with. The Fill overloads and
 * properties hide the base members with new, so a call through a DbDataAdapter reference reaches
 * the base members. The interfaces listed again on the class map to these ones instead.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;

namespace Draverix.DataAccess.Transactions.Wrappers
{
	internal class DbDataAdapterWrapper : DbDataAdapter, IDbDataAdapter, IDataAdapter
	{
		/// <summary>
		/// The adapter that really runs the commands.
		/// </summary>
		private DbDataAdapter _adapter;
		/// <summary>
		/// Receives the before and after log calls for each Fill.
		/// </summary>
		private AbstractConnectionWrapper _connectionWrapper;

		internal DbDataAdapterWrapper(DbDataAdapter realAdapter, 
			AbstractConnectionWrapper connectionWrapper)
		{
			_adapter = realAdapter;
			_connectionWrapper = connectionWrapper;
		}
		/// <summary>
		/// All four row-update hooks throw NotImplementedException.
		/// </summary>
		protected override RowUpdatedEventArgs CreateRowUpdatedEvent
			(DataRow dataRow, IDbCommand command, StatementType statementType, 
			DataTableMapping tableMapping)
		{
			throw new NotImplementedException("DbDataAdapterWrapper.CreateRowUpdatedEvent");
		}
		
		protected override RowUpdatingEventArgs CreateRowUpdatingEvent
			(DataRow dataRow, IDbCommand command, StatementType statementType, 
			DataTableMapping tableMapping)
		{
			throw new NotImplementedException("DbDataAdapterWrapper.CreateRowUpdatingEvent");
		}
		protected override void OnRowUpdated(RowUpdatedEventArgs value)
		{
			throw new NotImplementedException("DbDataAdapterWrapper.OnRowUpdated");
		}
		protected override void OnRowUpdating(RowUpdatingEventArgs value)
		{
			throw new NotImplementedException("DbDataAdapterWrapper.OnRowUpdating");
		}

		public new int Fill(DataSet ds)
		{
			// Both log calls get the inner adapter's select command. If Fill throws, the after-log
			// is not written.
			_connectionWrapper.LogCommandBeforeExecute(this.SelectCommand);
			int result = _adapter.Fill(ds);
			_connectionWrapper.LogCommandAfterExecute(this.SelectCommand);
			return result;
		}

		public new int Fill(DataTable dt)
		{
			_connectionWrapper.LogCommandBeforeExecute(this.SelectCommand);
			int result = _adapter.Fill(dt);
			_connectionWrapper.LogCommandAfterExecute(this.SelectCommand);
			return result;
		}

		public new int Fill(DataSet ds, string srcTable)
		{
			_connectionWrapper.LogCommandBeforeExecute(this.SelectCommand);
			int result = _adapter.Fill(ds, srcTable);
			_connectionWrapper.LogCommandAfterExecute(this.SelectCommand);
			return result;
		}

		/// <summary>
		/// startRecord and maxRecords pass unchanged to the inner adapter's paging Fill.
		/// </summary>
		public new int Fill(DataSet ds, int startRecord, int maxRecords, string srcTable)
		{
			_connectionWrapper.LogCommandBeforeExecute(this.SelectCommand);
			int result = _adapter.Fill(ds, startRecord, maxRecords, srcTable);
			_connectionWrapper.LogCommandAfterExecute(this.SelectCommand);
			return result;
		}

		/// <summary>
		/// Setting a command here sets it on the inner adapter, not on this object's base.
		/// </summary>
		public new IDbCommand SelectCommand
		{
			get
			{
				return ((IDbDataAdapter) _adapter).SelectCommand;
			}

			set
			{
				((IDbDataAdapter) _adapter).SelectCommand = value;
			}
		}
		
		public new IDbCommand InsertCommand
		{
			get
			{
				return ((IDbDataAdapter) _adapter).InsertCommand;
			}
			set
			{
				((IDbDataAdapter) _adapter).InsertCommand = value;
			}
		}
		
		public new IDbCommand UpdateCommand
		{
			get
			{
				return ((IDbDataAdapter) _adapter).UpdateCommand;
			}
			set
			{
				((IDbDataAdapter) _adapter).UpdateCommand = value;
			}
		}
		
		public new IDbCommand DeleteCommand
		{
			get
			{
				return ((IDbDataAdapter) _adapter).DeleteCommand;
			}
			set
			{
				((IDbDataAdapter) _adapter).DeleteCommand = value;
			}
		}

	}
}
