/*
 * Keeps a typed mapping from DataType to its DataTypeDescription on top of DictionaryBase's
 * hashtable. Writes go through the Dictionary view so that OnValidate checks each key and value,
 * while the queries and the Keys and Values snapshots read the inner hashtable directly.
 */
using System;
using System.Collections;

namespace Draverix.Common.Data
{
    public class DataTypeDictionary : DictionaryBase
    {
        /// <summary>
        /// Add throws ArgumentException when the key is already present, whereas the indexer setter
        /// replaces the existing entry.
        /// </summary>
        public void Add(DataType key, DataTypeDescription dtd)
        {
            Dictionary.Add(key, dtd);
        }

        public void Remove(DataType key)
        {
            Dictionary.Remove(key);
        }
        
        /// <summary>
        /// Reading a key that is absent returns null rather than throwing.
        /// </summary>
        public DataTypeDescription this[DataType key]
        {
	        get { return (DataTypeDescription)Dictionary[key];	}
	        set { Dictionary[key] = value; }
        }

        public bool Contains(DataType key)
        {
            return Dictionary.Contains(key);
        }

        public bool ContainsKey(DataType key)
        {
            return InnerHashtable.ContainsKey(key);
        }

        public bool ContainsValue(DataTypeDescription dtd)
        {
            return InnerHashtable.ContainsValue(dtd);
        }

        /// <summary>
        /// Builds a new array on each read, so changing it leaves the dictionary untouched; the
        /// order follows the hashtable and is not sorted.
        /// </summary>
        public DataType[] Keys
        {
	        get
	        {
                DataType[] ar = new DataType[Count];
                InnerHashtable.Keys.CopyTo(ar, 0);
                return ar;
	        }
        }

        public DataTypeDescription[] Values
        {
            get
            {
                DataTypeDescription[] ar = new DataTypeDescription[Count];
                InnerHashtable.Values.CopyTo(ar, 0);
                return ar;
            }
        }

        /// <summary>
        /// A null value fails the type test, so it is rejected along with values of other types.
        /// </summary>
        protected override void OnValidate(object key, object value)
        {
            if (!(value is DataTypeDescription))
                throw new ArgumentException("Invalid value type. "
                    + "Expected 'DataTypeDescription' type.");

            if (key.GetType() != typeof(DataType))
                throw new ArgumentException("Invalid non-number key.");
        }
    }
}
