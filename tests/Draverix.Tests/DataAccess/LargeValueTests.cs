/*
 * Writes an image, an ntext and a text value into one TestArticol row, then reads them back
 * through the GetBlob and GetSmallBlob forms. One UpdateBlobInfo is reused, and its Version is
 * reset from each update's result, so the next update carries the row's current version.
 */
using System.IO;
using System.Text;

using Draverix.Common.Data;
using Draverix.DataAccess;
using Draverix.DataAccess.SQLStatements.NonQuery;
using Xunit;

namespace Draverix.Tests.DataAccess
{
	/// <summary>
	/// J19: image and ntext values larger than one 32 KB chunk, written and read in chunks.
	/// </summary>
	public class LargeValueTests
	{
		[Fact]
		public void LargeValuesAreWrittenAndReadInChunks()
		{
			int id = TestArticolQuery.Adauga("J19", "J19-A", null, 0);
			byte[] imagine = new byte[70000];
			StringBuilder nota = new StringBuilder();
			for (int i = 0; i < imagine.Length; i++)
			{
				// i % 251 fills the 70000 bytes with varied values, so a misplaced chunk would not
				// compare equal.
				imagine[i] = (byte)(i % 251);
			}
			while (nota.Length < 40000)
			{
				nota.Append("Notă ").Append(nota.Length).Append(", ");
			}

			UpdateBlobInfo info = new UpdateBlobInfo();
			info.TableName = "TestArticol";
			info.PkColumnName = "IdTestArticol";
			info.EntityId = id;
			// The new row is passed as version 1. Each update returns the next version, so after
			// three updates it is 4.
			info.Version = 1;
			info.BlobColumnName = "bImagine";
			info.DataType = DataType.Image;
			info.NewValue = new MemoryStream(imagine);
			info.Version = GenericDal.UpdateBlob(info);
			info.BlobColumnName = "sNota";
			info.DataType = DataType.NText;
			info.NewValue = new StringReader(nota.ToString());
			info.Version = GenericDal.UpdateBlob(info);
			info.BlobColumnName = "sNotaAnsi";
			info.DataType = DataType.Text;
			// A short value with an accented letter goes through UpdateSmallBlob and is expected
			// back unchanged.
			info.NewValue = "scurt, café";
			Assert.Equal(4, GenericDal.UpdateSmallBlob(info));

			TestArticolQuery query = new TestArticolQuery();
			MemoryStream citit = new MemoryStream();
			query.GetBlob(id, "bImagine", citit);
			Assert.Equal(imagine, citit.ToArray());
			StringWriter writer = new StringWriter();
			query.GetBlob(id, "sNota", writer);
			Assert.Equal(nota.ToString(), writer.ToString());
			writer = new StringWriter();
			// The same value is read a second way, through a TextWriterData callback, with the
			// type given explicitly.
			query.GetBlob(id, "sNotaAnsi", DataType.Text, new DataAvailableEventHandler(new TextWriterData(writer).WriteDataAvailableEventHandler));
			Assert.Equal("scurt, café", writer.ToString());
			Assert.Equal(imagine, query.GetSmallBlob(id, "bImagine"));
			object[] valori = query.GetSmallBlobs(id, "sNota", "sNotaAnsi");
			Assert.Equal(nota.ToString(), valori[0]);
			Assert.Equal("scurt, café", valori[1]);
		}
	}
}
