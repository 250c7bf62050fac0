namespace Draverix.SystemFrameworks
{
	public sealed class MathHelper
	{
		private MathHelper()
		{
		}

		/// <summary>
		/// Algoritmul lui Euclid
		/// </summary>
		/// <param name="a"></param>
		/// <param name="b"></param>
		/// <returns></returns>
		public static int GreatestCommonDivisor(int a, int b)
		{
			int temp;

			// Larger value first; e.g. (12, 18) becomes (18, 12), then (12, 6), (6, 0), returning
			// 6.
			if (a < b) 
			{
				temp = b;
				b = a;
				a = temp;
			}

			while (b != 0)
			{
				temp = b;
				b = a % b;
				a = temp;
			}
			return a;

		}
	}
}
