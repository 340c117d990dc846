/*
 * Delegate types for three COM event callbacks from the quote API: synchronized quote data with
 * changed field names, plain quote data, and command messages.
 */
namespace GarviRex
{
    using System.Runtime.InteropServices;

    /// <summary>
    /// The data arrives as an IDispatch object, and the names of the changed fields arrive as a
    /// single BSTR string.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataSynEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataSynEventHandler([In] int lSymbolType, [In] int lDataType, [In, MarshalAs(UnmanagedType.IDispatch)] object lpDispData, [In, MarshalAs(UnmanagedType.BStr)] string bstrModifiedFields);

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In, MarshalAs(UnmanagedType.IDispatch)] object QuoteData);

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);

}
