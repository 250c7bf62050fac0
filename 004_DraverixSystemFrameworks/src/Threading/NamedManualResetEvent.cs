using System;
using Draverix.SystemFrameworks.Win32Interop;
using System.Threading;

namespace Draverix.SystemFrameworks.Threading
{
	/// <summary>
	/// Manual-reset event created through kernel32 CreateEvent. A name lets other processes open
	/// the same event.
	/// </summary>
	public class NamedManualResetEvent:WaitHandle
	{
		public NamedManualResetEvent(bool initialState, string name)
		{
			// The true argument selects manual reset, so the event stays signalled until Reset is
			// called.
			this.Handle = Win32API.CreateEvent(System.IntPtr.Zero, true, initialState, name);
			Win32API.Check(this.Handle != WaitHandle.InvalidHandle);
		}

		public bool Reset()
		{
			CheckObjectDiposed();
			return Win32API.ResetEvent(this.Handle);
		}
		public bool Set()
		{
			CheckObjectDiposed();
			return Win32API.SetEvent(this.Handle);
		}

		/// <summary>
		/// Waits through kernel32, which made the handle; the runtime's own wait does not know such a
		/// handle under Mono.
		/// </summary>
		public override bool WaitOne(int millisecondsTimeout, bool exitContext)
		{
			CheckObjectDiposed();
			// The uint cast maps -1 (Timeout.Infinite) to 0xFFFFFFFF, kernel32's INFINITE.
			uint ret = Win32API.WaitForSingleObject(this.Handle, (uint)millisecondsTimeout);
			Win32API.Check(ret != Win32API.WAIT_FAILED);
			return ret == Win32API.WAIT_OBJECT_0;
		}

		/// <summary>
		/// Closes the handle through kernel32, which made it, and not through the runtime.
		/// </summary>
		protected override void Dispose(bool explicitDisposing)
		{
			if (!SafeWaitHandle.IsClosed && !SafeWaitHandle.IsInvalid)
			{
				Win32API.CloseHandle(this.Handle);
				SafeWaitHandle.SetHandleAsInvalid();
			}
			base.Dispose(explicitDisposing);
		}

		private void CheckObjectDiposed()
		{
			if (Handle == IntPtr.Zero)
			{
				throw new ObjectDisposedException("NamedManualResetEvent " + GetHashCode());
			}
		}
	}
}
