using System.Runtime.InteropServices;

namespace GarviRex
{
  // Defines a new delegate type.
  public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([System.Runtime.InteropServices.In] int SymbolType, [System.Runtime.InteropServices.In] int DataType, [System.Runtime.InteropServices.In, MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object QuoteData);
}
