/*
 * Declares an embedded COM event callback signature, matched by type identity, that receives a
 * message type, a message code and a BSTR-marshalled message string.
 */
namespace GarviRex {
    [global::System.Runtime.InteropServices.TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([global::System.Runtime.InteropServices.In] int MsgType, [global::System.Runtime.InteropServices.In] int MsgCode, [global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string MsgString);

}
