/*
 * View model holding bindable user information: a member ID, a name, a flag, an expiry value as a
 * string, and a status string, plus background and foreground brushes for the expiry display. Each
 * setter returns early on an equal value and otherwise stores the value through Prism's
 * SetProperty, which raises PropertyChanged for bound views.
 */
using Prism.Mvvm;
using System.Windows.Media;

namespace WidgetsContainer.ViewModels
{
    public class UserInfoViewModel : BindableBase
    {
        /// <summary>
        /// String fields start as "" rather than null, so bindings show empty text until a value is
        /// assigned.
        /// </summary>
        private string _MemberID = "";

        public string MemberID
        {
            get { return _MemberID; }
            set
            {
                if (_MemberID == value)
                    return;
                SetProperty(ref _MemberID, value);
            }
        }

        private string _VIP_NAME = "";

        public string VIP_NAME
        {
            get { return _VIP_NAME; }
            set
            {
                if (_VIP_NAME == value)
                    return;
                SetProperty(ref _VIP_NAME, value);
            }
        }

        /// <summary>
        /// Starts false; like the other setters it raises no notification when the same value is
        /// assigned again.
        /// </summary>
        private bool _IsAPIDate = false;

        public bool IsAPIDate
        {
            get { return _IsAPIDate; }
            set
            {
                if (_IsAPIDate == value)
                    return;
                SetProperty(ref _IsAPIDate, value);
            }
        }


        private string _DCoreExpireAt = "";

        public string DCoreExpireAt
        {
            get { return _DCoreExpireAt; }
            set
            {
                if (_DCoreExpireAt == value)
                    return;
                SetProperty(ref _DCoreExpireAt, value);
            }
        }

        /// <summary>
        /// The expiry background starts Transparent, so nothing is painted behind the value until
        /// another brush is assigned.
        /// </summary>
        private SolidColorBrush _DCoreExpireAt_BG = Brushes.Transparent;

        public SolidColorBrush DCoreExpireAt_BG
        {
            get { return _DCoreExpireAt_BG; }
            set
            {
                if (_DCoreExpireAt_BG == value)
                    return;
                SetProperty(ref _DCoreExpireAt_BG, value);
            }
        }

        /// <summary>
        /// The initial foreground comes from I4Framework.Func.GetResource with the key
        /// "DataGridFG"; the "as" cast leaves the field null if that result is not a
        /// SolidColorBrush.
        /// </summary>
        private SolidColorBrush _DCoreExpireAt_FG = I4Framework.Func.GetResource("DataGridFG", null) as SolidColorBrush;

        public SolidColorBrush DCoreExpireAt_FG
        {
            get { return _DCoreExpireAt_FG; }
            set
            {
                if (_DCoreExpireAt_FG == value)
                    return;
                SetProperty(ref _DCoreExpireAt_FG, value);
            }
        }


        /// <summary>
        /// Status text for the expiry value, empty by default and set independently of the brushes
        /// above.
        /// </summary>
        private string _DCoreExpireAt_Status = "";

        public string DCoreExpireAt_Status
        {
            get { return _DCoreExpireAt_Status; }
            set
            {
                if (_DCoreExpireAt_Status == value)
                    return;
                SetProperty(ref _DCoreExpireAt_Status, value);
            }
        }
    }
}
