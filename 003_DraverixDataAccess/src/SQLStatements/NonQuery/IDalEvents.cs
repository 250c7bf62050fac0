using System.Text;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
	/// <summary>
	/// Insteface declared for implementation by a class.
	/// The methods used to detect events before and after operations on db
	/// </summary>
	public interface IDalEvents
	{
		/// <summary>
		/// Each hook receives the command and its SQL text builder, so an implementation may read
		/// or change the statement text before or after it runs.
		/// </summary>
		void OnBeforeDelete(DeleteTableCommand command, StringBuilder strCommand);
		void OnAfterDelete(DeleteTableCommand command, StringBuilder strCommand);
		void OnBeforeUpdate(UpdateTableCommand command, StringBuilder strCommand);
		void OnAfterUpdate(UpdateTableCommand command, StringBuilder strCommand);
		void OnBeforeInsert(InsertTableCommand command, StringBuilder strCommand);
		void OnAfterInsert(InsertTableCommand command, StringBuilder strCommand);
	}
}
