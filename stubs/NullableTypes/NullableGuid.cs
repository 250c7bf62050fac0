// A stand-in for the third-party NullableTypes library, which no registry serves. Written from the
// tree's callers: only the members they call, doing the real work.
using System;

namespace NullableTypes
{
	/// <summary>
	/// A Guid that can also be null. The default value is null.
	/// </summary>
	[Serializable]
	public struct NullableGuid : INullable
	{
		/// <summary>
		/// The null value.
		/// </summary>
		public static readonly NullableGuid Null = new NullableGuid();

		private Guid value;
		private bool notNull;

		public NullableGuid(Guid value)
		{
			this.value = value;
			this.notNull = true;
		}

		/// <summary>
		/// Reads the value from its text.
		/// </summary>
		public static NullableGuid Parse(string text)
		{
			return new NullableGuid(new Guid(text));
		}

		public bool IsNull
		{
			get
			{
				return !this.notNull;
			}
		}

		/// <summary>
		/// The value boxed, or null when the value is null.
		/// </summary>
		public object ObjectValue
		{
			get
			{
				if (!this.notNull)
				{
					return null;
				}
				return this.value;
			}
		}

		public override string ToString()
		{
			if (!this.notNull)
			{
				return "Null";
			}
			return this.value.ToString();
		}
	}
}
