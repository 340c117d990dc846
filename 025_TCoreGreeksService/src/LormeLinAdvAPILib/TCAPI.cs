/*
 * Declares the delegate type for command-message events raised by the advanced quote API, which
 * carry a message type, a code and text.
 */
namespace LormeLinAdvAPILib
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("5cc906ff-398c-4f6a-bb7b-7069a0cc1b17", "LormeLinAdvAPILib._IQuoteAdvAPIEvents_OnCommandMsgEventHandler")]
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);

}
