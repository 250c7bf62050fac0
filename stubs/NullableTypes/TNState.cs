// A stand-in for the third-party NullableTypes library, which no registry serves. Written from the
// tree's callers: only the members they call, doing the real work.
using System;

namespace NullableTypes
{
	/// <summary>
	/// The edit state of an entity.
	/// </summary>
	[Serializable]
	public enum TNState
	{
		Unchanged = 0
	}
}
