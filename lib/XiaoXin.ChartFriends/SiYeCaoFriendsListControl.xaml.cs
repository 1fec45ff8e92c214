/*
 * A WPF control that binds to the shared friends list and passes the tree's selection changes on.
 * It can also unselect the current friend and open the add-friend window.
 */
using System.Windows;
using System.Windows.Controls;
using XiaoXin.ChartFriends.ViewModel;
using XiaoXin.Contacts.SearchFriendAndGroup.View;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.ChartFriends
{
    /// <summary>
    /// The friends; a selection is reported with the tree as sender.
    /// </summary>
    public partial class SiYeCaoFriendsListControl : UserControl
    {
        public event SelectionChangedEventHandler FriendTreeSelectionChanged;

        public SiYeCaoFriendsListControl()
        {
            InitializeComponent();
            // This is the single static instance, so every copy of this control shows the same
            // Friends collection.
            DataContext = SiYeFriendViewModel.FriendsViewModel;
        }

        private void Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (FriendTreeSelectionChanged != null)
            {
                FriendTreeSelectionChanged(tree, e);
            }
        }

        public void ClearSelected()
        {
            // When nothing is selected or the item is another type, the cast gives null and
            // nothing changes.
            SiYeCaoOrgItemViewModel item = tree.SelectedItem as SiYeCaoOrgItemViewModel;
            if (item != null)
            {
                item.IsSelected = false;
            }
        }

        private void AddFriend_Click(object sender, RoutedEventArgs e)
        {
            AddFriends.Open();
        }
    }
}
