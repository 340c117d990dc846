/*
 * Holds one item's shown label and its underlying string value, plus a toggle-button style and a
 * visibility flag, all writable after construction.
 */
namespace BraroVan
{
    public class CycleBoxData
    {
        private string _Display;
        private string _Value;
        private BraroVan.Defines.StyleToggleButton _ToggleButtonStyle;
        private bool _Visible;

        /// <summary>
        /// Only the label and value are required: the style falls back to StyleToggleButton.Default
        /// and the item starts visible.
        /// </summary>
        public CycleBoxData(string display, string value, BraroVan.Defines.StyleToggleButton style = BraroVan.Defines.StyleToggleButton.Default, bool visible = true)
        {
            _Display = display;
            _Value = value;
            _ToggleButtonStyle = style;
            _Visible = visible;
        }
        public string Display
        {
            get
            {
                return _Display;
            }
            set
            {
                // String equality here compares contents, so assigning an equal string returns
                // early and nothing is reassigned.
                if (_Display == value)
                {
                    return;
                }
                _Display = value;
            }
        }
        public string Value
        {
            get
            {
                return _Value;
            }
            set
            {
                if (_Value == value)
                {
                    return;
                }
                _Value = value;
            }
        }
        public BraroVan.Defines.StyleToggleButton ToggleButtonStyle
        {
            get
            {
                return _ToggleButtonStyle;
            }
            set
            {
                // No change notification is raised by any setter, so an early return and an
                // assignment look the same to outside code.
                if (_ToggleButtonStyle == value)
                {
                    return;
                }
                _ToggleButtonStyle = value;
            }
        }
        public bool Visible
        {
            get
            {
                return _Visible;
            }
            set
            {
                if (_Visible == value)
                {
                    return;
                }
                _Visible = value;
            }
        }
    }
}
