using System;
using System.CodeDom.Compiler;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Windows.Forms.Design;

namespace GarviRex
{
    // Summary:
    //     Represents the method that handles the ILormeLinAPIExEvents_Event.OnSetTopic
    //     event of ILormeLinAPIExEvents_Event.
    //
    // Parameters:
    //   strTopic:
    //     A String.
    //
    //   lParam:
    //     An Integer.
    //
    //   strParam:
    //     A String.
    //
    //   pvParam:
    //     An Object.
    [TypeIdentifier("9994f5e4-bed9-4e8c-9a0e-260e76d7b460", "GarviRex._ILormeLinAPIExEvents_OnSetTopicEventHandler")]
    public delegate void _ILormeLinAPIExEvents_OnSetTopicEventHandler([In][MarshalAs(UnmanagedType.BStr)] string strTopic, [In] int lParam, [In][MarshalAs(UnmanagedType.BStr)] string strParam, [In][MarshalAs(UnmanagedType.Struct)] ref object pvParam);
}
