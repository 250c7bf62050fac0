/*
 * Compares two streams for equal content. Lengths are checked first, then both streams are read in
 * 1024-byte blocks that CompareByteArray checks byte by byte.
 */
using System.IO;

namespace Draverix.SystemFrameworks.IO
{
	/// <summary>
	/// Summary description for FileComparer.
	/// </summary>
	public class FileComparer
	{
		private static int BUFFER_SIZE = 1024;

		public FileComparer()
		{
		}


		private static bool CompareByteArray(byte[] a1, byte[] a2) 
		{
			if (a1.Length != a2.Length) {
				return false;
			}
			
			for (int i = 0; i < a1.Length; i++) {
				if (a1[i] != a2[i]) {
					return false;
				}
			}
			
			return true;
		}

		public static bool CompareBinaryStream(Stream f1, Stream f2)
		{
			byte[] buffer1 = new byte[BUFFER_SIZE];
			byte[] buffer2 = new byte[BUFFER_SIZE];
			
			// Reading Length requires streams that support seeking.
			if (f1.Length  != f2.Length) 
			{
				return false;
			}
			else 
			{
				int r1, r2;
				bool result = true;

				while (true) 
				{
					r1 = f1.Read(buffer1, 0, BUFFER_SIZE);
					r2 = f2.Read(buffer2, 0, BUFFER_SIZE);
				
					if (r1 != r2) 
					{
						return false;
					}
				
					result = CompareByteArray(buffer1, buffer2);

					// The loop ends on a mismatch, or when a read returns fewer than BUFFER_SIZE
					// bytes, which is taken as the end of both streams.
					if (!result || r1 != BUFFER_SIZE || r2 != BUFFER_SIZE) 
					{
						break;
					}
				}
				
				return result;
			}			
		}
    }
}
