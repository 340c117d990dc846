/*
 * Declares the two quote event delegates: one receives a message type, a code and BSTR text, and
 * the other receives a symbol type, a data type and the quote payload as an IDispatch object.
 */
namespace GarviRex
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In, MarshalAs(UnmanagedType.IDispatch)] object QuoteData);
}
