/*
 * Declares the COM event delegate that takes a command message's type, code and BSTR-marshalled
 * text.
 */
using System.Runtime.InteropServices;

namespace GarviRex
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
	public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In][MarshalAs(UnmanagedType.BStr)] string MsgString);
}
