using System;
using System.Collections;
using System.Threading;

using Draverix.SystemFrameworks.ErrorManagement;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// A queue of work items processed in order by its own worker threads; subclasses say what
	/// processing an item means.
	/// </summary>
	public abstract class GenericQueue
	{
		/// <summary>
		/// The most items that may wait; Enqueue blocks while the queue is full. 0 means no limit.
		/// </summary>
		protected int maximumWaitingItems = 0;

		private Queue items = new Queue();
		private Thread[] threads;
		private bool killed = false;

		protected GenericQueue(string name, bool isBackground)
			: this(name, isBackground, QueuePriority.Normal, 1)
		{
		}

		protected GenericQueue(string name, bool isBackground, QueuePriority priority, int threadsCount)
		{
			threads = new Thread[threadsCount];
			for (int i = 0; i < threadsCount; i++)
			{
				threads[i] = new Thread(new ThreadStart(ProcessQueue));
				threads[i].Name = string.Format("{0} - {1}", name, i);
				threads[i].IsBackground = isBackground;
				threads[i].Priority = priority == QueuePriority.Low ? ThreadPriority.BelowNormal : ThreadPriority.Normal;
				threads[i].Start();
			}
		}

		/// <summary>
		/// Called on a queue thread for every dequeued item.
		/// </summary>
		protected abstract void ProcessQueueItem(object item);

		/// <summary>
		/// Adds an item at the end of the queue.
		/// </summary>
		public void Enqueue(object item)
		{
			lock (items)
			{
				while (maximumWaitingItems > 0 && items.Count >= maximumWaitingItems && !killed)
				{
					Monitor.Wait(items);
				}
				if (killed)
				{
					throw new InvalidOperationException("The queue was killed.");
				}
				items.Enqueue(item);
				Monitor.PulseAll(items);
			}
		}

		/// <summary>
		/// Stops the queue threads once the items still waiting are processed.
		/// </summary>
		public void Kill()
		{
			lock (items)
			{
				killed = true;
				Monitor.PulseAll(items);
			}
		}

		private void ProcessQueue()
		{
			while (true)
			{
				object item;
				lock (items)
				{
					while (items.Count == 0 && !killed)
					{
						Monitor.Wait(items);
					}
					if (items.Count == 0)
					{
						return;
					}
					item = items.Dequeue();
					Monitor.PulseAll(items);
				}
				try
				{
					ProcessQueueItem(item);
				}
				catch (Exception ex)
				{
					ErrorManager.Publish(ex);
				}
			}
		}
	}
}
