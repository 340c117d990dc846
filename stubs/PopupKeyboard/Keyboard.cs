// Stand-in for the PopupKeyboard library's on-screen keyboard (not in the repo, not served):
// a popup under the target box with digit and letter keys and "back", "clear" and "return".
// Each click raises OnKeyClick with the key's text; the caller types it into its box.
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace PopupKeyboard
{
    public class Keyboard
    {
        public event Action<object, string> OnKeyClick;
        public bool isOpen => popup.IsOpen;

        private readonly Popup popup;
        private readonly UniformGrid keys = new UniformGrid { Columns = 10 };
        private readonly bool isDark;

        public Keyboard(Control target, bool isDark)
        {
            this.isDark = isDark;
            popup = new Popup { PlacementTarget = target, Placement = PlacementMode.Bottom, StaysOpen = true, Child = new Border { Child = keys, Background = isDark ? Brushes.Black : Brushes.White } };
            Reload();
        }

        /// <summary>Lays the keys out again: digits, letters, then the command keys.</summary>
        public void Reload()
        {
            keys.Children.Clear();
            var labels = "0123456789abcdefghijklmnopqrstuvwxyz".Select(c => c.ToString())
                .Concat(new[] { "back", "clear", "return" });
            foreach (string label in labels)
            {
                var button = new Button { Content = label, Tag = label, MinWidth = 28, Foreground = isDark ? Brushes.White : Brushes.Black, Background = isDark ? Brushes.DimGray : Brushes.WhiteSmoke };
                button.Click += (s, e) => { string key = (string)((Button)s).Tag; OnKeyClick?.Invoke(this, key); if (key == "return") CloseKeyboard(); };
                keys.Children.Add(button);
            }
        }

        public void OpenKeyboard() => popup.IsOpen = true;

        public void CloseKeyboard() => popup.IsOpen = false;
    }
}
