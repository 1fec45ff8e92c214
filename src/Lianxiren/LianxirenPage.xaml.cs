/*
 * Contacts page that switches between an org tree (siyecao), a friend tree (friend) and a group
 * list (sgroup), and hands whatever item is picked to a LianxirenViewModel. Selection events from
 * the three views, plus UpdateContactInfoEditStateMessage messages, all end in InitData on the
 * model held as DataContext. Clicking one of three tab Grids shows its view, collapses the other
 * two, restyles text, icon and underline, and clears the hidden views' selections. Hover handlers
 * preview the same styling on inactive tabs. Which tab is active is read back from the visibility
 * of its underline or view, not kept in a field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GalaSoft.MvvmLight;

using XiaoXin.Core.SiYeCao;

using XiaoXin.Core.XMessage;
using System.Windows.Ink;
namespace MeldeVel.Lianxiren
{
    /// <summary>
    /// LianxirenPage.xaml 的交互逻辑
    /// </summary>
    public partial class LianxirenPage : UserControl
    {
        public LianxirenPage()
        {
            // InitializeComponent creates siyecao, friend and sgroup from the XAML, so it has to
            // run before the event subscriptions below, which dereference them.
            InitializeComponent();
            this.siyecao.UserTreeSelectionChanged += siyecao_UserTreeSelectionChanged;
            this.friend.FriendTreeSelectionChanged += friend_FriendTreeSelectionChanged;
            this.sgroup.GroupListSelectionChanged += sgroup_GroupListSelectionChanged;
            
            // Every handler below casts DataContext back to LianxirenViewModel, so this object
            // must stay the page's DataContext; with another type the cast yields null and the
            // InitData calls would fail.
            this.DataContext = new LianxirenViewModel();

            // Routes UpdateContactInfoEditStateMessage messages carrying a SiYeCaoOrgItemViewModel
            // to OpenInfoView, with this page as recipient, so an item can reach the model without
            // any selection in the three views.
            XiaoXin.Core.XMessage.XMessageManager.MessageMnger.XRegister<XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel>(this, XiaoXin.Core.XMessage.XMessageType.UpdateContactInfoEditStateMessage, OpenInfoView);
        }

        /// <summary>
        /// Group list selection: the sender is expected to be the RadListBox, and its SelectedItem
        /// is cast to SiYeCaoOrgItemViewModel; when nothing is selected or the item is another
        /// type, null is what reaches InitData.
        /// </summary>
        void sgroup_GroupListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            LianxirenViewModel model = this.DataContext as LianxirenViewModel;
            Telerik.Windows.Controls.RadListBox listbox = sender as Telerik.Windows.Controls.RadListBox;

            XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel item = listbox.SelectedItem as XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel;
             
            model.InitData(item);
        }      

        //双击好友节点
        void friend_FriendTreeSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Friend tree selection follows the same path, passing the RadTreeView's SelectedItem
            // to InitData, null included.
            LianxirenViewModel model = this.DataContext as LianxirenViewModel;
            Telerik.Windows.Controls.RadTreeView radtree = sender as Telerik.Windows.Controls.RadTreeView;

            XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel item = radtree.SelectedItem as XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel;
             
            model.InitData(item);
        }

        /// <summary>
        /// Org tree selection, same pattern; whichever of the three views or the message fired last
        /// decides what the model shows.
        /// </summary>
        void siyecao_UserTreeSelectionChanged(object sender, SelectionChangedEventArgs e)
        { 
            LianxirenViewModel model = this.DataContext as LianxirenViewModel;
            Telerik.Windows.Controls.RadTreeView radtree = sender as Telerik.Windows.Controls.RadTreeView;

            XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel item = radtree.SelectedItem as XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel;
             
            model.InitData(item);
        }

        

        //用于接收消息UpdateContactInfoEditStateMessage打开用户资料页面
        void OpenInfoView(XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel itemvm)
        { 
            // Message path into the same InitData used by the selection handlers; itemvm is passed
            // through unchanged.
            LianxirenViewModel model = this.DataContext as LianxirenViewModel; 
            model.InitData(itemvm); 
        }

        private void orgNodelView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void userInfo_Loaded(object sender, RoutedEventArgs e)
        {
             
        } 

        /// <summary>
        /// One handler serves all three tab Grids and picks its branch by the sender's Name. The
        /// sender must be a Grid, and a Grid named anything other than bdOrgChart, bdFriend or
        /// bdGroup changes nothing. Each branch sets the same properties, so adding a tab means
        /// extending every branch and the hover handlers.
        /// </summary>
        private void txtOrgChart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Grid grd = sender as Grid;
            if (grd.Name == "bdOrgChart")
            {
                // Clicking the tab that is already active returns at once. This branch tests the
                // underline rect while the other two test their views; both are set together
                // below, so the checks agree.
                if (this.rectOrgChart.Visibility == Visibility.Visible)
                    return;

                // Active tab text gets #FF478DE4 and the other two #ff333333, the same pair the
                // hover handlers switch between.
                this.txtOrgChart.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));
                this.txtFriend.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
                this.txtGroup.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));

                // The active tab loads the _h icon and the others the plain one. UriSource is set
                // between BeginInit and EndInit because a BitmapImage only accepts its source
                // inside that init block.
                BitmapImage bi1 = new BitmapImage();
                bi1.BeginInit();
                bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/组织_h.png", UriKind.RelativeOrAbsolute);
                bi1.EndInit();

                this.imgOrgChart.Source = bi1;

                BitmapImage bi2 = new BitmapImage();
                bi2.BeginInit();
                bi2.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/好友.png", UriKind.RelativeOrAbsolute);
                bi2.EndInit();

                this.imgFriend.Source = bi2;

                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/群组.png", UriKind.RelativeOrAbsolute);
                bi3.EndInit();

                this.imgGroup.Source = bi3;

                // Underlines use Hidden rather than Collapsed, so the tab strip keeps its layout
                // whichever tab is marked.
                this.rectOrgChart.Visibility = Visibility.Visible;
                this.rectFriend.Visibility = Visibility.Hidden;
                this.rectGroup.Visibility = Visibility.Hidden;

                // Exactly one view is Visible and the other two are Collapsed, taking no space;
                // the click and hover checks read these values as the active-tab state.
                this.siyecao.Visibility = Visibility.Visible;
                this.friend.Visibility = Visibility.Collapsed;
                this.sgroup.Visibility = Visibility.Collapsed;

                // ClearSelected is called only on the two views being hidden; the shown view keeps
                // its selection.
                this.friend.ClearSelected();
                this.sgroup.ClearSelected();
            }
            else if (grd.Name == "bdFriend")
            {
                // Friend branch: returns if the friend tree is already shown, otherwise mirrors
                // the org branch with Friend as the active tab.
                if (this.friend.Visibility == Visibility.Visible)
                    return;

                this.txtOrgChart.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
                this.txtFriend.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));
                this.txtGroup.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));

                BitmapImage bi1 = new BitmapImage();
                bi1.BeginInit();
                bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/组织.png", UriKind.RelativeOrAbsolute);
                bi1.EndInit();

                this.imgOrgChart.Source = bi1;

                BitmapImage bi2 = new BitmapImage();
                bi2.BeginInit();
                bi2.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/好友_h.png", UriKind.RelativeOrAbsolute);
                bi2.EndInit();

                this.imgFriend.Source = bi2;

                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/群组.png", UriKind.RelativeOrAbsolute);
                bi3.EndInit();

                this.imgGroup.Source = bi3;

                this.rectOrgChart.Visibility = Visibility.Hidden;
                this.rectFriend.Visibility = Visibility.Visible;
                this.rectGroup.Visibility = Visibility.Hidden;

                // Shows only the friend tree; siyecao and sgroup are collapsed and their
                // selections cleared below.
                this.siyecao.Visibility = Visibility.Collapsed;
                this.friend.Visibility = Visibility.Visible;
                this.sgroup.Visibility = Visibility.Collapsed;

                this.siyecao.ClearSelected();
                this.sgroup.ClearSelected();
            }
            else if (grd.Name == "bdGroup")
            {
                // Group branch: same steps with the group list made active and 群组_h.png as the
                // highlighted icon.
                if (this.sgroup.Visibility == Visibility.Visible)
                    return;

                this.txtOrgChart.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
                this.txtFriend.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
                this.txtGroup.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));

                BitmapImage bi1 = new BitmapImage();
                bi1.BeginInit();
                bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/组织.png", UriKind.RelativeOrAbsolute);
                bi1.EndInit();

                this.imgOrgChart.Source = bi1;

                BitmapImage bi2 = new BitmapImage();
                bi2.BeginInit();
                bi2.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/好友.png", UriKind.RelativeOrAbsolute);
                bi2.EndInit();

                this.imgFriend.Source = bi2;

                BitmapImage bi3 = new BitmapImage();
                bi3.BeginInit();
                bi3.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/群组_h.png", UriKind.RelativeOrAbsolute);
                bi3.EndInit();

                this.imgGroup.Source = bi3;

                this.rectOrgChart.Visibility = Visibility.Hidden;
                this.rectFriend.Visibility = Visibility.Hidden;
                this.rectGroup.Visibility = Visibility.Visible;

                this.siyecao.Visibility = Visibility.Collapsed;
                this.friend.Visibility = Visibility.Collapsed;
                this.sgroup.Visibility = Visibility.Visible;

                // The org tree and friend tree lose their selections; sgroup keeps its own.
                this.siyecao.ClearSelected();
                this.friend.ClearSelected();
            }
        }

        /// <summary>
        /// Hover preview for the org tab. Example: with Friend active, entering the org tab shows
        /// 组织_h.png and blue text, and leaving restores 组织.png and grey. If the org tab is itself
        /// active the handler returns, so the click's highlight is left alone.
        /// </summary>
        private void bdOrgChart_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.rectOrgChart.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/组织_h.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();

            this.imgOrgChart.Source = bi1;
            this.txtOrgChart.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));
        }

        /// <summary>
        /// Undoes the org hover preview; the same early return keeps MouseLeave from greying out
        /// the active tab.
        /// </summary>
        private void bdOrgChart_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.rectOrgChart.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/组织.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();
            this.txtOrgChart.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
            this.imgOrgChart.Source = bi1;
        }

        /// <summary>
        /// Friend hover preview, skipped when the friend tree is the visible view.
        /// </summary>
        private void bdFriend_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.friend.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/好友_h.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();

            this.imgFriend.Source = bi1;
            this.txtFriend.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));
        }

        /// <summary>
        /// Restores the plain friend icon and grey text unless the friend tab is active.
        /// </summary>
        private void bdFriend_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.friend.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/好友.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();
            this.txtFriend.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
            this.imgFriend.Source = bi1;
        }

        /// <summary>
        /// Group hover preview; the active check reads sgroup's visibility, as the click handler's
        /// group branch does.
        /// </summary>
        private void bdGroup_MouseEnter(object sender, MouseEventArgs e)
        {
            if (this.sgroup.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/群组_h.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();

            this.imgGroup.Source = bi1;
            this.txtGroup.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FF478DE4"));
        }

        /// <summary>
        /// Restores the plain group icon and grey text unless the group list is shown.
        /// </summary>
        private void bdGroup_MouseLeave(object sender, MouseEventArgs e)
        {
            if (this.sgroup.Visibility == Visibility.Visible)
                return;

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/lianxiren/群组.png", UriKind.RelativeOrAbsolute);
            bi1.EndInit();
            this.txtGroup.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff333333"));
            this.imgGroup.Source = bi1;
        }
    }
}
