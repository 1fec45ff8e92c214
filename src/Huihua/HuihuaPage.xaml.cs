/*
 * Hosts the conversation area: a recent-contacts list beside either a panel of conversation views
 * or an embedded web browser. Choosing an entry in the list calls InitData on the HuihuaViewModel
 * and then SelectContent. SelectContent hides every cached view in HuiHuaItems and shows the one
 * bound to the current model, or creates and caches a new one. Views are added to both HuiHuaItems
 * and contentView.Children and removed from both together. Messages registered in the constructor
 * close conversations that were refreshed or whose contact is gone, always through the Dispatcher,
 * and the browser exposes a script object whose calls open links through ServiceUtils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using MeldeVel.Huihua;
using XiaoXin.Core.XMessage;
using System.Threading;
using System.Windows.Threading;
using Microsoft.Win32;
using XiaoXin.Core;
using Awesomium.Core;
using Telerik.Windows.Controls;
using XiaoXin.Contacts;
using XiaoXin.Core.Helpers;
using System.Windows.Automation.Peers;
using System.Drawing;
using System.Windows.Automation.Provider;
using GalaSoft.MvvmLight.Messaging;
using XiaoXin.Core.SiYeCao;

namespace MeldeVel.Huihua
{
    /// <summary>
    /// Interaction logic for HuihuaPage.xaml
    /// </summary>
    public partial class HuihuaPage : UserControl
    {
        /// <summary>
        /// Cache of the conversation views created so far. Each entry's DataContext is the model it
        /// was built for, which is how SelectContent and RemoveRecentlyContactMethod find it again.
        /// It is cleared together with contentView when the page unloads.
        /// </summary>
        public List<object> HuiHuaItems = new List<object>();
        /// <summary>
        /// Also set as DataContext in the constructor. The list handlers read DataContext back into
        /// a local of the same name, so both refer to one object unless DataContext is replaced.
        /// </summary>
        HuihuaViewModel vm = null;
        /// <summary>
        /// Worker started by SyncChartRecord; only the latest one is kept here.
        /// </summary>
        private Thread syncTh;
        public HuihuaPage()
        {
            InitializeComponent();
            recentList.RecentListItemClick += new Action<XiaoXin.Contacts.ViewModel.CheckeMsgModel>(recentList_RecentListItemClick);
            recentList.RecentListSelectionChanged += new SelectionChangedEventHandler(recentList_RecentListSelectionChanged);
            // A refresh message removes the view bound to the sent item, and the other message
            // starts a check of all open conversations against the known users.
            XMessageManager.MessageMnger.XRegister<object>(this, XMessageType.RefreshName_Image_SiYeCao, RemoveRecentlyContact);
            XMessageManager.MessageMnger.XRegister<string>(this, XMessageType.BlcakOrwhite_SiYeCao, SyncChartRecord);
            vm = new HuihuaViewModel();
            this.DataContext = vm;
        }

        private void SyncChartRecord(string str)
        {
            // A worker that is still running is aborted first, and any exception from Abort is
            // swallowed, so a new worker always starts.
            if (syncTh != null)
            {
                if (syncTh.IsAlive)
                {
                    try
                    {
                        syncTh.Abort();
                    }
                    catch
                    {
                    }
                }
            }

            syncTh = new Thread(new ThreadStart(SyncChartRecordMethod));
            // A background thread does not keep the process alive when the application exits.
            syncTh.IsBackground = true;
            syncTh.Start();
        }

        /// <summary>
        /// The contact lists changed: conversations whose contact is no longer known are closed.
        /// </summary>
        private void SyncChartRecordMethod()
        {
            // The worker only queues the check onto the UI thread, because HuiHuaItems and
            // contentView belong to that thread.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // ToList takes a snapshot, because RemoveRecentlyContactMethod removes from
                // HuiHuaItems inside this loop and changing a List during its own enumeration
                // throws.
                foreach (UserControl uc in HuiHuaItems.OfType<UserControl>().ToList())
                {
                    SiYeCaoOrgItemViewModel item = uc.DataContext as SiYeCaoOrgItemViewModel;
                    // Only views bound to a SiYeCaoOrgItemViewModel are checked, so a view bound
                    // to another model type is always kept.
                    if (item != null && SiYeCaoUserManager.SiYeCaoMnger.GetUser(item.Jid) == null)
                    {
                        RemoveRecentlyContactMethod(item);
                    }
                }
            }));
        }

        #region 解决删除最近联系人删除后无法发消息的bug
        private void RemoveRecentlyContact(object obj)
        {
            // The message may arrive on any thread, so removal is marshalled to the UI thread.
            Dispatcher.BeginInvoke(new RemoveRecentlyContactDelegate(RemoveRecentlyContactMethod), new object[] { obj });
        }
        private delegate void RemoveRecentlyContactDelegate(object obj);
        /// <summary>
        /// Matches views by reference: the first cached view whose DataContext is the very same
        /// object as the item is removed from the panel and the cache.
        /// </summary>
        private void RemoveRecentlyContactMethod(object e)
        {
            object removeItem = null;
            SiYeCaoOrgItemViewModel chk = e as SiYeCaoOrgItemViewModel;
            UserControl uc;
            foreach (var item in HuiHuaItems)
            {
                uc = item as UserControl;
                if (uc != null && uc.DataContext == chk)
                {
                    if (contentView.Children.Contains(uc))
                    {
                        contentView.Children.Remove(uc);
                    }
                    // Removal from HuiHuaItems waits until after the loop, and break stops at the
                    // first match, so one call removes at most one view.
                    removeItem = item;
                    break;
                }
            }
            if (removeItem != null)
            {
                HuiHuaItems.Remove(removeItem);
            }
        }
        #endregion

        /// <summary>
        /// Runs in two passes over the cache and then, only if nothing matched, creates a view for
        /// vm.CurrentModel.
        /// </summary>
        private void SelectContent()
        {
            if (vm == null)
                return;
            UserControl U;
            
            // First pass hides every cached view and tells person and group views they are
            // unloaded, so at most one view is active afterwards.
            foreach (var item in HuiHuaItems)
            {
                U = item as UserControl;
                
                if (U != null)
                {
                    U.Visibility = Visibility.Hidden;
                    if (U is SiYeCaoPersonHuihuaView)
                    {
                        ((SiYeCaoPersonHuihuaView)U).UserControlUnloaded();
                    }
                    else if (U is SiYeCaoGroupHuihuaView)
                    {
                        ((SiYeCaoGroupHuihuaView)U).UserControlUnloaded();
                    }
                }
            }

            // Second pass reuses a cached view for the current model. It resets the chart page to
            // 0, calls UserControlLoaded and returns, so no second view is created for the same
            // model.
            foreach (var item in HuiHuaItems)
            {
                U = item as UserControl;
                if (U != null && U.DataContext == vm.CurrentModel)
                {
                    U.Visibility = Visibility.Visible;
                    if (U is SiYeCaoPersonHuihuaView)
                    {
                        ((SiYeCaoOrgItemViewModel)vm.CurrentModel).ChartVM.CurrentControlPage = 0;
                        ((SiYeCaoPersonHuihuaView)U).UserControlLoaded();
                    }
                    else if (U is SiYeCaoGroupHuihuaView)
                    {
                        ((SiYeCaoOrgItemViewModel)vm.CurrentModel).ChartVM.CurrentControlPage = 0;
                        ((SiYeCaoGroupHuihuaView)U).UserControlLoaded();
                    }
                    return;
                }
            }

            // No cached view matched. A new view is added to both HuiHuaItems and contentView so
            // the next call finds it, while a MsgCenterViewModel gets no view at all.
            if (vm.CurrentModel is XiaoXin.Contacts.ViewModel.CheckMsgWindowViewModel)
            {
                XiaoXin.Contacts.CheckMsgUserControl csg = new CheckMsgUserControl();
                HuiHuaItems.Add(csg);
                csg.DataContext = vm.CurrentModel;
                contentView.Children.Add(csg);
            }
            else if (vm.CurrentModel is MsgCenterViewModel)
            {

            }
            else if (vm.CurrentModel is SiYeCaoOrgItemViewModel)
            {
                // Only these four Type values get a person view. Any other value, including
                // "forum", creates nothing in this branch.
                if ((vm.CurrentModel as SiYeCaoOrgItemViewModel).Type == "teacher"
                    || (vm.CurrentModel as SiYeCaoOrgItemViewModel).Type == "parent"
                    || (vm.CurrentModel as SiYeCaoOrgItemViewModel).Type == "student"
                    || (vm.CurrentModel as SiYeCaoOrgItemViewModel).Type == "user")
                {
                    SiYeCaoPersonHuihuaView usv = new SiYeCaoPersonHuihuaView();
                    HuiHuaItems.Add(usv);
                    usv.Unloaded += UserChartView_Unloaded;
                    usv.DataContext = vm.CurrentModel;
                    contentView.Children.Add(usv);
                }
            }
            // Checked outside the chain. Since "forum" is not one of the four person types, a
            // model gets at most one new view.
            if (vm.CurrentModel is SiYeCaoOrgItemViewModel && (vm.CurrentModel as SiYeCaoOrgItemViewModel).Type == "forum")
            {
                SiYeCaoGroupHuihuaView usv = new SiYeCaoGroupHuihuaView();
                HuiHuaItems.Add(usv);
                usv.Unloaded += UserGroupView_Unloaded;
                usv.DataContext = vm.CurrentModel;
                contentView.Children.Add(usv);
            }
            
        }




        /// <summary>
        /// Loads the clicked model, switches the content panel, then brings the main window to the
        /// front.
        /// </summary>
        void recentList_RecentListItemClick(XiaoXin.Contacts.ViewModel.CheckeMsgModel model)
        {
            HuihuaViewModel vm = this.DataContext as HuihuaViewModel;
            vm.InitData(model);
            SelectContent();
            Application.Current.MainWindow.Show();
            Application.Current.MainWindow.Activate();
        }

        /// <summary>
        /// Web entries show the browser grid and load the quick-link URL, while other entries show
        /// the conversation panel. InitData and SelectContent also run when the selection is
        /// cleared (chk is null), but the window is raised only for a real selection.
        /// </summary>
        void recentList_RecentListSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            HuihuaViewModel vm = this.DataContext as HuihuaViewModel;
            RadListBox listbox = sender as RadListBox;
            XiaoXin.Contacts.ViewModel.CheckeMsgModel chk = listbox.SelectedItem as XiaoXin.Contacts.ViewModel.CheckeMsgModel;

            if (chk != null)
            {
                if (chk.MsgType == XiaoXin.Contacts.ViewModel.ContactType.Web)
                {
                    grdweb.Visibility = System.Windows.Visibility.Visible;
                    contentView.Visibility = System.Windows.Visibility.Collapsed;
                    string url = XiaoXin.QuickLink.ViewModel.QuickLinkViewModel.QuickLink.GetLinkClick();
                    browser.Source = new Uri(url);
                }
                else
                {
                    grdweb.Visibility = System.Windows.Visibility.Collapsed;
                    contentView.Visibility = System.Windows.Visibility.Visible;
                }
            }

            vm.InitData(chk);
            SelectContent();

            if (chk != null)
            {
                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.Activate();
            }
        }


        private void UserChartView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the person view's Owner when it leaves the visual tree.
        /// </summary>
        private void UserChartView_Unloaded(object sender, RoutedEventArgs e)
        {
            SiYeCaoPersonHuihuaView usv = sender as SiYeCaoPersonHuihuaView;
            usv.Owner = null;
        }

        private void CheckMsgCtrl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void UserGroupView_Loaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Same as the person view handler, for group views.
        /// </summary>
        private void UserGroupView_Unloaded(object sender, RoutedEventArgs e)
        {
            SiYeCaoGroupHuihuaView usv = sender as SiYeCaoGroupHuihuaView;
            usv.Owner = null;
        }

        /// <summary>
        /// Unsubscribes itself, so the script object is created and bound only once per browser
        /// instance. Both method names go to JSHandler, and the page is zoomed by the screen DPI.
        /// </summary>
        private void browser_DocumentReady(object sender, DocumentReadyEventArgs e)
        {
            browser.DocumentReady -= browser_DocumentReady;
            JSObject js = (JSObject)browser.CreateGlobalJavascriptObject("xiaoneitong");
            js.Bind("openMessageUrl2", JSHandler);
            js.Bind("openMessageUrl", JSHandler);
            //支持DPI缩放
            float defaultDpi = 96.0f;
            // The graphics of window handle zero give the screen's DPI; for example, DpiX 144
            // gives zoom 144 / 96 = 1.5.
            using (Graphics testGraphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                defaultDpi = testGraphics.DpiX;
            }
            if (browser != null && browser.IsDocumentReady)
            {
                string script = "document.body.style.zoom=" + defaultDpi / 96.0f + ";";
                browser.ExecuteJavascript(script);
            }
        }

        /// <summary>
        /// Dispatches by method name and casts the arguments to string. It returns 0 to the script
        /// for every call, including unknown names.
        /// </summary>
        private JSValue JSHandler(object sender, JavascriptMethodEventArgs args)
        {
            if (args.MethodName == "openMessageUrl")
            {
                openMessageUrl((string)args.Arguments[0]);
            }
            else if (args.MethodName == "openMessageUrl2")
            {
                openMessageUrl2((string)args.Arguments[0], (string)args.Arguments[1]);
            }
            return new JSValue(0);
        }

        public void openMessageUrl2(string arg0, string arg1)
        {
            try
            {
                ServiceUtils.openBrowseByEncodedUrl(arg0, arg1);
            }
            catch (Exception ex)
            {
                XiaoXin.Core.XiaoXin_Core_Log.WriteLog(ex.ToString());
            }
        }

        public void openMessageUrl(string arg0)
        {
            try
            {
                // For example, "x?src=ABC&text=hi" gives startindex at 'A'. Without the
                // storeAppId%3D marker, encodedurl is "ABC" (up to the last "&text=") and src is
                // "hi". Any exception from Substring or Remove is caught and logged below.
                int startindex = arg0.LastIndexOf("?src=") + 5;
                string encodedurl = "";
                if (arg0.Contains("storeAppId%3D"))
                {
                    // With the marker present, the encoded URL ends just before the last
                    // "storeAppId%3D" instead.
                    encodedurl = arg0.Substring(startindex, arg0.LastIndexOf("storeAppId%3D") - startindex);
                }
                else {
                    encodedurl = arg0.Substring(startindex, arg0.LastIndexOf("&text=") - startindex);
                }
                // src is everything after the last "&text=".
                string src = arg0.Remove(0, arg0.LastIndexOf("&text=") + 6);
                ServiceUtils.openBrowseByEncodedUrl(encodedurl, src);
            }
            catch (Exception ex)
            {
                XiaoXin.Core.XiaoXin_Core_Log.WriteLog(ex.ToString());
            }
        }

        /// <summary>
        /// Puts a new WebControl in place of the browser and drops all cached views, so
        /// conversations are rebuilt on the next selection.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            grdweb.Children.Remove(browser);
            browser = new Awesomium.Windows.Controls.WebControl();
            grdweb.Children.Add(browser);

            HuiHuaItems.Clear();
            contentView.Children.Clear();
        }

        /// <summary>
        /// Marking the event handled keeps the browser from showing its context menu.
        /// </summary>
        private void browser_ShowContextMenu(object sender, Awesomium.Core.ContextMenuEventArgs e)
        {
            e.Handled = true;
        }

    }
}
