/*
 * Declares three COM event delegates for the trade interface: account updates, command messages,
 * and general query returns that are identified by an index and a query name.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);

    /// <summary>
    /// The result is marshaled by reference as a VARIANT, so a handler can replace the object the
    /// caller sees.
    /// </summary>
    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnGeneralQueryReturnEventHandler([In] int lIndex, [In, MarshalAs(UnmanagedType.BStr)] string strQueryName, [In, MarshalAs(UnmanagedType.Struct)] ref object varQueryResult);
}
