/*
 * Holds small windows and the base of the conversation views. ImageViewWindow keeps the open
 * picture window in a static field, so one call can close it. HuihuaViewBase reads its
 * conversation item from DataContext and marks that chat active while it is loaded. AddFriends
 * keeps at most one friend-request window through two static fields, which its Closed handler
 * resets.
 */
using System.Windows;
using System.Windows.Controls;
using XiaoXin.Core.Data;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.Contacts
{
    /// <summary>
    /// The window that shows a picture of a conversation at full size; one at a time.
    /// </summary>
    public class ImageViewWindow : Window
    {
        /// <summary>
        /// Set by whatever opens the window. CloseImageView clears it after closing, so a second
        /// call does nothing.
        /// </summary>
        public static ImageViewWindow Current;

        public static void CloseImageView()
        {
            if (Current != null)
            {
                Current.Close();
                Current = null;
            }
        }
    }

    /// <summary>
    /// The base of the two conversation views: a conversation over its item's ChartVM.
    /// </summary>
    public class HuihuaViewBase : UserControl
    {
        public Window Owner { get; set; }

        /// <summary>
        /// Null when DataContext is not a conversation item, so it must be set before the methods
        /// below run.
        /// </summary>
        private SiYeCaoOrgItemViewModel Item
        {
            get { return DataContext as SiYeCaoOrgItemViewModel; }
        }

        /// <summary>
        /// The conversation is on screen: its messages count as read.
        /// </summary>
        public void UserControlLoaded()
        {
            // The hosting window can be found only once the control is in the visual tree, which
            // is why Owner is set on load and not in the constructor.
            Owner = Window.GetWindow(this);
            Item.ChartVM.IsActive = true;
            Item.UnReadCount = 0;
        }

        public void UserControlUnloaded()
        {
            Item.ChartVM.IsActive = false;
        }

        protected void Send_Click(object sender, RoutedEventArgs e)
        {
            Item.ChartVM.Send();
        }

        protected void History_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new history window, which the factory keeps in its list until
            // that window closes.
            XiaoXin.Contacts.ViewModel.ChartHistroyFactoryForSiYeCao.OpenHistory(Item);
        }
    }
}

namespace XiaoXin.Contacts.SearchFriendAndGroup.View
{
    /// <summary>
    /// Sends a friend request to a user id; one window at a time.
    /// </summary>
    public class AddFriends : Window
    {
        public static bool Isopen;
        public static AddFriends AddFriendsWindow;

        private readonly TextBox txtUid = new TextBox();
        private readonly TextBox txtRemark = new TextBox();
        private readonly TextBlock txtResult = new TextBlock();

        public AddFriends()
        {
            Title = "添加好友";
            Width = 280;
            Height = 220;
            Button send = new Button { Content = "发送好友请求", Margin = new Thickness(0, 8, 0, 0) };
            send.Click += (s, e) =>
            {
                HttpResult result;
                // The uid is trimmed and the remark sent as typed. On failure, the message text
                // from the result is shown.
                txtResult.Text = new SiYeCaoFriendProxy().AddFriend(txtUid.Text.Trim(), txtRemark.Text, out result) ? "已发送" : result.msg;
            };
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "用户ID" });
            panel.Children.Add(txtUid);
            panel.Children.Add(new TextBlock { Text = "附言" });
            panel.Children.Add(txtRemark);
            panel.Children.Add(send);
            panel.Children.Add(txtResult);
            Content = panel;
            // Resetting both fields on close lets Open build a new window next time.
            Closed += (s, e) =>
            {
                Isopen = false;
                AddFriendsWindow = null;
            };
        }

        public static void Open()
        {
            // Isopen and AddFriendsWindow are set together, so while a window is open, Open only
            // brings it to the front.
            if (!Isopen)
            {
                AddFriendsWindow = new AddFriends();
                Isopen = true;
                AddFriendsWindow.Show();
            }
            AddFriendsWindow.Activate();
        }
    }
}
