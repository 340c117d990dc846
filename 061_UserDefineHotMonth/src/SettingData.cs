/*
 * Holds one product setting row as strings: product, name, code, current month, change date and
 * status. Each setter compares the new value with the stored one and calls Notify only when they
 * differ. The constructor fills only product and name, so code, months and date start empty and
 * status starts with the text from Func.GetResource. RowTitle reads empty and discards
 * assignments.
 */
using System.ComponentModel;
using I4Framework;

namespace UserDefineHotMonth
{
    public class SettingData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged for propName only when a handler is attached; each setter passes
        /// its own property name, so bindings can match the event.
        /// </summary>
        protected void Notify(string propName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
            }
        }

        #region PROPERTY
        public string RowTitle
        {
            get
            {
                return "";
            }
            set { }
        }

        private string _Product = "";
        public string Product
        {
            get { return _Product; }
            set
            {
                if (_Product == value) return;
                _Product = value;
                Notify("Product");
            }
        }

        private string _Name = "";
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                if (_Name == value) return;
                _Name = value;
                Notify("Name");
            }
        }

        private string _Code = "";
        public string Code
        {
            get{ return _Code; }

            set
            {
                // Equal values return early; for example, setting Code to its current string
                // raises no event.
                if (_Code == value)return;
                _Code = value;
                Notify("Code");
            }
        }
        //当前热销月份
        private string _CurrentMonth = "";
        public string CurrentMonth
        {
            get { return _CurrentMonth; }
            set
            {
                if (_CurrentMonth == value) return;
                _CurrentMonth = value;
                Notify("CurrentMonth");
            }
        }
        //改变日期
        private string _ChangeMonthDate = "";
        public string ChangeMonthDate
        {
            get { return _ChangeMonthDate; }
            set
            {
                if (_ChangeMonthDate == value) return;
                _ChangeMonthDate = value;
                Notify("ChangeMonthDate");
            }
        }

        /// <summary>
        /// The initializer runs before the constructor body, so every new row starts with this
        /// status text until Status is set.
        /// </summary>
        private string _Status = Func.GetResource("UserDefineHotMonth.NoSet", "未设定").ToString();
        public string Status
        {
            get { return _Status; }
            set
            {
                if (_Status == value) return;
                _Status = value;
                Notify("Status");
            }
        }
        /// <summary>
        /// Assigns fields directly, so no PropertyChanged fires while the row is being built.
        /// </summary>
        public SettingData(string product, string name)
        {

            _Product = product;
            _Name = name;

        }
        #endregion
    }
}
