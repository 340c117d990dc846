/*
 * View model for the export dialog, holding the font size and the export-scope choice that the
 * window reads when exporting.
 */
using I4Framework;
using System.Windows;

namespace TWOrderReport
{
    public class ExportExcelWindowViewModel : ViewModelBase
    {
        public ExportExcelWindow parent;

        public ExportExcelWindowViewModel()
        {

        }

        /// <summary>
        /// Default 12 until the window assigns a configured or fallback size.
        /// </summary>
        int _SystemFontSize = 12;
        public int SystemFontSize
        {
            get { return _SystemFontSize; }
            set
            {
                if (this._SystemFontSize == value)
                {
                    return;
                }

                this._SystemFontSize = value;

                this.OnPropertyChanged("SystemFontSize");
            }
        }

        /// <summary>
        /// Value 1 makes the export skip hidden grid columns; any other value includes them.
        /// </summary>
        int _objectType_Export = 1;
        public int objectType_Export
        {
            get { return _objectType_Export; }
            set
            {
                // Equal values return early, so no change notification is raised for them.
                if (this._objectType_Export == value)
                {
                    return;
                }

                this._objectType_Export = value;

                this.OnPropertyChanged("objectType_Export");
            }
        }
    }
}
