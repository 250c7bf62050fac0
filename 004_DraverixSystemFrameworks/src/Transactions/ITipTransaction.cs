/*
 * Declares the IUnknown-based COM interface ITipTransaction for interop; keep the methods in this
 * order, because calls map to vtable slots by declaration order.
 */
using System;
using System.Runtime.InteropServices;

namespace Draverix.SystemFrameworks.Transactions
{
	/// <summary>
	/// ITipTransaction COM interface.
	/// </summary>
	[ComImport]
	[Guid("17CF72D0-BAC5-11d1-B1BF-00C04FC2F3EF")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface ITipTransaction
	{
		/// <summary>
		/// Both strings are marshaled as ANSI; the second one is also returned by ref.
		/// </summary>
		void Push([In, MarshalAs(UnmanagedType.LPStr)]string pszRemoteTmUrl, 
			[In, Out, MarshalAs(UnmanagedType.LPStr)]ref string ppszRemoteTxUrl);

		void GetTransactionUrl([In, Out, MarshalAs(UnmanagedType.LPStr)]ref string ppszLocalTxUrl);
	}
}
