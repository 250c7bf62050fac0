/*
 * Runs queued callbacks on dedicated threads fed by a Win32 I/O completion port. Enqueue posts a
 * work item to the port and may reserve a slot for one more thread. Each worker loops in
 * ProcessQueueInternal: it counts itself as waiting, blocks on the port, then runs the dequeued
 * callback. Workers above the minimum can exit after an idle keep-alive period. Dispose wakes
 * workers with empty posts and closes the port. WaitForThread lets a producer block until a worker
 * is free; workers and Enqueue update the thread counters under thisLock.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.ComponentModel;
using Draverix.SystemFrameworks;
using Draverix.SystemFrameworks.Win32Interop;
using Draverix.SystemFrameworks.ErrorManagement;
using Microsoft.ApplicationBlocks.Logging.EventSinks;

namespace Draverix.SystemFrameworks.Threading
{
	public class SimpleThreadPool : IDisposable
	{
        /// <summary>
        /// Guards the thread counters and the port handle, and is the monitor that WaitForThread
        /// waits on and workers pulse.
        /// </summary>
        private readonly object thisLock = new object();
        /// <summary>
        /// Callback and argument travel together as the port's completion key, so a dequeued key is
        /// cast straight back to a WorkItem.
        /// </summary>
        private sealed class WorkItem
        {
            public readonly object State;
            public readonly WaitCallback CallBack;
            /// <summary>
            /// Allocated before posting and freed once a worker dequeues the item or the post
            /// fails, keeping the item reachable while only the port refers to it.
            /// </summary>
            public System.Runtime.InteropServices.GCHandle GCHandle;
            public WorkItem(WaitCallback callBack, object state)
            {
                CallBack = callBack;
                State = state;
            }
        }
		/// <summary>
		/// Targets for out and ref arguments whose results the pool does not read.
		/// </summary>
		private static uint unusedUInt;
		private static IntPtr unusedOverlapped = IntPtr.Zero;
		public readonly string Name; 
		/// <summary>
		/// Byte counts cap the pool at 255 threads.
		/// </summary>
		private readonly byte maxThreadsCount;
        private readonly byte minThreadsCount;
		private readonly bool backgroundThread;
		/// <summary>
		/// Idle wait, 30 000 ms, used by a worker that starts waiting while the pool is above its
		/// minimum; on timeout such a worker may exit.
		/// </summary>
		protected uint millisecondsKeepAlive = 30* 1000;

		/// <summary>
		/// Zero marks the pool as disposed; see IsDisposed.
		/// </summary>
		private IntPtr hCompletionPort;
		private byte threadsCount;
		/// <summary>
		/// Workers blocked on the port or about to block; Enqueue grows the pool only when this is
		/// zero.
		/// </summary>
		private byte waitingThreadsCount;

        /// <summary>
        /// One worker, foreground threads, and concurrency 0, which lets the port run as many
        /// threads at once as there are processors.
        /// </summary>
        public SimpleThreadPool(string queueName)
            : this(queueName, false, 1, 1, 0) 
		{
		}

		
        public SimpleThreadPool(string queueName, bool backgroundThread)
            : this(queueName, backgroundThread, 1, 1, 0) 
		{
		}

		public SimpleThreadPool(
            string queueName,
            bool backgroundThread,
            byte maxThreadsCount,
            byte minThreadsCount,
            byte maxConcurrency)
		{
			// For example min 2 with max 1, or min 0, is rejected before any handle is created.
			if(minThreadsCount < 1 || maxThreadsCount < minThreadsCount )
			{
				throw new ArgumentException("1 <= minThreadsCount <= maxThreadsCount");
			}
            // INVALID_HANDLE_VALUE with no existing port creates a new port not bound to any file.
            hCompletionPort = 
                Win32API.CreateIoCompletionPort(
                Win32API.INVALID_HANDLE_VALUE, IntPtr.Zero, UIntPtr.Zero, maxConcurrency);
			Win32API.Check(hCompletionPort != IntPtr.Zero);

            // With min 1, max 4 and queue "jobs" the name is "Q(1,4) - jobs", which also ends
            // every thread name.
            Name = string.Format("Q({0},{1}) - {2}", minThreadsCount, maxThreadsCount, queueName);
			this.backgroundThread = backgroundThread;
			this.maxThreadsCount = maxThreadsCount;
			this.minThreadsCount = minThreadsCount;
			
			for(int i = 0; i < minThreadsCount; i++) 
			{
				AddNewThread();
				threadsCount++;
			}
		}

		
		private void AddNewThread()
		{
			Thread t = new Thread(new ThreadStart(this.ProcessQueue));
			t.IsBackground = backgroundThread;
			t.Name = "Thread(" + t.GetHashCode() + ")  " + Name;
			OnBeforeStartThread(t);
			t.Start();
			Trace.WriteLine("[SimpleThreadPool]: CREATED NEW THREAD: " + t.Name);
		}

        /// <summary>
        /// Hook for subclasses to adjust a thread before it starts.
        /// </summary>
        protected virtual void OnBeforeStartThread(Thread thread)
        {

        }


		public void Enqueue(WaitCallback callBack) 
		{
			Enqueue(callBack, null);
		}

        public void Enqueue(WaitCallback callBack, object state)
		{
            Trace.WriteLine(
                string.Format("[SimpleThreadPool]: Enqueue item to {0}. ThreadCount: {1}", 
                Name,threadsCount));

            WorkItem item = new WorkItem(callBack, state);
            bool needCreateNewThread;
            int lastError;

            lock (thisLock)
            {
                CheckDisposed();

                // The GCHandle would be release in the dequeue process (see ProcessQueue())
                item.GCHandle = System.Runtime.InteropServices.GCHandle.Alloc(item);
                
                // The last error is read only when the post fails; a successful post leaves it as it was.
                lastError = Win32API.PostQueuedCompletionStatus(hCompletionPort, 0, item, ref unusedOverlapped) ? 0 : System.Runtime.InteropServices.Marshal.GetLastWin32Error();
                // On failure the handle is freed before throwing so the item does not stay
                // allocated.
                if (lastError != 0)
                {
                    // enqueue fail
                    item.GCHandle.Free();
                    throw new Win32Exception(lastError);
                }
                //create new thread if needed.
                needCreateNewThread = (waitingThreadsCount == 0 && threadsCount < maxThreadsCount);
                // The count is raised inside the lock so concurrent Enqueue calls cannot both see
                // room and exceed maxThreadsCount; the thread itself starts after the lock is
                // released.
                if (needCreateNewThread)
                {
                    threadsCount++;
                }
            }

            // if need create new Thread, do that here; use thrreadsCount++ up there 
            if (needCreateNewThread)
            {
                AddNewThread();
            }
		}

		private void CheckDisposed()
		{
			if(IsDisposed) 
			{
				throw new ObjectDisposedException(Name);
			}
		}

		/// <summary>
		/// The port handle doubles as the disposed flag, cleared only by Dispose.
		/// </summary>
		private bool IsDisposed
		{
			get
			{
				return (hCompletionPort == IntPtr.Zero);
			}
		}

        public bool WaitForThread()
        {
			return WaitForThread(-1);
		}

		/// <summary>
		/// Returns true without waiting while the pool can still grow or a worker sits idle;
		/// otherwise blocks until a worker pulses on becoming free, Dispose pulses all, or the
		/// timeout passes, returning false only on timeout. A value of -1 waits forever.
		/// </summary>
		public bool WaitForThread(int millisecondsTimeout)
		{
			Trace.WriteLine(string.Format("[SimpleThreadPool]: Waiting for free thread[{0}]___________________________________________", this.Name));
			lock(thisLock)
			{
				CheckDisposed();
				
				if(threadsCount < maxThreadsCount) 
				{	//theoretical new thread will be created as soon as an item added to the queue
					return true;
				}
				if(waitingThreadsCount > 0) 
				{	//not all waiting threads are notified, free threads available
					return true;
				}

				return Monitor.Wait(thisLock, millisecondsTimeout);
			}
		}

		/// <summary>
		/// Thread entry point: any exception escaping the loop is published and the thread ends.
		/// </summary>
		private void ProcessQueue()
		{
			try
			{
				ProcessQueueInternal();
			}
			catch(Exception exception)
			{
				ErrorManager.Publish(exception);
			}

			//if we exit we should close the thread
			Trace.WriteLine("[SimpleThreadPool]: THREAD WAS KILLED: " + Thread.CurrentThread.Name);
		}

		private void ProcessQueueInternal()
		{
			while(true)
			{
                uint idleTime;
                object statePointer;
                bool gotItem;
                int lastError;
                WorkItem item;

                lock (thisLock)
                {
                    if (IsDisposed)
                    {
                        return;
                    }
                    // Marking itself waiting and pulsing wakes one WaitForThread caller; at or
                    // below the minimum the worker waits without limit, otherwise for
                    // millisecondsKeepAlive.
                    waitingThreadsCount++;
                    Monitor.Pulse(thisLock);
                    //we should decrease the treads count when we have minimum threads count
                    idleTime = ((threadsCount <= minThreadsCount) ? UInt32.MaxValue : millisecondsKeepAlive);
                }

				Trace.WriteLine(string.Format("[SimpleThreadPool]: Waiting in Queue.ProcessQueue[{0}]___________________________________________", Thread.CurrentThread.Name));
				// Blocked until a Post is done
                gotItem = Win32API.GetQueuedCompletionStatus(
                    hCompletionPort, out unusedUInt, out statePointer, out unusedOverlapped, idleTime);

				// Dispose posts null keys, so a successful dequeue with no state is the stop
				// signal.
				if (gotItem && statePointer == null)
				{
					//the pool was disposed
					return;
				}
                // Read right after the wait, before later calls can overwrite it; it matters only
                // when the dequeue failed.
                lastError = System.Runtime.InteropServices.Marshal.GetLastWin32Error();
				Trace.WriteLine(string.Format("[SimpleThreadPool]: Wake-up thread {0}.", Thread.CurrentThread.Name));

				lock(thisLock) 
				{
					waitingThreadsCount--;
				}
                // The handle is freed before running the callback; the local reference keeps the
                // item alive.
                if (gotItem)
                {
                    item = (WorkItem)statePointer;
                    item.GCHandle.Free();
                    ProcessItem(item);
                }
                else if (lastError == 258)
                {
                    // WAIT_TIMEOUT
                    //if we have more than standard threads, we should decrease the number of threads
                    lock (thisLock)
                    {
                        // Only extra workers retire; a timed-out worker at the minimum loops and
                        // waits again.
                        if (threadsCount > minThreadsCount)
                        {
                            threadsCount--;
                            return;
                        }
                    }
                }
                else
                {
                    // Any other failure ends this worker through ProcessQueue, which publishes it.
                    throw new Win32Exception(lastError);
                }
            }
		}

        /// <summary>
        /// Callback exceptions are published and swallowed so one failing item does not end its
        /// worker.
        /// </summary>
        private void ProcessItem(WorkItem item)
        {
			try
			{
				Trace.WriteLine(string.Format("[SimpleThreadPool]: BEGIN processing item from queue {0}.", Thread.CurrentThread.Name));
                // Execute the user delegate here!!!
                item.CallBack.Invoke(item.State);
                Trace.WriteLine(string.Format("[SimpleThreadPool]: END processing item from queue {0}.", Thread.CurrentThread.Name));
			}
			catch(Exception exception)
			{
                ErrorManager.Publish(exception);
			}
        }

        /// <summary>
        /// Runs once: posts one null item per counted thread, closes the port, then clears the
        /// handle so CheckDisposed rejects later calls, and PulseAll releases WaitForThread
        /// callers. Post or close failures are published, not thrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
			lock(thisLock) 
			{
				if(IsDisposed) 
				{
					return;
				}

				for(int i = 0; i < threadsCount; i++) 
				{
					if(!Win32API.PostQueuedCompletionStatus(hCompletionPort, 0, null, ref unusedOverlapped))
					{
						ErrorManager.Publish(new Win32Exception());
					}
				}

				if(!Win32API.CloseHandle(hCompletionPort)) 
				{
					ErrorManager.Publish(new Win32Exception());
				}
				hCompletionPort = IntPtr.Zero;
				Monitor.PulseAll(thisLock);
			}
		}
        
        #region IDisposable Members

        public void Dispose()
        {
            // Take yourself off the Finalization queue 
            // to prevent finalization code for this object
            // from executing a second time.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~SimpleThreadPool()
        {
            // Do not re-create Dispose clean-up code here.
            // Calling Dispose(false) is optimal for readability and maintainability.
            Dispose(false);
        }
        #endregion
    }
}
