/*
 * Delegate for a COM command-message event carrying a message type, a message code and the message
 * text as a BSTR.
 */
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
	[TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler")]
	public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);
}
