/*
 * Declares delegate signatures for four events of a COM event interface. The TypeIdentifier
 * attributes let the runtime treat each delegate as equivalent to the same-named type in another
 * assembly that embeds these interop types. Message strings arrive marshaled from BSTR, and quote
 * payloads arrive as IDispatch objects.
 */
namespace GarviRex
{
    using System.Runtime.InteropServices;

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [MarshalAs(UnmanagedType.BStr), In] string MsgString);

    /// <summary>
    /// QuoteData is late-bound, so a handler reads its members through dispatch, judging by
    /// SymbolType and DataType.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [MarshalAs(UnmanagedType.IDispatch), In] object QuoteData);

    /// <summary>
    /// This event and the lookup event carry no arguments and only signal that an update happened.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler();
}
