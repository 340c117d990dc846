/*
 * Carries the description of one parameter input: a type code defaulting to 0, a title, a combo
 * option string, a binding and integer bounds, with no rendering of its own.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MelneTec.ValleTix.Components.Base
{
    public class ParamControl : FrameworkElement
    {
        public ParamControl()
        {
            type = 0;
        }

        public int type { get; set; }

        public string Title { get; set; }

        public string comboList { get; set; }

        public Binding bindObj { get; set; }

        public int bindValMax { get; set; }

        public int bindValMin { get; set; }
    }
}
