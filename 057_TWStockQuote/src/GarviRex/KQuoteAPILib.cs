/*
 * Declares event-handler delegate types for the GarviRex COM event interface; each TypeIdentifier
 * pairs a delegate with the type-library GUID and type name, so embedded interop types match by
 * identity.
 */
using System.Runtime.InteropServices;

namespace GarviRex
{
    /// <summary>
    /// The message text arrives as a COM BSTR and is marshaled into a managed string.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode, [In, MarshalAs(UnmanagedType.BStr)] string MsgString);

    /// <summary>
    /// QuoteData arrives as an IDispatch pointer, so handlers get a late-bound object.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In, MarshalAs(UnmanagedType.IDispatch)] object QuoteData);

    /// <summary>
    /// Takes no arguments; the event only signals that an update happened.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler();

}
