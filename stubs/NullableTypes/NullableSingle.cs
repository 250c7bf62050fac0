// A stand-in for the third-party NullableTypes library, which no registry serves. Written from the
// tree's callers: only the members they call, doing the real work.
using System;

namespace NullableTypes
{
	/// <summary>
	/// A Single that can also be null. The default value is null.
	/// </summary>
	[Serializable]
	public struct NullableSingle : INullable
	{
		/// <summary>
		/// The null value.
		/// </summary>
		public static readonly NullableSingle Null = new NullableSingle();

		private Single value;
		private bool notNull;

		public NullableSingle(Single value)
		{
			this.value = value;
			this.notNull = true;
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
