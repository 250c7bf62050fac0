/*
 * A typed list of ints built on CollectionBase: every member boxes or unboxes through the
 * inherited List, so Count, Clear and RemoveAt come from the base class. The list converts to a
 * plain ArrayList, prints as a comma-separated string and has its own enumerator that unboxes each
 * item.
 */
using System;
using System.Collections;

namespace Draverix.SystemFrameworks.Collections
{
    [Serializable()]
    public class IntArrayList : System.Collections.CollectionBase
    {
		/// <summary>
		/// Copies the items into an int array first and builds the ArrayList from that array, so
		/// the result holds the same values but is a separate list, and later changes to one are
		/// not seen in the other.
		/// </summary>
		public static implicit operator ArrayList(IntArrayList intArrayList)
		{
			int[] ids=new int[intArrayList.Count];
			intArrayList.CopyTo(ids,0);

			return new ArrayList(ids);
		}

    	public override string ToString()
		{
			string str="";
	    
			for (int i=0;i<this.Count;i++)
			{
				str += this[i] + ", ";
			}

			// An empty list leaves str empty, and returning here keeps Remove from being called
			// with a negative start. For items 3 and 7 the loop builds "3, 7, " and the last two
			// characters are cut, giving "3, 7".
			if (str.Length == 0)
			{
				return str;
			}
            
			return str.Remove(str.Length -2 ,2);
		}

		public IntArrayList()
		{
		}
		public IntArrayList(IntArrayList intValue)
		{
			this.AddRange(intValue);
		}
		public IntArrayList(int[] iteValue)
		{
			this.AddRange(iteValue);
		}
		public int this[int intIndex]
		{
			get{
				return (int)(List[intIndex]);
			}
			set{
				List[intIndex] = value;
			}
		}

		public int Add(int iteValue)
		{
			return(List.Add(iteValue));
		}
		public void AddRange(int[] iteValue)
		{
			for(int i = 0; i < iteValue.Length; i++)
			{
				this.Add(iteValue[i]);
			}
		}
		public void AddRange(IntArrayList intValue)
		{
			for(int i = 0; i < intValue.Count; i++)
			{
				this.Add(intValue[i]);
			}
		}
		public bool Contains(int iteValue)
		{
			return(List.Contains(iteValue));
		}
		public void CopyTo(int[] iteArray, int intIndex)
		{
			List.CopyTo(iteArray, intIndex);
		}
		public int IndexOf(int iteValue)
		{
			return(List.IndexOf(iteValue));
		}
		public void Insert(int intIndex, int iteValue)
		{
			List.Insert(intIndex, iteValue);
		}
		public ItemEnumerator GetEnumerator()
		{
			return new ItemEnumerator(this);
		}
		public void Remove(int iteValue)
		{
			List.Remove(iteValue);
		}

		/// <summary>
		/// Wraps the base enumerator and casts Current to int, so foreach over an IntArrayList
		/// yields ints without an explicit cast.
		/// </summary>
		public class ItemEnumerator : IEnumerator 
		{
			private IEnumerator iEnBase;
			private IEnumerable iEnLocal;

			public ItemEnumerator(IntArrayList intMappings) 
			{
				iEnLocal = intMappings;
				iEnBase = iEnLocal.GetEnumerator();
			}
			public int Current
			{
			     get 
				{
					return (int) iEnBase.Current; 
				}
			}
            object IEnumerator.Current 
            {
                get 
                {
                    return iEnBase.Current;
                }
            }

            public bool MoveNext() 
            {
                return iEnBase.MoveNext();
            }
            bool IEnumerator.MoveNext() 
            {
                return iEnBase.MoveNext();
            }

			public void Reset() 
			{
                iEnBase.Reset();
			}
            void IEnumerator.Reset() 
            {
                iEnBase.Reset();
            }
        }
    }
}
