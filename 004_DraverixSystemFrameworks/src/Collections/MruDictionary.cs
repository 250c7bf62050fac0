using System;
using System.Collections;

namespace Draverix.SystemFrameworks.Collections {
	
	/// <summary>
	/// MruDictionary controls the size of a Hashtable (a dictionary) using 
	/// a most-recently-used behavior. When the Hashtable exceeds the 
	/// capacity that is set in the constructor, the least recently used 
	/// element are automatically removed from the Hashtable as each new 
	/// element is inserted.
	/// </summary>
	/// <remarks>
	/// <p>To add elements to the Dictionary use the standard Add method or 
	/// retrieve values using the default property.</p>
	/// <p>You cannot remove a certain element from a MruDictionary. You can only clear it.</p>
	/// </remarks>
	
	public class MruDictionary : DictionaryBase
	{
		private int capacity;
		private Queue queue;
			
		protected MruDictionary() {}
    
		public MruDictionary(int capacity) 
		{ 
			this.queue = new Queue(capacity);
			this.capacity = capacity;
			return;
		}

		/// <summary>
		/// A set whose previous value was null counts as an insert, so the key is queued and may
		/// evict. Replacing a non-null value leaves the queue unchanged.
		/// </summary>
		protected override void OnSetComplete(Object key, Object oldValue, Object newValue)
		{
			if(oldValue == null)
			{
				OnInsertComplete(key,newValue);
			}
		}

		/// <summary>
		/// DictionaryBase calls this after the entry is already stored, so Count includes the new
		/// key. When it goes over capacity, the oldest queued key is evicted before the new key is
		/// queued. For example, with capacity 2 the third insert makes Count 3, and the first key
		/// is dropped.
		/// </summary>
		protected override void OnInsertComplete(Object key, Object value)
		{
			if(Count > capacity)
			{
				// Removing through InnerHashtable bypasses OnRemove, which would throw.
				InnerHashtable.Remove(queue.Dequeue());
			}
			
			queue.Enqueue(key);
		}

		/// <summary>
		/// The queue keeps keys in insertion order and has no way to drop one from the middle, so
		/// only Clear keeps it in step with the table.
		/// </summary>
		protected override void OnRemove(Object key, Object value)
		{
			throw new InvalidOperationException("You cannot remove a certain element from a MruDictionary. You can only clear it.");
		}

		protected override void OnClear()
		{
			this.queue.Clear();
		}
	}

}
