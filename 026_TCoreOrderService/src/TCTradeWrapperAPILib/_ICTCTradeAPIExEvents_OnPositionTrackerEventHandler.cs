/*
 * Delegate for a COM position-tracker event that takes no arguments and returns nothing.
 */
using System.Runtime.InteropServices;

namespace TCTradeWrapperAPILib
{
	[TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnPositionTrackerEventHandler")]
	public delegate void _ICTCTradeAPIExEvents_OnPositionTrackerEventHandler();
}
