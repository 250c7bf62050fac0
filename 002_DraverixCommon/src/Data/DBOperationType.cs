namespace Draverix.Common.Data
{
	public enum DBOperationType
	{
		None,
		Insert,
		Update
	}
}
