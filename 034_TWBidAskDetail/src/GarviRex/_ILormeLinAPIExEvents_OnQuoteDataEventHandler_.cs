/*
 * Delegate for a COM event whose two integer codes accompany a QuoteData payload marshalled as an
 * IDispatch object.
 */
namespace GarviRex
{
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In, MarshalAs(UnmanagedType.IDispatch)] object QuoteData);
}
