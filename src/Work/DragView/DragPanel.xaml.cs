/*
 * Hosts the my-app item list and switches its item template among a normal, an edit and a Dx
 * variant looked up from resources. On load, it hands its root grid and scroll viewer to the
 * MoreAppViewModel in its DataContext.
 */
using System.Windows;
using System.Windows.Controls;


namespace MeldeVel.Work.DragView
{
    public partial class DragPanel : UserControl
    {
        public MoreAppViewModel vm;
        public DragPanel()
        {
            InitializeComponent();
        }

        #region 模板转换
        public void ChangeTemplate(bool isEdit)
        {
            if (isEdit)
            {
                // If the named resource is missing or is not a DataTemplate, the current template
                // stays unchanged; the same holds for each lookup below.
                if (this.TryFindResource("dtMyAppTypeEdit") is DataTemplate)
                {
                    itemsctrlMyApp.ItemTemplate = this.TryFindResource("dtMyAppTypeEdit") as DataTemplate;
                }
            }
            else
            {
                if (this.TryFindResource("dtMyAppType") is DataTemplate)
                {
                    itemsctrlMyApp.ItemTemplate = this.TryFindResource("dtMyAppType") as DataTemplate;
                }
            }
            return;
        }

        public void ChangeTemplateDx()
        {
            if (this.TryFindResource("dtMyAppTypeDx") is DataTemplate)
            {
                itemsctrlMyApp.ItemTemplate = this.TryFindResource("dtMyAppTypeDx") as DataTemplate;
            }
            return;
        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // vm stays null when the DataContext is not a MoreAppViewModel at load time, and in
            // that case nothing is handed over.
            vm = this.DataContext as MoreAppViewModel;
            if (vm != null)
            {
                vm.PanelRoot = this.griRootPanel;
                vm.ScvRootScroll = this.scvRootScroll;
            }
        }
    }
}
