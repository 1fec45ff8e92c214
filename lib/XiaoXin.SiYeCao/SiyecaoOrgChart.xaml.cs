/*
 * A user control whose tree shows the one static org chart view model; it relays the tree's
 * selection changes to outside subscribers and lets callers deselect the chosen node.
 */
using System.Windows.Controls;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.SiYeCao
{
    /// <summary>
    /// The org chart; a selection is reported with the tree as sender.
    /// </summary>
    public partial class SiyecaoOrgChart : UserControl
    {
        public event SelectionChangedEventHandler UserTreeSelectionChanged;

        public SiyecaoOrgChart()
        {
            InitializeComponent();
            DataContext = SiyecaoOrgChartViewModel.OrgChart;
        }

        private void Tree_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (UserTreeSelectionChanged != null)
            {
                UserTreeSelectionChanged(tree, e);
            }
        }

        public void ClearSelected()
        {
            // Only a SiYeCaoOrgItemViewModel can be deselected; with nothing selected, or an item
            // of another type, nothing happens.
            SiYeCaoOrgItemViewModel item = tree.SelectedItem as SiYeCaoOrgItemViewModel;
            if (item != null)
            {
                item.IsSelected = false;
            }
        }
    }
}
