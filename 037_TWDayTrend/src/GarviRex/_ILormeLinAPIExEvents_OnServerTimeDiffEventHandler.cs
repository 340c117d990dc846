/*
 * Declares an embedded COM event callback signature that receives a single integer time
 * difference.
 */
namespace GarviRex {
    [global::System.Runtime.InteropServices.TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnServerTimeDiffEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnServerTimeDiffEventHandler([global::System.Runtime.InteropServices.In] int TimeDiff);

}
