/*
 * Holds a row's check state, edit flag and name for data binding, and raises PropertyChanged only
 * when a value actually changes, so bound views refresh. RowTitle always reads as an empty string.
 */
using System.ComponentModel;


namespace RenteTo
{
    /// <summary>
    /// 수정할 수 있는 셀을 설정하기 위해 조금 변경 되었습니다. <==== BindingObject
    /// 
    /// http://www.codeproject.com/Questions/419825/how-to-change-only-particular-cell-property-based
    /// </summary>
    public class ColumnData1 : INotifyPropertyChanged
    {
        #region PropertyChanged
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// The null check skips raising the event when nothing has subscribed, which avoids a
        /// NullReferenceException.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
        #endregion //PropertyChanged

        bool _Check;
        bool _Enable;
        string _Name;

        /// <summary>
        /// Fields are set directly, so building the object raises no notifications. The call
        /// argument becomes the initial Check value.
        /// </summary>
        public ColumnData1(string name, bool call, bool enable)
        {
            _Name = name;
            _Check = call;
            _Enable = enable;
        }

        public string RowTitle
        {
            get
            {
                // The setter discards any assigned value and raises nothing, so reads always yield
                // an empty string.
                return "";
            }
            set
            { }
        }

        public bool Check
        {
            get
            {
                return _Check;
            }
            set
            {
                // Setting Check to true while it is already true returns here, so no event fires.
                if (_Check == value)
                { return; }
 
                _Check = value;
                Notify("Check");
            }
        }

        public bool Enable
        {
            get
            {
                return _Enable;
            }
            set
            {
                if (_Enable == value)
                { return; }
 
                _Enable = value;
                Notify("Enable");
            }
        }

        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                // String == compares text by value, so assigning an equal string raises nothing.
                if (_Name == value)
                { return; }

                _Name = value;
                Notify("Name");
            }
        }
    }
}
