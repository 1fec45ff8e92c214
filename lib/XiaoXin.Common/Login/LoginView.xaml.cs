/*
 * Code-behind of the sign-in view. It owns its LoginViewModel, copies the password into it on each
 * change, starts Login from the button, and sends the value 2 with ChangeMainView when the school
 * list is clicked.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XiaoXin.Core.XMessage;
using XiaoXin.Login.ViewModel;

namespace XiaoXin.Login.View
{
    public partial class LoginView : UserControl
    {
        private readonly LoginViewModel vm = new LoginViewModel();

        public LoginView()
        {
            InitializeComponent();
            DataContext = vm;
        }

        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // PasswordBox.Password is not a dependency property, so it cannot be bound and is
            // copied here instead.
            vm.Password = ((PasswordBox)sender).Password;
        }

        private void Login_Click(object sender, RoutedEventArgs e)
        {
            vm.Login();
        }

        private void SchoolList_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            XMessageManager.MessageMnger.XSend<int>(2, XMessageType.ChangeMainView);
        }
    }
}
