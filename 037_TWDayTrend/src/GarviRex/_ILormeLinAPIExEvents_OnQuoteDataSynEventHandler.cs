/*
 * Declares an embedded COM event callback signature that receives a symbol type, a data type, the
 * data as an IDispatch COM object, and a BSTR-marshalled string listing the modified fields.
 */
namespace GarviRex {
    [global::System.Runtime.InteropServices.TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataSynEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataSynEventHandler([global::System.Runtime.InteropServices.In] int lSymbolType, [global::System.Runtime.InteropServices.In] int lDataType, [global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object lpDispData, [global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrModifiedFields);

}
