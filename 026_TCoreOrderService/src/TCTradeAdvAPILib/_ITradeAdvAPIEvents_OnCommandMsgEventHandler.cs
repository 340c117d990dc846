/*
 * Delegate for a COM event that reports a command message as a type code, a message code and a
 * BSTR text.
 */
using System.Runtime.InteropServices;

namespace TCTradeAdvAPILib
{
	[TypeIdentifier("3166918f-5a86-496e-bf60-a5ca26d97efa", "TCTradeAdvAPILib._ITradeAdvAPIEvents_OnCommandMsgEventHandler")]
	public delegate void _ITradeAdvAPIEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In][MarshalAs(UnmanagedType.BStr)] string MsgString);
}
