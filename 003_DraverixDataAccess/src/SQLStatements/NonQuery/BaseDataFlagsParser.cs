/*
 * Declares a class with only an empty parameterless constructor and no behavior.
 */
namespace Draverix.DataAccess.SQLStatements.NonQuery
{
    public class BaseDataFlagsParser
    {
        public BaseDataFlagsParser()
        {
        }
    }
}
