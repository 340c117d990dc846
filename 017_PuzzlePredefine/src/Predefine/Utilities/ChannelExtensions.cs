using Puzzle.Predefine.Interfaces;
using System;
using System.Windows;
using System.Windows.Media;

namespace Predefine.Utilities
{
    public static class ChannelExtensions
    {
        /// <summary>
        /// The channel of the nearest element above this one that has a channel (an
        /// IChannelObject with a channel set), or Guid.Empty when there is none.
        /// </summary>
        public static Guid TryGetChannel(this DependencyObject element)
        {
            DependencyObject current = Parent(element);
            while (current != null)
            {
                if (current is IChannelObject channelObject && channelObject.GetChannelId() != Guid.Empty)
                    return channelObject.GetChannelId();
                current = Parent(current);
            }
            return Guid.Empty;
        }

        static DependencyObject Parent(DependencyObject element)
        {
            DependencyObject parent = (element is Visual) ? VisualTreeHelper.GetParent(element) : null;
            return parent ?? LogicalTreeHelper.GetParent(element);
        }
    }
}
