/*
 * Provides a WPF ResourceDictionary, an icon per MenuGroup returned as object, and
 * ControlTemplates looked up by string key.
 */
using Puzzle.Predefine.Enum.Menu;
using System.Windows;
using System.Windows.Controls;
namespace Puzzle.Predefine.Interfaces.Infrastructure.Style
{
    public interface IStyleManager
    {
        ResourceDictionary GetResourceDictionary();
        object GetIcon(MenuGroup menuGroup);
        ControlTemplate GetControlTemplate(string key);


    }
}
