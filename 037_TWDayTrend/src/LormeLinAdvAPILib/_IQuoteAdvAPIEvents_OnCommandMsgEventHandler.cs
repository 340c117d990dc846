/*
 * Declares an embedded COM event callback signature, matched by type identity, that receives a
 * message type, a message code and a BSTR-marshalled message string.
 */
namespace LormeLinAdvAPILib {
    [global::System.Runtime.InteropServices.TypeIdentifier("5cc906ff-398c-4f6a-bb7b-7069a0cc1b17", "LormeLinAdvAPILib._IQuoteAdvAPIEvents_OnCommandMsgEventHandler")]
    public delegate void _IQuoteAdvAPIEvents_OnCommandMsgEventHandler([global::System.Runtime.InteropServices.In] int MsgType, [global::System.Runtime.InteropServices.In] int MsgCode, [global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string MsgString);

}
