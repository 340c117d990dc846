/*
 * Delegate for a COM command-message event with the same shape as the GarviRex one, but without
 * explicit In markings.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);
}
