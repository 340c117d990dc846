using System.Runtime.InteropServices;

namespace GarviRex
{
  // Defines a new delegate type.
  public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([System.Runtime.InteropServices.In] int MsgType, [System.Runtime.InteropServices.In] int MsgCode, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string MsgString);
}
