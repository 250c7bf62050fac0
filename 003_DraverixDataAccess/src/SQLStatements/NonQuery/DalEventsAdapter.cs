/*
 * Gives IDalEvents implementers empty virtual versions of six hooks, before and after each delete,
 * update and insert. A subclass overrides only the hooks it needs, and each hook receives the
 * command and the StringBuilder that holds its SQL text.
 */
using Draverix.DataAccess.SQLStatements.NonQuery;
using System.Text;
using Draverix.Common.Data;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
    public abstract class DalEventsAdapter : IDalEvents
    {
        public virtual void OnBeforeDelete(DeleteTableCommand command, StringBuilder strCommand)
        {
            
        }
        public virtual void OnAfterDelete(DeleteTableCommand command, StringBuilder strCommand)
        {
        }
        public virtual void OnBeforeUpdate(UpdateTableCommand command, StringBuilder strCommand)
        {
        }
        public virtual void OnAfterUpdate(UpdateTableCommand command, StringBuilder strCommand)
        {
        }
        public virtual void OnBeforeInsert(InsertTableCommand command, StringBuilder strCommand)
        {
        }
        public virtual void OnAfterInsert(InsertTableCommand command, StringBuilder strCommand)
        {
        }
									
    }
}
