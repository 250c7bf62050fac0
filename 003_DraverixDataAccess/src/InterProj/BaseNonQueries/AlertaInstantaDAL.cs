namespace Draverix.DataAccess.InterProj.BaseNonQueries
{
	/// <summary>
	/// Uses AlertaInstantaBaseDAL's behaviour unchanged.
	/// </summary>
	public class AlertaInstantaDAL : AlertaInstantaBaseDAL
	{
		public AlertaInstantaDAL()
		{
		}
	}
}
