/*
 * Code-behind of the recent list. It binds to the shared CurrentContactViewModel and turns list
 * events into its own events for the hosting window. A selection change is passed on with
 * recentList as sender, a double click on an entry raises RecentListItemClick with that entry, and
 * the remove button drops its entry through the view model.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using XiaoXin.Contacts.ViewModel;

namespace XiaoXin.Contacts
{
    /// <summary>
    /// The recent list. Its selection is reported with the list as sender; a double click reports
    /// the entry itself.
    /// </summary>
    public partial class CurrentContactView : UserControl
    {
        public event Action<CheckeMsgModel> RecentListItemClick;
        public event SelectionChangedEventHandler RecentListSelectionChanged;

        public CurrentContactView()
        {
            InitializeComponent();
            DataContext = CurrentContactViewModel.CurrentContactVM;
        }

        private void RecentList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (RecentListSelectionChanged != null)
            {
                // Handlers always get recentList as sender, whatever element raised the event.
                RecentListSelectionChanged(recentList, e);
            }
        }

        private void RecentList_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            CheckeMsgModel model = recentList.SelectedItem as CheckeMsgModel;
            if (model != null && RecentListItemClick != null)
            {
                RecentListItemClick(model);
            }
        }

        private void Remove_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            CurrentContactViewModel.CurrentContactVM.Remove((CheckeMsgModel)((FrameworkElement)sender).DataContext);
            // Marking the event handled stops the click from going on to the list item under the
            // button.
            e.Handled = true;
        }
    }
}
