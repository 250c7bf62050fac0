using System;
using System.Data;
using System.IO;
using System.Runtime.Serialization;

namespace Draverix.Common.Data
{
	/// <summary>
	/// The serializable form of a DataSet: its XML schema and the values of its rows, so that a
	/// DataSet crosses a binary remoting call compactly.
	/// </summary>
	[Serializable]
	public class DataSetSurrogate : IDeserializationCallback
	{
		private string schema;
		private object[][][] tables;

		public DataSetSurrogate(DataSet dataSet)
		{
			schema = dataSet.GetXmlSchema();
			tables = new object[dataSet.Tables.Count][][];
			for (int i = 0; i < dataSet.Tables.Count; i++)
			{
				DataRowCollection rows = dataSet.Tables[i].Rows;
				tables[i] = new object[rows.Count][];
				for (int j = 0; j < rows.Count; j++)
				{
					tables[i][j] = rows[j].ItemArray;
				}
			}
		}

		/// <summary>
		/// Nothing to restore: the DataSet is rebuilt by ConvertToDataSet.
		/// </summary>
		public void OnDeserialization(object sender)
		{
		}

		/// <summary>
		/// Rebuilds the DataSet with its schema and rows.
		/// </summary>
		public DataSet ConvertToDataSet()
		{
			DataSet dataSet = new DataSet();
			dataSet.ReadXmlSchema(new StringReader(schema));
			dataSet.EnforceConstraints = false;
			for (int i = 0; i < tables.Length; i++)
			{
				DataTable table = dataSet.Tables[i];
				for (int j = 0; j < tables[i].Length; j++)
				{
					table.Rows.Add(tables[i][j]);
				}
			}
			dataSet.EnforceConstraints = true;
			dataSet.AcceptChanges();
			return dataSet;
		}
	}
}
