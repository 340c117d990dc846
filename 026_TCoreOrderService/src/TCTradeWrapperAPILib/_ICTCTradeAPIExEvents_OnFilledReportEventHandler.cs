/*
 * Delegate for a COM filled-report event, which passes only the report ID as a BSTR string.
 */
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
	[TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnFilledReportEventHandler")]
	public delegate void _ICTCTradeAPIExEvents_OnFilledReportEventHandler([MarshalAs(UnmanagedType.BStr)] string strReportID);
}
