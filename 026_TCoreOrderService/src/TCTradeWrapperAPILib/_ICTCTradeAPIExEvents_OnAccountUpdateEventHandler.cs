/*
 * Delegate for a COM account-update event, passing a type code, an account mask marshalled as a
 * BSTR, and a count.
 */
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
	[TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
	public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);
}
