/*
 * Code-behind for one contact node. Clicking its text sends a message that opens the conversation
 * or the info view for the node's SiYeCaoOrgItemViewModel, and its image asks that model to load
 * the header picture both when loaded and whenever its DataContext changes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using XiaoXin.Core.XMessage;
using XiaoXin.Core;
using XiaoXin.Core.SiYeCao;

namespace MeldeVel.Lianxiren
{
    /// <summary>
    /// Interaction logic for OrgNodeView.xaml
    /// </summary>
    public partial class OrgNodeView : UserControl
    {
        public OrgNodeView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Nothing is sent unless the text's DataContext is a SiYeCaoOrgItemViewModel.
        /// </summary>
        private void txtChart_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            SiYeCaoOrgItemViewModel item = tb.DataContext as SiYeCaoOrgItemViewModel;
            if (item != null)
            {
                XMessageManager.MessageMnger.SendMsg_OpenChartView(item);
            }

        }

        private void txtGetInfo_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TextBlock tb = sender as TextBlock;
            SiYeCaoOrgItemViewModel item = tb.DataContext as SiYeCaoOrgItemViewModel;
            if (item != null)
            {
                XMessageManager.MessageMnger.SendMsg_OpenInfoView(item);
            }

        }

        /// <summary>
        /// WPF keeps the template when another contact is shown, so the picture is loaded each
        /// time the image's contact changes, not only when it is first loaded.
        /// </summary>
        private void Image_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            Image_Loaded(sender, null);
        }

        /// <summary>
        /// Also called from Image_DataContextChanged with null event arguments; only sender is
        /// used.
        /// </summary>
        private void Image_Loaded(object sender, RoutedEventArgs e)
        {
            Image img = sender as Image;
            if (img != null)
            {
                SiYeCaoOrgItemViewModel item = img.DataContext as SiYeCaoOrgItemViewModel;
                if (item != null)
                {
                    item.LoadHeader();
                }
            }
        }
    }
}
