using TWClientAgent;
using I4Framework;
using static I4Framework.Define;
using TouchNumPicker;
using System.Windows;
using TCoreAPI;
using System.Windows.Controls;
using I4Framework.DB;
using WPFControlsStyle;
using Xceed.Wpf.Toolkit;
using SubAccCtrl.TouchExpander;
using System.Windows.Interactivity;
using SubAccCtrl.ProductSelector2;


namespace TWFlashOrderStop
{
    /// <summary>
    /// Has no members; being internal, it is visible only inside this assembly.
    /// </summary>
    internal class Common
    {



    }
}
