/*
 * Declares the COM event delegate for quote updates, whose payload arrives as an IDispatch object
 * along with a symbol type and a data type.
 */
using System.Runtime.InteropServices;

namespace GarviRex
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnQuoteDataEventHandler")]
	public delegate void _ILormeLinAPIExEvents_OnQuoteDataEventHandler([In] int SymbolType, [In] int DataType, [In][MarshalAs(UnmanagedType.IDispatch)] object QuoteData);
}
