using System.Runtime.InteropServices;

namespace GarviRex {
    /// <summary>
    /// Supporting class. Do not use directly.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnCommandMsgEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnCommandMsgEventHandler([In] int MsgType, [In] int MsgCode,
                                                                       [In, MarshalAs(UnmanagedType.BStr)] string MsgString);
    /// <summary>
    /// Supporting class. Do not use directly.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnHotMonthUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnHotMonthUpdateEventHandler();
    /// <summary>
    /// Supporting class. Do not use directly.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType,
                                                                      [In, MarshalAs(UnmanagedType.IDispatch)] object QuoteData);
    /// <summary>
    /// Supporting class. Do not use directly.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
    /// <summary>
    /// Supporting class. Do not use directly.
    /// </summary>
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler();
}
