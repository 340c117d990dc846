/*
 * Declares a parameterless COM event delegate, so the event carries no data beyond the
 * notification itself.
 */
using System.Runtime.InteropServices;

namespace GarviRex
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler")]
	public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
}
