/*
 * Code-behind for a collapsible group panel. Its header toggles the group's item list and arrow
 * image and stores the state in the bound AppTypeModel. A click on the header border walks up the
 * visual tree to the enclosing named Grid to find the list, and down into the border to find the
 * arrow Image. The current arrow picture decides whether to collapse or expand. Loaded applies the
 * stored IsExpand to the named arrow and list, so view and model start out matching.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Effects;
namespace MeldeVel.Work.DragView
{
    /// <summary>
    /// ItemPanel.xaml 的交互逻辑
    /// </summary>
    public partial class ItemPanel : UserControl
    {
        public ItemPanel()
        {
            InitializeComponent();            
        }

        //展开收起，点击事件

        //向上寻找父节点,Grid->ItemsControl
        private DependencyObject VisualUpwardSearch<T>(DependencyObject source)
        {
            // Matches only an ancestor whose exact type is T, not a subclass, and whose Name is
            // "grdallapptype". If there is none, the walk ends with source null and null is
            // returned.
            while ((source = VisualTreeHelper.GetParent(source)) != null)
            {
                if (source.GetType() == typeof(T) && (source as FrameworkElement).Name == "grdallapptype")
                {
                    break;
                }
            }
            // From the matched Grid, the first direct child that is an ItemsControl (subclasses
            // included) is returned. If there is none, the Grid itself is returned and the
            // caller's cast to ItemsControl yields null.
            Grid grd = source as Grid;
            if (grd != null && grd.Children != null)
            {
                foreach (var grdunit in grd.Children)
                {
                    if (grdunit is ItemsControl)
                    { 
                        source = grdunit as ItemsControl; 
                        break;
                    }
                }
            } 
            return source;
        }
        //向下寻找子节点,Border->Grid,Image
        private DependencyObject VisualDownwardSearch<T>(DependencyObject source)
        {
            // Looks only at the border's direct Grid child and returns its first Image. When there
            // is none, the border itself is returned, which the caller's cast turns into null.
            Border bd = source as Border;
            Grid child = bd.Child as Grid;
            if (child != null && child.Children != null)
            {
                foreach (var grdunit in child.Children)
                {
                    if (grdunit is Image)
                    {
                        source = grdunit as Image;
                        break;
                    }
                }
            }
            return source;
        }

        private void bdHeader_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var border = sender as Border;
             
            var itemCtrl = VisualUpwardSearch<Grid>(border) as ItemsControl;
            var img = VisualDownwardSearch<Grid>(border) as Image;

            // Both lookups must succeed and DataContext must be an AppTypeModel; otherwise the
            // click changes nothing and nothing is saved.
            if (itemCtrl != null && img != null)
            { 
                var model = DataContext as AppTypeModel;
                if (model != null)
                { 
                    var bitmap = img.Source as BitmapImage; 
                    // The arrow picture is the state: the down arrow means expanded, so the click
                    // collapses. Any other picture, including a source that is not a BitmapImage,
                    // leads to expanding.
                    if (bitmap != null && bitmap.UriSource.ToString() == "/XiaoXin.Common;component/CustomResources/Arrow/bottomArrow_1.png")//点击展开
                    {
                        BitmapImage bitbmp = new BitmapImage(); 
                         
                        bitbmp.BeginInit();
                        bitbmp.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/Arrow/upArrow_1.png", UriKind.RelativeOrAbsolute); 
                        bitbmp.EndInit();
                        img.Width = 10;
                        img.Height = 5;
                        img.Source = bitbmp;
                         
                        itemCtrl.Visibility = System.Windows.Visibility.Collapsed;
                        model.IsExpand = false; 
                    }
                    else
                    {
                        BitmapImage bitbmp = new BitmapImage();                        
                        bitbmp.BeginInit();
                        bitbmp.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/Arrow/bottomArrow_1.png", UriKind.RelativeOrAbsolute);
                        bitbmp.EndInit(); 
                        img.Width = 10;
                        img.Height = 5;
                        img.Source = bitbmp;
                         
                        itemCtrl.Visibility = System.Windows.Visibility.Visible;
                        model.IsExpand = true; 
                    }
                    // Both branches reach this save through the model's parent view model, so
                    // every toggle that passes the checks above is persisted.
                    model.ParentVM.SaveMyAppList(); 
                }
            }
        }

        //添加展开收起箭头图标
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        { 
            var model = DataContext as AppTypeModel;
            if (model != null)
            {
                // Uses the same pairing as the click handler: IsExpand true shows the down arrow
                // with the list visible, and false shows the up arrow with the list collapsed.
                if (model.IsExpand)
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/Arrow/bottomArrow_1.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    imgExpander.Width = 10;
                    imgExpander.Height = 5;
                    imgExpander.Source = bitbmp;
                    itemsctrl.Visibility = System.Windows.Visibility.Visible;
                }
                else
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;component/CustomResources/Arrow/upArrow_1.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    imgExpander.Width = 10;
                    imgExpander.Height = 5;
                    imgExpander.Source = bitbmp;
                    itemsctrl.Visibility = System.Windows.Visibility.Collapsed;
                }
            }
        }
         
    }
}
