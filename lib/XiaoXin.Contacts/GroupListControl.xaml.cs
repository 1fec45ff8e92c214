/*
 * Shows the shared GroupListViewModel's groups and passes selection changes on with groupList as
 * sender. ClearSelected lets the host drop the selection, which raises that event once more with
 * nothing selected.
 */
using System.Windows.Controls;
using XiaoXin.Contacts.ViewModel;

namespace XiaoXin.Contacts
{
    /// <summary>
    /// The user's groups; a selection is reported with the list as sender.
    /// </summary>
    public partial class GroupListControl : UserControl
    {
        public event SelectionChangedEventHandler GroupListSelectionChanged;

        public GroupListControl()
        {
            InitializeComponent();
            DataContext = GroupListViewModel.GroupList;
        }

        private void GroupList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (GroupListSelectionChanged != null)
            {
                GroupListSelectionChanged(groupList, e);
            }
        }

        public void ClearSelected()
        {
            groupList.SelectedItem = null;
        }
    }
}
