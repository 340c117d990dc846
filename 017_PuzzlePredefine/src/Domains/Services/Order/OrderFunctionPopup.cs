/*
 * Groups a menu item, its menu group and an OrderData in one object.
 */
using Puzzle.Predefine.Enum.Menu;

namespace Puzzle.Predefine.Domains.Services.Order
{
    public class OrderFunctionPopup
    {
        public MenuGroupItems Item { get; set; }
        public MenuGroup Group { get; set; }
        public OrderData OrderData { get; set; }
    }
}
