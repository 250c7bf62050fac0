using System;
using Draverix.SystemFrameworks.Win32Interop;
using System.Threading;

namespace Draverix.SystemFrameworks.Threading
{
	public class NamedManualResetEvent:WaitHandle
	{
		public NamedManualResetEvent(bool initialState, string name)
		{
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

		private void CheckObjectDiposed()
		{
			if (Handle == IntPtr.Zero)
			{
				throw new ObjectDisposedException("NamedManualResetEvent " + GetHashCode());
			}
		}
	}
}
