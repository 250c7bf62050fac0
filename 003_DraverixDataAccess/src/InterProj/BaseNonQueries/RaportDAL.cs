/*
 * Concrete subclass of RaportBaseDAL with only an empty constructor.
 */
namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	public class RaportDAL : RaportBaseDAL
	{
		public RaportDAL()
		{
		}
	}
}
