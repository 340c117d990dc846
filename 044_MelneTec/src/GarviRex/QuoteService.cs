/*
 * Delegate types for the events of a COM quote API. The events carry a command message with type,
 * code and text, quote data for a symbol type and data type, and a variant that also gets a
 * modified-fields string. Others carry a server time difference or, for the lookup update, no
 * arguments at all. MarshalAs(BStr) passes strings as COM BSTRs, and IDispatch means the data
 * argument arrives as a late-bound COM object.
 */
namespace GarviRex
{
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([System.Runtime.InteropServices.In] int MsgType, [System.Runtime.InteropServices.In] int MsgCode, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string MsgString);
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([System.Runtime.InteropServices.In] int SymbolType, [System.Runtime.InteropServices.In] int DataType, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object QuoteData);
    /// <summary>
    /// Same as the quote-data handler, with a fourth BStr argument, bstrModifiedFields.
    /// </summary>
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataSynEventHandler([System.Runtime.InteropServices.In] int lSymbolType, [System.Runtime.InteropServices.In] int lDataType, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)] object lpDispData, [System.Runtime.InteropServices.In, System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string bstrModifiedFields);
    public delegate void _ILormeLinAPIExEvents_OnServerTimeDiffEventHandler([System.Runtime.InteropServices.In] int TimeDiff);
    public delegate void _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler();
}
