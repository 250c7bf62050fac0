/*
 * Declares the kernel32 imports for events, semaphores, waits and I/O completion ports, with Check
 * turning a false result into a Win32Exception. The completion-port pair carries a managed object
 * through the port's key. PostQueuedCompletionStatus allocates a GCHandle for the object and posts
 * the handle's IntPtr. GetQueuedCompletionStatus turns that IntPtr back into the object and frees
 * the handle, so each posted object is released by the call that receives it.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace Draverix.SystemFrameworks.Win32Interop
{
	/// <summary>
	/// The kernel32 functions used by the threading classes: events, semaphores and the I/O
	/// completion port of SimpleThreadPool.
	/// </summary>
	public sealed class Win32API
	{
		public static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);
		public const int ERROR_ALREADY_EXISTS = 183;
		public const uint WAIT_OBJECT_0 = 0;
		public const uint WAIT_FAILED = 0xFFFFFFFF;

		private Win32API()
		{
		}

		/// <summary>
		/// Throws the last Win32 error when a call failed.
		/// </summary>
		public static void Check(bool succeeded)
		{
			if (!succeeded)
			{
				// SetLastError = true on each import keeps the failing call's error code for
				// Marshal.GetLastWin32Error, and Win32Exception carries that code with the
				// system's message.
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
		}

		/// <summary>
		/// CharSet.Ansi marshals the name as an ANSI string, so this and CreateSemaphore bind to
		/// the A-suffixed kernel32 entry points.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateEvent(IntPtr eventAttributes, bool manualReset, bool initialState, string name);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool SetEvent(IntPtr handle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ResetEvent(IntPtr handle);

		[DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
		public static extern IntPtr CreateSemaphore(IntPtr semaphoreAttributes, int initialCount, int maximumCount, string name);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool ReleaseSemaphore(IntPtr handle, int releaseCount, out int previousCount);

		/// <summary>
		/// The result is compared with WAIT_OBJECT_0 for a signaled handle and with WAIT_FAILED for
		/// an error.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern uint WaitForSingleObject(IntPtr handle, uint milliseconds);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern bool CloseHandle(IntPtr handle);

		[DllImport("kernel32.dll", SetLastError = true)]
		public static extern IntPtr CreateIoCompletionPort(IntPtr fileHandle, IntPtr existingCompletionPort, UIntPtr completionKey, uint numberOfConcurrentThreads);

		/// <summary>
		/// The native entry points stay private; the public wrappers of the same name turn the
		/// object key into an IntPtr and back.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true, EntryPoint = "PostQueuedCompletionStatus")]
		private static extern bool PostQueuedCompletionStatusNative(IntPtr completionPort, uint numberOfBytes, IntPtr completionKey, IntPtr overlapped);

		[DllImport("kernel32.dll", SetLastError = true, EntryPoint = "GetQueuedCompletionStatus")]
		private static extern bool GetQueuedCompletionStatusNative(IntPtr completionPort, out uint numberOfBytes, out IntPtr completionKey, out IntPtr overlapped, uint milliseconds);

		/// <summary>
		/// Posts an object to the port; a null object posts a zero key.
		/// </summary>
		public static bool PostQueuedCompletionStatus(IntPtr completionPort, uint numberOfBytes, object completionKey, ref IntPtr overlapped)
		{
			IntPtr key = IntPtr.Zero;
			if (completionKey != null)
			{
				// The GCHandle keeps the object reachable while only its IntPtr sits in the port,
				// and it stays allocated until GetQueuedCompletionStatus frees it.
				key = GCHandle.ToIntPtr(GCHandle.Alloc(completionKey));
			}
			return PostQueuedCompletionStatusNative(completionPort, numberOfBytes, key, overlapped);
		}

		/// <summary>
		/// Waits for an object posted to the port; a zero key comes back as null.
		/// </summary>
		public static bool GetQueuedCompletionStatus(IntPtr completionPort, out uint numberOfBytes, out object completionKey, out IntPtr overlapped, uint milliseconds)
		{
			IntPtr key;
			bool result = GetQueuedCompletionStatusNative(completionPort, out numberOfBytes, out key, out overlapped, milliseconds);
			// A zero key comes back as null, the same value that a null object was posted as.
			completionKey = null;
			// The key is decoded whenever it is nonzero, whatever result the native call returned.
			if (key != IntPtr.Zero)
			{
				GCHandle handle = GCHandle.FromIntPtr(key);
				completionKey = handle.Target;
				// Freeing the handle leaves completionKey as the only reference, so each posted
				// key can be turned back into its object once.
				handle.Free();
			}
			return result;
		}
	}
}
