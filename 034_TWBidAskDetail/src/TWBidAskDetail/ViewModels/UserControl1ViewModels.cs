/*
 * View model holding a Qty whose setter calls OnPropertyChanged only when the value actually
 * changes; writing the public _Qty field skips that call.
 */
namespace TWBidAskDetail.ViewModels
{
    public class UserControl1ViewModels : ViewModelBase
    {
        public UserControl1 parent;
        public int _Qty;
        public int Qty
        {
            get { return this._Qty; }
            set
            {
                if (this._Qty == value) return;
                this._Qty = value;
                OnPropertyChanged("Qty");
            }
        }
        public UserControl1ViewModels()
        {
        }
    }

}
