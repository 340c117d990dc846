using System.Windows;
using System.Windows.Controls;
using WidgetsContainer.ViewModels;

namespace WidgetsContainer
{
    /// <summary>
    /// The signed-in member and the expiry of the core's licence, shown in the host window's
    /// button strip (the container places the one instance, self).
    /// </summary>
    public partial class UserInfoView : UserControl
    {
        public static UserInfoView self;
        public UserInfoViewModel viewModel { get; } = new UserInfoViewModel();

        public UserInfoView()
        {
            InitializeComponent();
            DataContext = viewModel;
            self = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            viewModel.MemberID = TCoreAPI.Member.MemberID ?? "";
        }
    }
}
