namespace Draverix.Common.Data
{
	public enum DBOperationType
	{
		None,
		Insert,
		Update,
		/// <summary>Insert when the row is new, update when it exists</summary>
		InsertUpdate,
		/// <summary>
		/// These are aliases only. Each compares equal to None, Insert or InsertUpdate.
		/// </summary>
		Empty = None,
		Create = Insert,
		InsertIfNew = Insert,
		Merge = InsertUpdate,
		Standard = InsertUpdate
	}
}
