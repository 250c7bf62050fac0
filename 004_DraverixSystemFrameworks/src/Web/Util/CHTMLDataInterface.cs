/*
 * Splits a comma-separated posted string into a flat array that is read as rows whose width equals
 * the number of property names, and Length is the row count. getProperty maps a row and a name to
 * index row times width plus column, then restores commas from a replacement token if one was
 * given. Name and value lookups ignore case. For example, names {"id","name"} and data "1,a,2,b"
 * give Length 2, and getProperty(1,"name") reads index 1*2+1=3, which is "b".
 */
namespace Draverix.SystemFrameworks.Web.Util 
{
	using System;

	/// <summary>
	/// Gives indexed access to the comma separated values posted from an HTML page.
	/// </summary>
	public class CHTMLDataInterface
	{
		/// <summary>
		/// Empty means that values are returned exactly as they were split.
		/// </summary>
		private string m_strComaReplacer = "";
		private string[] m_arrPostedPropertiesValues;
		private string[] m_arrPropertiesNames;
		/// <summary>
		/// Set by the constructor to the row count.
		/// </summary>
		private int m_iLength = -1;

		public int Length
		{
			get
			{
				return m_iLength;
			}
		}

		public CHTMLDataInterface(string strPostedData, string[] arrStrPropertyFields)
		{
			if (arrStrPropertyFields.Length < 1)
			{
				throw new Exception("The Properties array cannot be empty !");
			}
			m_arrPropertiesNames = arrStrPropertyFields;

			if (strPostedData != null && strPostedData.Length > 0)
			{
				// Every comma splits, so a comma inside a value must be sent as the replacement
				// token and restored on read.
				m_arrPostedPropertiesValues = strPostedData.Split(new char[]{','});
			}
			else
			{
				// Empty or null data gives zero values, which passes the modulo check and yields
				// Length 0.
				m_arrPostedPropertiesValues = new string[0];
			}

			// For example, 5 values with 2 names leaves remainder 1, so the constructor throws.
			if (m_arrPostedPropertiesValues.Length % m_arrPropertiesNames.Length != 0)
			{
				throw new ArgumentException("Invalid properties string - the modulo result is not 0 "
					+ m_arrPostedPropertiesValues.Length + "%" + m_arrPropertiesNames.Length);
			}
			m_iLength = m_arrPostedPropertiesValues.Length / m_arrPropertiesNames.Length;
		}

		/// <summary>
		/// The base constructor splits first; the replacement token is applied only when values are
		/// read.
		/// </summary>
		public CHTMLDataInterface(string strPostedData, string[] arrStrPropertyFields, string strSeparator) : this(strPostedData, arrStrPropertyFields)
		{
			m_strComaReplacer = strSeparator;
		}

		public string getProperty(int iIndex, string strPropertyName)
		{
			if (iIndex >= m_iLength || iIndex < 0)
			{
				throw new Exception("Index value " + iIndex + "not in array of length: " + m_iLength);
			}
			return UnEscapeStringFromHTML(m_arrPostedPropertiesValues[iIndex * m_arrPropertiesNames.Length + IndexOfPropertyInPropertiesArray(strPropertyName)]);
		}

		public int getIndexFromPropertyValue(string strPropertyName, string strPropertyValue)
		{
			int iPropertyIndex = IndexOfPropertyInPropertiesArray(strPropertyName);
			for (int i = 0; i < m_iLength; i++)
			{
				// Compares case-insensitively after unescaping and returns the first matching row,
				// or -1 if no row matches.
				if (strPropertyValue.ToLower() == UnEscapeStringFromHTML(m_arrPostedPropertiesValues[i * m_arrPropertiesNames.Length + iPropertyIndex]).ToLower())
				{
					return i;
				}
			}
			return -1;
		}

		private int IndexOfPropertyInPropertiesArray(string strPropertyName)
		{
			for (int i = 0; i < m_arrPropertiesNames.Length; i++)
			{
				if (strPropertyName.ToLower() == m_arrPropertiesNames[i].ToLower())
				{
					return i;
				}
			}
			// An unknown name throws instead of returning -1.
			throw new Exception("Property name (" + strPropertyName + ") not found in array ! ");
		}

		private string UnEscapeStringFromHTML(string strStringToUnEscape)
		{
			if (m_strComaReplacer != null && m_strComaReplacer.Length > 0)
			{
				// For example, with token "#c#", "a#c#b" becomes "a,b".
				return strStringToUnEscape.Replace(m_strComaReplacer, ",");
			}
			else
			{
				return strStringToUnEscape;
			}
		}
	}
}
