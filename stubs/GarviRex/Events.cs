// Stand-in for the quote COM event delegates that the parts hold only as embedded interop types
// (marked TypeIdentifier, which other assemblies cannot use) or not at all; the other five are
// linked from 035_GarviRex.
using System.Runtime.InteropServices;

namespace GarviRex
{
    public delegate void _ILormeLinAPIExEvents_OnSymbolClassificationsUpdateEventHandler();
    public delegate void _ILormeLinAPIExEvents_OnGeneralServiceUpdateEventHandler();
    public delegate void _ILormeLinAPIExEvents_OnUserConfigUpdateEventHandler([In][MarshalAs(UnmanagedType.BStr)] string strQueryName, [In][MarshalAs(UnmanagedType.BStr)] string strData);
    public delegate void _ILormeLinAPIExEvents_OnGeneralQueryReturnEventHandler([In] int lIndex, [In][MarshalAs(UnmanagedType.BStr)] string strQueryName, [In][MarshalAs(UnmanagedType.Struct)] ref object varQueryResult);
    public delegate void _ILormeLinAPIExEvents_OnSetTopicEventHandler([In][MarshalAs(UnmanagedType.BStr)] string strTopic, [In] int lParam, [In][MarshalAs(UnmanagedType.BStr)] string strParam, [In][MarshalAs(UnmanagedType.Struct)] ref object pvParam);
}
