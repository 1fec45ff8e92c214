/*
 * Raises an app item click when the left button is both pressed and released on the image. The
 * click is suppressed when the pointer entered the image with the button already held, as happens
 * during a drag.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;


/// <summary>
/// DragItem.xaml 的交互逻辑
/// </summary>
namespace MeldeVel.Work.DragView
{
    public partial class DragItem : UserControl
    {
        /// <summary>
        /// Set when the pointer enters with the left button held, and reset either by a press on
        /// the image or by an entry without the button held.
        /// </summary>
        bool bCanClick = false;
        public DragItem()
        {
            InitializeComponent();
        }

        private void Image_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Image img = sender as Image;

            if (img != null)
            {
                if (!bCanClick)
                {
                    AppItemModel apm = img.DataContext as AppItemModel;
                    // The click is routed to the grandparent view model only when both the item
                    // and that view model are present.
                    if ((apm != null) && (apm.ParentVM.ParentVM != null))
                    {
                        apm.ParentVM.ParentVM.AppItemClick(apm);
                    }    
                }
            }
        }



        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                bCanClick = true;
                return;
            }
            bCanClick = false;
        }

        private void Image_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            bCanClick = false;
        }
    }
}
