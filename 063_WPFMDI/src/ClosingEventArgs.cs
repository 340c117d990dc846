/*
 * Routed event arguments carrying a Cancel flag that handlers can set.
 */
using System.Windows;

namespace WPF.MDI
{
    public class ClosingEventArgs : RoutedEventArgs
    {
        public bool Cancel { get; set; }

        public ClosingEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {

        }
    }
}
