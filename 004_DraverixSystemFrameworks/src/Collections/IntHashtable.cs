using System;
using System.Collections;

namespace Draverix.SystemFrameworks.Collections
{
	/// <summary>
	/// A dictionary of strings keyed by int.
	/// </summary>
	[Serializable()]
	public class IntHashtable : DictionaryBase
	{
		public void Add(int key, string value)
		{
			Dictionary.Add(key, value);
		}

		public string this[int key]
		{
			get { return (string) Dictionary[key]; }
			set { Dictionary[key] = value; }
		}
	}
}
