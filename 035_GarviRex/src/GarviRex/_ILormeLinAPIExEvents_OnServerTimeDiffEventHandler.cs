using System.Runtime.InteropServices;

namespace GarviRex
{
  // Defines a new delegate type.
  public delegate void _ILormeLinAPIExEvents_OnServerTimeDiffEventHandler([System.Runtime.InteropServices.In] int TimeDiff);
}
