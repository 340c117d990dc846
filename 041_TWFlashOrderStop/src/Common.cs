/*
 * Declares an empty internal class with no members.
 */
using I4Framework;
using static I4Framework.Define;
using System.Windows;
using TCoreAPI;
using System.Windows.Controls;
using Xceed.Wpf.Toolkit;


namespace TWFlashOrderStop
{
    internal class Common
    {



    }
}
