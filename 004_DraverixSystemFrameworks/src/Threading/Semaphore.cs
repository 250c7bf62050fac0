/*
 * Wraps a Win32 semaphore handle created through Win32API.CreateSemaphore. When a name is given,
 * separate processes can share the semaphore. Lock waits on the handle with WaitForSingleObject,
 * and Unlock releases counts. Both throw ObjectDisposedException once Dispose or the finalizer has
 * closed the handle and set hSemaphore to zero. Each native result is passed to Win32API.Check.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;
using Draverix.SystemFrameworks.Win32Interop;

namespace Draverix.SystemFrameworks.Threading
{
	public class Semaphore : IDisposable
	{
		public Semaphore(int initialCount, int maxCount)
			: this(initialCount, maxCount, null)
		{
		}
		public Semaphore(int initialCount, int maxCount, string name)
		{
			bool createdNew;
			this.Initialize(initialCount, maxCount, name, out createdNew);
		}
		public Semaphore(int initialCount, int maxCount, string name, out bool createdNew)
		{
			this.Initialize(initialCount, maxCount, name, out createdNew);
		}
		private void Initialize(int initialCount, int maxCount, string name, out bool createdNew)
		{
			hSemaphore = Win32API.CreateSemaphore(
				IntPtr.Zero, initialCount, maxCount, name);
			Win32API.Check(hSemaphore != IntPtr.Zero);
			// The last Win32 error is read immediately after the create call. ERROR_ALREADY_EXISTS
			// means an existing semaphore with this name was opened rather than a new one created.
			createdNew = Marshal.GetLastWin32Error()
				!= Win32API.ERROR_ALREADY_EXISTS;
		}
		public bool IsDisposed
		{
			get
			{
				return hSemaphore == IntPtr.Zero;
			}
		}
		public bool Lock()
		{
			// Waits up to int.MaxValue milliseconds, passed on as an unsigned timeout.
			return this.Lock(int.MaxValue);
		}
		public bool Lock(TimeSpan timeout)
		{
            return this.Lock((int)timeout.TotalMilliseconds);
		}
		public bool Lock(int millisecondsTimeout)
		{
			CheckObjectDiposed();
			uint ret = Win32API.WaitForSingleObject(hSemaphore, (uint)millisecondsTimeout);
			Win32API.Check(ret != Win32API.WAIT_FAILED);
			// True only when the wait acquired the semaphore; a timeout returns false.
			return ret == Win32API.WAIT_OBJECT_0;
		}
		public int Unlock()
		{
			return Unlock(1);
		}
		public int Unlock(int releaseCount)
		{
			CheckObjectDiposed();
			int previousCount;
			Win32API.Check(Win32API.ReleaseSemaphore(
				hSemaphore, releaseCount, out previousCount));
			// Returns the count before the release. For example, with a count of 2, Unlock(1)
			// returns 2 and leaves the count at 3.
			return previousCount;
		}
		private void CheckObjectDiposed()
		{
			if (hSemaphore == IntPtr.Zero)
			{
				throw new ObjectDisposedException("Semaphore " + GetHashCode());
			}
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected virtual void Dispose(bool disposing)
		{
			// Repeated Dispose calls return here, so the handle is closed only once.
			if (hSemaphore == IntPtr.Zero)
				return;
			Win32API.Check(Win32API.CloseHandle(hSemaphore));
			hSemaphore = IntPtr.Zero;
		}
		~Semaphore()
		{
			Dispose(false);
		}
		private IntPtr hSemaphore;
	}
}
