/*
 * Shows one of four page areas according to MainViewModel's CurrentControlPage, set from a page
 * button's Tag or forced to the message page by an OpenChartView message. It also hands the
 * embedded browser page to MoreAppViewModel, toggles the app page's edit template, starts quick
 * links and broadcasts a user change.
 */
using System;
using System.Windows;
using MeldeVel.ViewModel;
using MeldeVel.Work;
using XiaoXin.Core;
using XiaoXin.Core.XMessage;
using XiaoXin.QuickLink.ViewModel;

namespace MeldeVel.View
{
    /// <summary>
    /// The main window: sign-in, school list and main view by MainViewModel.MainViewType; in the
    /// main view the page that CurrentControlPage names.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // AppItemClick uses this page's parent for web apps, so the reference has to be set
            // before any app item is clicked.
            MoreAppViewModel.MoreApp.WebPage = cefPage;
            XMessageManager.MessageMnger.XRegister<object>(this, XMessageType.OpenChartView, o =>
            {
                MainViewModel.MainVM.CurrentControlPage = MainViewModel.ControlPageType.MessagePage;
                ShowPage();
            });
        }

        private void ShowPage()
        {
            MainViewModel.ControlPageType page = MainViewModel.MainVM.CurrentControlPage;
            // At most one area shows; a page value matching none of the four collapses all of
            // them.
            messagePage.Visibility = page == MainViewModel.ControlPageType.MessagePage ? Visibility.Visible : Visibility.Collapsed;
            contactPage.Visibility = page == MainViewModel.ControlPageType.ContactPage ? Visibility.Visible : Visibility.Collapsed;
            appPage.Visibility = page == MainViewModel.ControlPageType.AppPage ? Visibility.Visible : Visibility.Collapsed;
            grdCef.Visibility = page == MainViewModel.ControlPageType.CefPage ? Visibility.Visible : Visibility.Collapsed;
        }

        private void Page_Click(object sender, RoutedEventArgs e)
        {
            // The Tag must be a string equal to a ControlPageType name, for example "AppPage"; any
            // other text makes Enum.Parse throw, and a non-string Tag fails the cast.
            MainViewModel.MainVM.CurrentControlPage = (MainViewModel.ControlPageType)Enum.Parse(typeof(MainViewModel.ControlPageType), (string)((FrameworkElement)sender).Tag);
            ShowPage();
        }

        /// <summary>
        /// Leaving the edit mode saves the edited categories.
        /// </summary>
        private void Edit_Changed(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so a null state counts as not editing and also triggers a
            // save.
            appPage.ChangeTemplate(tglEdit.IsChecked == true);
            if (tglEdit.IsChecked != true)
            {
                MoreAppViewModel.MoreApp.SaveMyAppList();
            }
        }

        private void QuickLink_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            QuickLinkItem link = (QuickLinkItem)((FrameworkElement)sender).DataContext;
            System.Diagnostics.Process.Start(ServiceUtils.getAuthenticationSecurity(new[] { link.name, link.url }));
        }

        private void SwitchUser_Click(object sender, RoutedEventArgs e)
        {
            XMessageManager.MessageMnger.XSend<object>(null, XMessageType.ChangedUser);
        }
    }
}
