/*
 * Per-thread key-value storage kept in a named thread data slot, whose name joins a fixed prefix
 * with the current thread's hash code. Every instance made on the same thread finds the same
 * dictionary there, and the first one creates it. Dispose clears that dictionary and empties the
 * slot. CheckThreadContext is given a remoting call and its return message. It frees the
 * call-details slot of the logical call context and empties the thread slot, and if entries were
 * left it clears them, asserts in debug builds and publishes an error naming the method.
 */
using System;
using System.Runtime.Remoting.Messaging;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Threading;
using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.SystemFrameworks.Threading
{
	
	public class ThreadLocalContextStorage : IContextStorage,IDisposable
	{
		public const string CallDetailsKey="CallDetailsKey";

		private const string errorMessage = "DANGER!!!!!!!!!!!!!!!!!!!!\nThe thread context wasn't cleaned: ";
		private bool isDisposed = false;
		private const string HASH_STORAGE_KEY_SLOTS="HashStorageKeySlots";
		private string nameKeyHashStorage;
		private LocalDataStoreSlot slot;
		private IDictionary hashStorageKeySlots;
		public ThreadLocalContextStorage()
		{
			{
				int hashCode = Thread.CurrentThread.GetHashCode();
				nameKeyHashStorage = HASH_STORAGE_KEY_SLOTS + hashCode.ToString();
				// GetNamedDataSlot returns the same slot for the same name, so later instances and
				// CheckThreadContext on this thread reach this dictionary.
				slot = Thread.GetNamedDataSlot(nameKeyHashStorage);
				object currentValue = Thread.GetData(slot);
				if (currentValue == null) 
				{
					hashStorageKeySlots = new ListDictionary();
					Thread.SetData(slot,hashStorageKeySlots);
					TraceAction("Create a new hash " + hashStorageKeySlots.GetHashCode());
				} 
				else 
				{
					hashStorageKeySlots = (IDictionary) currentValue;
					TraceAction("Retrive hash " + hashStorageKeySlots.GetHashCode());
				}
			}
		}

		/// <summary>
		/// Clears the shared dictionary, so other instances on this thread also see it empty. It
		/// then drops the dictionary from the slot so the next instance starts a new one.
		/// </summary>
		private void Cleanup()
		{
			TraceAction("Cleanup ThreadLocalStorage ");
			hashStorageKeySlots.Clear();
			Thread.SetData(slot, null);
		}

		public void Dispose()
		{
			if(! isDisposed)
			{
				TraceAction("Dispose ThreadLocalStorage ");
				isDisposed=true;
				Cleanup();
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// A missing key returns null.
		/// </summary>
		public object Get(string keyName)
		{
			return hashStorageKeySlots[keyName];
		}
		public void Set(string keyName,object objToStore)
		{
			hashStorageKeySlots[keyName]=objToStore;
		}
		public bool ContainsKey(string keyName)
		{
			return hashStorageKeySlots.Contains(keyName);
		}
		private void TraceAction(string message)
		{
			Debug.WriteLine(ToString() + " : " + message);
		}

		public static void CheckThreadContext(IMethodCallMessage currentMethod,
			  IMethodReturnMessage methodReturn)
		{
			currentMethod.LogicalCallContext.FreeNamedDataSlot(CallDetailsKey);
			
			int hashCode = Thread.CurrentThread.GetHashCode();
			string nameKeyHashStorage = HASH_STORAGE_KEY_SLOTS + hashCode.ToString();
			LocalDataStoreSlot slot = Thread.GetNamedDataSlot(nameKeyHashStorage);
			object currentValue = Thread.GetData(slot);
			Thread.SetData(slot, null);

			// An empty slot or an empty dictionary returns without a report. Leftover entries are
			// cleared before the report below.
			if (currentValue == null) 
			{
				return;
			} 
			else 
			{
				IDictionary hash = currentValue as IDictionary;  
				if(hash != null)
				{
					if(hash.Count == 0)
					{
						return;
					}
					else
					{
						hash.Clear();
					}
				}
			}

			Debug.Assert(false,"The thread context wasn't cleaned");
			System.Reflection.MethodBase currentMethodBase = currentMethod.MethodBase;
			string methodName=currentMethodBase.DeclaringType.Name;
			string methodPerformed=currentMethodBase.Name;
			// The format puts the warning text first, then Type.Method, for example the prefix
			// followed by OrderService.Save.
			ErrorManager.Publish(new Exception(string.Format("{2}{0}.{1}",methodName,methodPerformed,errorMessage)));
		}

	}
}
