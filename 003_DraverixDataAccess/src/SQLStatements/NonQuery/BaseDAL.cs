/*
 * Base for data-access classes that delete by primary key. By default it reports no row
 * versioning, a version of 0 and a null event handler, and subclasses may override each of these.
 */
using Draverix.Common.Data;

namespace Draverix.DataAccess.SQLStatements.NonQuery
{
    /// <summary>
    /// Summary description for BaseDAL.
    /// </summary>
    public abstract class BaseDAL
    {
        public abstract int Delete(object pkValue);

        public virtual bool RowVersion
        {
            get
            {
                return false;
            }
        }

        public virtual int GetVersion(BaseData baseData)
        {
            return 0;
        }

        public virtual IDalEvents DalEvents
        {
            get
            {
                return null;
            }
        }

    }
}
