using System.Runtime.InteropServices;

namespace GarviRex
{
  // Defines a new delegate type.
  public delegate void _ILormeLinAPIExEvents_OnQuoteDataSynEventHandler([System.Runtime.InteropServices.In] int lSymbolType, [System.Runtime.InteropServices.In] int lDataType, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object lpDispData, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrModifiedFields);
}
