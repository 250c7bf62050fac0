/*
 * Connects streams, text readers and text writers to data-available events. Reader classes fill
 * the event args with the next chunk, and writer classes copy the chunk from the event args to
 * their target. Each reader keeps one buffer and hands that same array out on every event, so a
 * handler must use or copy the data before the next read overwrites it.
 */
using System;
using System.IO;

namespace Draverix.DataAccess
{
	public class StreamReaderData
	{
		byte[] data;
		Stream stream;

		public StreamReaderData( Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			this.stream = stream;

			// if we can determine how many bytes remain in the stream, we create a buffer of that size
			// max chunk size otherwise
			int length = stream.CanSeek ? (int)Math.Min( stream.Length, DataAvailableEventArgs.ChunkSize) : DataAvailableEventArgs.ChunkSize;
			data = new byte[length];
		}

		public void ReadDataAvailableEventHandler( object sender, DataAvailableEventArgs e)
		{
			// Read returns 0 at the end of the stream, so Count 0 marks that no data is left; the
			// buffer size keeps Count within ChunkSize.
			e.Count = stream.Read( data, 0, data.Length);
			e.ByteData = data;
		}
	}

	public class StreamWriterData
	{
		Stream stream;

		public StreamWriterData( Stream stream)
		{
			if (stream == null)
				throw new ArgumentNullException("stream");

			this.stream = stream;
		}

		public void WriteDataAvailableEventHandler( object sender, DataAvailableEventArgs e)
		{
			// Writes only the first Count bytes, so a partly filled shared buffer is handled
			// correctly.
			stream.Write( e.ByteData, 0, e.Count);
		}
	}

	public class TextWriterData
	{
		TextWriter writer;

		public TextWriterData( TextWriter writer)
		{
			if (writer == null)
				throw new ArgumentNullException("writer");

			this.writer = writer;
		}

		public void WriteDataAvailableEventHandler( object sender, DataAvailableEventArgs e)
		{
			writer.Write( e.StringData);
		}
	}

	public class TextReaderData
	{
		TextReader reader;
		char[] data = new char[DataAvailableEventArgs.ChunkSize];

		public TextReaderData( TextReader reader)
		{
			if (reader == null)
				throw new ArgumentNullException("reader");

			this.reader = reader;
		}

		public void ReadDataAvailableEventHandler( object sender, DataAvailableEventArgs e)
		{
			// Reading at most ChunkSize chars keeps Count within its limit; at the end Read
			// returns 0 and StringData becomes an empty string.
			e.Count = reader.Read( data, 0, data.Length);
			e.StringData = new string( data, 0, e.Count);
		}
	}
}
