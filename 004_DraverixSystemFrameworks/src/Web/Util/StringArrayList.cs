/*
 * A string collection that adds conversion to an array and appending of another such list.
 */
using System;
using System.Collections.Specialized;

namespace Draverix.SystemFrameworks.Web.Util
{
	/// <summary>
	/// Summary description for StringArrayList.
	/// </summary>
	[Serializable]
	public class StringArrayList : StringCollection
	{
		public StringArrayList() {}

		public string[] ToArray()
		{
			// An empty list returns null rather than an empty array.
			if(Count == 0) return null;
			
			string[] ret = new string[Count];
			
			//copy all the strings sequentially
			for (int k=0, l = Count; k < l; k++)
				ret[k] = this[k];
			return ret;
		}

		public void Add(StringArrayList anotherArray)
		{
			// A null list adds nothing; any other list is appended in order.
			if(anotherArray != null)
				for (int k=0;  k < anotherArray.Count; k++)
					this.Add( anotherArray[k]);
		}
	}
}
