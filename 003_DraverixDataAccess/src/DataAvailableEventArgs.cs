/*
 * Carries one chunk of data to a data-available handler, either as bytes or as a string, with a
 * count of useful items capped at ChunkSize (32768). Both kinds share one object field, so the
 * last setter used decides which getter works, and reading the other kind throws
 * InvalidCastException.
 */
using System;

namespace Draverix.DataAccess
{
	public class DataAvailableEventArgs : EventArgs
	{
		#region Constants

		public const int ChunkSize = 32 * 1024;

		#endregion

		#region Private Fields

		object data;
		int count;

		#endregion

		#region Constructors

		public DataAvailableEventArgs( byte[] data, int count)
		{
			ByteData = data;
			Count = count;
		}

		public DataAvailableEventArgs( string data)
		{
			StringData = data;

			Count = data.Length;
		}

		#endregion


		#region Public Methods

		/// <summary>
		/// Returns the buffer itself when Count fills it; otherwise it copies the first Count bytes
		/// into a new array, e.g. Count 100 on a 32768-byte buffer gives a 100-byte copy.
		/// </summary>
		public byte[] GetRealByteData()
		{
			if (Count == ByteData.Length)
				return ByteData;
			else
			{
				// trim the array
				byte[] clone = new byte[Count];
				Buffer.BlockCopy(ByteData, 0, clone, 0, Count);

				return clone;
			}
		}

		#endregion

		#region Public Properties

		public byte[] ByteData
		{
			get { return (byte[])data; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("ByteData");

				data = value;
			}
		}

		public string StringData
		{
			get { return (string)data; }
			set
			{
				if (value == null)
					throw new ArgumentNullException("StringData");

				data = value;
				// Sets the field directly and skips the ChunkSize check in Count; the string
				// constructor still hits that check when it assigns Count afterwards.
				count = value.Length;
			}
		}

		public int Count
		{
			get { return count; }
			set
			{
				if (value > ChunkSize)
					throw new ArgumentOutOfRangeException("count", value, "The useful data must be less than DataAvailableEventArgs.ChunkSize." );

				count = value;
			}
		}

		#endregion
	}
}
