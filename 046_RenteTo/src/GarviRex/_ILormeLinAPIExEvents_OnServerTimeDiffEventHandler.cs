/*
 * Declares the COM event delegate that reports a server time difference as one integer.
 */
using System.Runtime.InteropServices;

namespace GarviRex
{
	[TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnServerTimeDiffEventHandler")]
	public delegate void _ILormeLinAPIExEvents_OnServerTimeDiffEventHandler([In] int TimeDiff);
}
