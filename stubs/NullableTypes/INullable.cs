// A stand-in for the third-party NullableTypes library, which no registry serves. Written from the
// tree's callers: only the members they call, doing the real work.

namespace NullableTypes
{
	/// <summary>
	/// A value that can also be null.
	/// </summary>
	public interface INullable
	{
		bool IsNull
		{
			get;
		}

		/// <summary>
		/// The value boxed, or null when the value is null.
		/// </summary>
		object ObjectValue
		{
			get;
		}
	}
}
