// A stand-in for the third-party NullableTypes library, which no registry serves. Written from the
// tree's callers: only the members they call, doing the real work.
using System;

namespace NullableTypes
{
	/// <summary>
	/// An Int32 that can also be null. The default value is null.
	/// </summary>
	[Serializable]
	public struct NullableInt32 : INullable
	{
		/// <summary>
		/// The null value.
		/// </summary>
		public static readonly NullableInt32 Null = new NullableInt32();

		private Int32 value;
		private bool notNull;

		public NullableInt32(Int32 value)
		{
			this.value = value;
			this.notNull = true;
		}

		public static implicit operator NullableInt32(Int32 value)
		{
			return new NullableInt32(value);
		}

		/// <summary>
		/// The value; throws when the value is null.
		/// </summary>
		public Int32 Value
		{
			get
			{
				if (!this.notNull)
				{
					throw new InvalidOperationException("The value is null.");
				}
				return this.value;
			}
		}

		/// <summary>
		/// The value, or the type's default when the value is null.
		/// </summary>
		public Int32 ValueIfNullDefault
		{
			get
			{
				return this.value;
			}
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
