/*
 * Declares an embedded COM event callback signature that receives a symbol type, a data type and
 * the quote data as an IDispatch COM object.
 */
namespace GarviRex {
    [global::System.Runtime.InteropServices.TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([global::System.Runtime.InteropServices.In] int SymbolType, [global::System.Runtime.InteropServices.In] int DataType, [global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object QuoteData);

}
