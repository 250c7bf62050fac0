using System;
using System.Collections.Generic;

namespace Draverix.SystemFrameworks.Collections.Variance
{
	/// <summary>
	/// Converts collections from one element type to another.
	/// </summary>
	public sealed class VarianceHelper
	{
		private VarianceHelper()
		{
		}

		/// <summary>
		/// Copies the items of the collection into a new collection, each item cast to TOut.
		/// </summary>
		public static ICollection<TOut> Convert<TIn, TOut>(ICollection<TIn> source)
		{
			List<TOut> result = new List<TOut>(source.Count);
			foreach (TIn item in source)
			{
				result.Add((TOut) (object) item);
			}
			return result;
		}
	}
}
