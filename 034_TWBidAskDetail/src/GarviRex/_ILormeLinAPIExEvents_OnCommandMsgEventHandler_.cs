/*
 * Declares the delegate shape for a COM event carrying a message type, message code and BSTR
 * message text.
 */
namespace GarviRex
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);
}
