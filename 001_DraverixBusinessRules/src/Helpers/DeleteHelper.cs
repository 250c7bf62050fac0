/*
 * Deletes a batch of entities inside one database context, and commits only after every delete has
 * succeeded.
 */
using Draverix.BusinessRules.Entities;
using Draverix.DataAccess.Transactions;

namespace Draverix.BusinessRules.Helpers
{
    public class DeleteHelper
    {
        public DeleteHelper()
        {
        }

        public static void DeleteArray(BaseEntity[] delArr, bool deleteForce)
        {
            using (MyDbContext inContext = MyDbContext.GetDbContext())
            {
                try
                {
                    foreach (BaseEntity current in delArr)
                    {
                        // The deleteForce flag picks DeleteForce or Delete once for the whole
                        // batch.
                        if (deleteForce)
                            current.DeleteForce();
                        else
                            current.Delete();
                    }

                    inContext.Commit();
                }
                catch
                {
                    // A failing delete or commit rolls the context back, then rethrows the
                    // original exception to the caller.
                    inContext.Rollback();
                    throw;
                }
            }
        }
    }
}
