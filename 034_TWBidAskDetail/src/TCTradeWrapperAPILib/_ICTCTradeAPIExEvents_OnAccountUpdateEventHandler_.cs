/*
 * Delegate for a COM event passing an integer type, the AcctMask string as a BSTR and an integer
 * count.
 */
namespace TCTradeWrapperAPILib
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("cd78eac4-aa23-4bee-a352-c0e917f911d3", "TCTradeWrapperAPILib._ICTCTradeAPIExEvents_OnAccountUpdateEventHandler")]
    public delegate void _ICTCTradeAPIExEvents_OnAccountUpdateEventHandler(int nType, [MarshalAs(UnmanagedType.BStr)] string AcctMask, int nCount);
}
