/*
 * Declares delegate signatures for two COM events of a trade wrapper interface, with
 * TypeIdentifier type equivalence so handlers match embedded interop types; string arguments are
 * marshaled from BSTR.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnCommandMsgEventHandler(int nMsgType, int nMsgCode, [MarshalAs(UnmanagedType.BStr)] string strMsgString);
}
