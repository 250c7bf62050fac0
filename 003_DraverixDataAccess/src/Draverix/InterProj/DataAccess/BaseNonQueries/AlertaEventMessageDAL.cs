using Draverix.DataAccess.SQLStatements.NonQuery;

namespace Draverix.InterProj.DataAccess.BaseNonQueries
{
	/// <summary>
	/// Generated class for access to AlertaEventMessage table
	/// </summary>
	public class AlertaEventMessageDAL : GenericDal
	{
		#region Constructors
		
		/// <summary>
		/// All data access behaviour is inherited from GenericDal.
		/// </summary>
		public AlertaEventMessageDAL() : base()
		{
		}
		#endregion


		
	}
}
