namespace GarviRex
{
  // Defines a new delegate type.
  public delegate void _ILormeLinAPIExEvents_OnSymbolLookupUpdateEventHandler();
}
