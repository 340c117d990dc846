// Stand-in for the three quote COM event delegates that the parts hold only as embedded interop
// types (marked TypeIdentifier, which other assemblies cannot use); the other five are linked
// from 035_GarviRex.
using System.Runtime.InteropServices;

namespace GarviRex
{
    public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
    public delegate void _ILormeLinAPIExEvents_OnHotMonthUpdateEventHandler();
    public delegate void _ILormeLinAPIExEvents_OnSetTopicEventHandler([In][MarshalAs(UnmanagedType.BStr)] string strTopic, [In] int lParam, [In][MarshalAs(UnmanagedType.BStr)] string strParam, [In][MarshalAs(UnmanagedType.Struct)] ref object pvParam);
}
