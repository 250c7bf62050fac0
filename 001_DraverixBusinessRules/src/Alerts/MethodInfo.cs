namespace Draverix.BusinessRules.Alerts
{
	/// <summary>
	/// The business method call that fires an operation's alerts, given by the primary keys of the
	/// rows the call touched (as Operations.GetEntityIds returns them).
	/// </summary>
	public class MethodInfo
	{
		private object[] primaryKeys;

		public MethodInfo(object[] primaryKeys)
		{
			this.primaryKeys = primaryKeys;
		}

		/// <summary>
		/// The keys of the rows the call touched; Alerter.CheckAlert reads only these rows.
		/// </summary>
		public object[] PrimaryKeys
		{
			get
			{
				return this.primaryKeys;
			}
		}
	}
}
