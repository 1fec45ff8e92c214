/*
 * Shows the shared SchoolListViewModel's schools, and clicking one makes it the current school
 * through SelectSchool.
 */
using System.Windows.Controls;
using XiaoXin.Login.ViewModel;

namespace XiaoXin.Login.View
{
    public partial class SchoolListView : UserControl
    {
        public SchoolListView()
        {
            InitializeComponent();
            DataContext = SchoolListViewModel.SchoolVM;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SchoolModel school = ((ListBox)sender).SelectedItem as SchoolModel;
            // Clearing the selection lets the same school be clicked again. It also raises this
            // handler once more, and this check stops that second call.
            if (school != null)
            {
                SchoolListViewModel.SchoolVM.SelectSchool(school);
                ((ListBox)sender).SelectedItem = null;
            }
        }
    }
}
