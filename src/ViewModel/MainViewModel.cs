/*
 * Drives the top-level state of the client: which main view is shown, the XMPP connection status,
 * and the login and user-switch sequences. A single shared instance, MainVM, subscribes in its
 * constructor to the XMPP client's events and to app messages for HTTP login success, user switch
 * and view change. HTTP login success leads to InitData, which loads organisation, friend and
 * contact data step by step. Any failed step falls back to the login view with an error text; on
 * success it shows the main view, starts the connection timer and begins the XMPP login.
 * AgsXmpp_OnLogin then attaches the close and stream-error handlers, which a close, a login
 * conflict or a user switch detach again.
 */
using MeldeVel.View;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.VisualBasic;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using agsXMPP;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;
using MeldeVel.ChatPop;
using System.Threading;
using System.Media;
using MeldeVel.Settings;
using System.Windows.Controls;


using XiaoXin.Contacts;
using XiaoXin.Contacts.ConnectState;
using XiaoXin.Contacts.ConnectState.ConnectStateViewModel;
using XiaoXin.Login.ViewModel;

using XiaoXin.History.Message.View;
using XiaoXin.Core.Data;
using XiaoXin.Core;
using XiaoXin.Core.XMessage;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.SiYeCaoXMPPClient;
using XiaoXin.Login.View;

using XiaoXin.Core.Helpers;


using XiaoXin.Core.UIHelper;
using UpdateService;

using Telerik.Windows.Controls;

using XiaoXin.Common;
using XiaoXin.Common.Helper;

using System.Windows.Media.Effects;

using XiaoXin.Core.Config;
using XiaoXin.ChartFriends.ViewModel;

using XiaoXin.Core.Search;

namespace MeldeVel.ViewModel
{
    public class MainViewModel : ViewModelBase
    {
        private MainViewType mainViewType;
        private ControlPageType currentControlPage;

        /// <summary>
        /// Created when the class is first used. The constructor subscribes to shared singletons,
        /// so any second instance would handle every event a second time.
        /// </summary>
        public static readonly MainViewModel MainVM = new MainViewModel();

        #region 界面切换
        public enum ControlPageType
        {
            MessagePage,
            ContactPage,
            AppPage,
            CefPage
        }

        public MainViewType MainViewType
        {
            get { return mainViewType; }
            // The setter raises a change even when the value is the same. Screen capture through
            // ScreenShotMnger is enabled only while the main view is shown, so it is off on the
            // login and school-list views.
            set {
                mainViewType = value; 
                RaisePropertyChanged("MainViewType");

                if (mainViewType == MainViewType.MainView)
                {
                    ScreenShotMnger.IsEnable = true;
                }
                else
                {
                    ScreenShotMnger.IsEnable = false;
                }
            }
        }

        /// <summary>
        /// Holds one of the ControlPageType pages but, unlike MainViewType, raises no change
        /// notification when set.
        /// </summary>
        public ControlPageType CurrentControlPage
        {
            get { return currentControlPage; }
            set { currentControlPage = value; }
        }

        #endregion

        #region 搜索数据绑定
        public ObservableCollection<SearchItemModel> SearchItems
        {
            get
            {
                return _SearchItems;
            }
            // Replacing the collection raises a change; On_ChangedUser instead clears the existing
            // collection in place.
            set
            {
                _SearchItems = value;
                RaisePropertyChanged("SearchItems");
            }
        }

        private ObservableCollection<SearchItemModel> _SearchItems = new ObservableCollection<SearchItemModel>();

        #endregion

        /// <summary>
        /// Only the handlers kept for the whole lifetime are attached here. OnClose and
        /// OnStreamError are attached per login in AgsXmpp_OnLogin.
        /// </summary>
        public MainViewModel()
        {
            SiYeCaoXMPPClient.Client.AgsXmpp.OnMessage += AgsXmpp_OnMessage;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnLogin += AgsXmpp_OnLogin;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnError += AgsXmpp_OnError;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnSocketError += AgsXmpp_OnSocketError;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnAuthError += AgsXmpp_OnAuthError;
            XMessageManager.MessageMnger.XRegister<NotificationMessage>(this, XMessageType.HttpLoginOk, On_HttpLoginOK);
            XMessageManager.MessageMnger.XRegister<object>(this, XMessageType.ChangedUser, On_ChangedUser);

            XMessageManager.MessageMnger.XRegister<int>(this, XMessageType.ChangeMainView, ChangedMainView);
        }

        /// <summary>
        /// Maps the int carried by a ChangeMainView message: 0 is the login view, 1 the main view
        /// and 2 the school list. Any other number leaves the view as it is.
        /// </summary>
        private void ChangedMainView(int iMainType) 
        {
            if (iMainType == 0)
            {
                MainViewType = MainViewType.LoginView;                
            }
            else if (iMainType == 1)
            {
                MainViewType = MainViewType.MainView;
            }
            else if (iMainType == 2)
            {
                MainViewType = MainViewType.SchoolListView;
            }
        }

        /// <summary>
        /// Runs when the XMPP login succeeds, and setting LoginOk tells the connection timer the
        /// link is up. OnClose, a login conflict and a user switch detach the two handlers attached
        /// here, and the next login attaches them again.
        /// </summary>
        private void AgsXmpp_OnLogin(object sender)
        {
            ConnectStateTimerModel.timer.LoginOk = true;
            ConnectState.State = "通信服务连接正常!";
            ConnectState.IsConnected = true;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnClose += AgsXmpp_OnClose;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnStreamError += AgsXmpp_OnStreamError;
            XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.Visible = Visibility.Visible;

            //点击登录时启动监控
            MemoryClearHelper.Helper.Start();
        }

        private void AgsXmpp_OnMessage(object sender, Message msg)
        {
        }

        /// <summary>
        /// A null element is ignored. A "conflict" first child means the account logged in
        /// elsewhere and ends the session. Any other stream error drops the socket and clears
        /// LoginOk, while the handlers and the status text stay as they are.
        /// </summary>
        private void AgsXmpp_OnStreamError(object sender, Element e)
        {      
            if (e != null)
            {
                if (e.FirstChild.TagName == "conflict")
                {
                    // The timer is stopped and OnClose detached before the view changes, so the
                    // coming disconnect neither reconnects nor rewrites the connection state. This
                    // handler is detached too, as OnClose would have done, so the next login
                    // attaches it only once.
                    ConnectStateTimerModel.timer.StopTimer();
                    SiYeCaoXMPPClient.Client.AgsXmpp.OnClose -= AgsXmpp_OnClose;
                    SiYeCaoXMPPClient.Client.AgsXmpp.OnStreamError -= AgsXmpp_OnStreamError;
                    this.MainViewType = MainViewType.LoginView;
                    XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("账号在其它地方登录, 本地连接断开!");
                    XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.Visible = Visibility.Collapsed;

                    //清除数据
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                {
                                    SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();

                                    #region 在这里清除当前会话数据

                                    XiaoXin.Contacts.ViewModel.CurrentContactViewModel.CurrentContactVM.Cleanup();

                                    #endregion 在这里清除当前会话数据
                                    if (XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.MsgItems != null)
                                    {
                                        XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.MsgItems.Clear();
                                    }
                                    XiaoXin.SysMenu.SystemMsgTipWindow.Tip.Close();
                                    SkyDriveMnger.SendMsgToSkyDrive(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.accountId, SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.password, null, null, false, true, false);
                                }));
                }
                else
                {
                    XMessageManager.MessageMnger.SendMsg_ChangeNotifyIcon(SettingsFactory.CurrentSettings.SystrayURI);
                    if (SiYeCaoXMPPClient.Client.AgsXmpp.XmppConnectionState != agsXMPP.XmppConnectionState.Disconnected)
                    {
                        SiYeCaoXMPPClient.Client.AgsXmpp.SocketDisconnect();
                    }
                    // With LoginOk cleared, the connection timer sees the link as down.
                    ConnectStateTimerModel.timer.LoginOk = false;
                }
                return;
            }
        }

        /// <summary>
        /// Handles a client error the same way as a socket error. The tray icon goes back to the
        /// configured systray image, the socket is dropped unless already disconnected, LoginOk is
        /// cleared and the status shows the lost-connection text; all handlers stay attached.
        /// </summary>
        private void AgsXmpp_OnError(object sender, Exception ex)
        {
            XMessageManager.MessageMnger.SendMsg_ChangeNotifyIcon(SettingsFactory.CurrentSettings.SystrayURI);
            if (SiYeCaoXMPPClient.Client.AgsXmpp.XmppConnectionState != agsXMPP.XmppConnectionState.Disconnected)
            {
                SiYeCaoXMPPClient.Client.AgsXmpp.SocketDisconnect();
            }
            ConnectStateTimerModel.timer.LoginOk = false;
            ConnectState.State = "无法连接消息服务或本地网络已断开";
            ConnectState.IsConnected = false;
        }

        /// <summary>
        /// Takes the same steps as AgsXmpp_OnError.
        /// </summary>
        private void AgsXmpp_OnSocketError(object sender, Exception ex)
        {
            XMessageManager.MessageMnger.SendMsg_ChangeNotifyIcon(SettingsFactory.CurrentSettings.SystrayURI);
            if (SiYeCaoXMPPClient.Client.AgsXmpp.XmppConnectionState != agsXMPP.XmppConnectionState.Disconnected)
            {
                SiYeCaoXMPPClient.Client.AgsXmpp.SocketDisconnect();
            }
            ConnectStateTimerModel.timer.LoginOk = false;

            ConnectState.State = "无法连接消息服务或本地网络已断开";
            ConnectState.IsConnected = false;
        }

        /// <summary>
        /// A rejected XMPP password sends the user back to sign-in with an error text and hides the
        /// tray icon. The timer is stopped, so the refused password is not tried again; the socket
        /// is left as it is.
        /// </summary>
        private void AgsXmpp_OnAuthError(object sender, Element target)
        {
            ConnectStateTimerModel.timer.StopTimer();
            XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("XMPP密码错误，请联系管理员!");
            XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.Visible = Visibility.Collapsed;
            MainViewType = MainViewType.LoginView;

            ConnectState.State = "无法连接消息服务或本地网络已断开";
            ConnectState.IsConnected = false;
        }

        /// <summary>
        /// Detaches both per-login handlers so the next AgsXmpp_OnLogin attaches them afresh. The
        /// status then reads as disconnected until that login.
        /// </summary>
        private void AgsXmpp_OnClose(object sender)
        {
            SiYeCaoXMPPClient.Client.AgsXmpp.OnClose -= AgsXmpp_OnClose;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnStreamError -= AgsXmpp_OnStreamError;
            ConnectStateTimerModel.timer.LoginOk = false;
            ConnectState.State = "无法连接消息服务或本地网络已断开";
            ConnectState.IsConnected = false;
        }

        /// <summary>
        /// On a user switch the timer stops and OnClose is detached first, so closing the
        /// connection below is not reported as a lost link. OnStreamError is detached with it, so
        /// the next login attaches it only once.
        /// </summary>
        private void On_ChangedUser(object notifymsg)
        {
            ConnectStateTimerModel.timer.StopTimer();
            SiYeCaoXMPPClient.Client.AgsXmpp.OnClose -= AgsXmpp_OnClose;
            SiYeCaoXMPPClient.Client.AgsXmpp.OnStreamError -= AgsXmpp_OnStreamError;
            this.MainViewType = MainViewType.LoginView;            
            // The previous user's search results are cleared in place before the connection is
            // closed.
            if (SearchItems!=null)
            {
                SearchItems.Clear();
            }

            // Close ends the XMPP session and SocketDisconnect then drops the socket. OnClose is
            // already detached, so closing does not run it.
            SiYeCaoXMPPClient.Client.AgsXmpp.Close();
            SiYeCaoXMPPClient.Client.AgsXmpp.SocketDisconnect();
            // The user-switch text goes out through the same message that carries login failure
            // texts.
            XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("切换用户");

            // Window cleanup is queued on the UI dispatcher, so it runs after this handler has
            // already switched the view and closed the connection.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                                        {
                                            if (XiaoXin.Contacts.SearchFriendAndGroup.View.AddFriends.Isopen && XiaoXin.Contacts.SearchFriendAndGroup.View.AddFriends.AddFriendsWindow != null)
                                            {
                                                XiaoXin.Contacts.SearchFriendAndGroup.View.AddFriends.AddFriendsWindow.Close();
                                            }

                                            #region 关闭当前所有会话窗口

                                            // Conversation windows are closed from copies of the
                                            // person and group history lists. This keeps the loops
                                            // valid even if closing a window changes the source
                                            // list.
                                            List<SiYeCaoPersonHistoryView> personLst = new List<SiYeCaoPersonHistoryView>(XiaoXin.Contacts.ViewModel.ChartHistroyFactoryForSiYeCao.ChartHisLst);
                                            foreach (SiYeCaoPersonHistoryView item in personLst)
                                            {
                                                item.Close();
                                            }

                                            List<SiYeCaoGroupHistoryView> groupLst = new List<SiYeCaoGroupHistoryView>(XiaoXin.Contacts.ViewModel.ChartHistroyFactoryForSiYeCao.GroupHisLst);
                                            foreach (SiYeCaoGroupHistoryView item in groupLst)
                                            {
                                                item.Close();
                                            }

                                            #endregion 关闭当前所有会话窗口

                                            #region 在这里关闭小应用商城所有小应用

                                            // Any exception from closing the pop-up windows is
                                            // swallowed, so downloads and the image viewer are
                                            // still handled. A Close that throws ends this loop
                                            // early.
                                            try
                                            {
                                                if (PopWindowManager.AllPopWindows != null && PopWindowManager.AllPopWindows.Count != 0)
                                                {
                                                    foreach (Window win in PopWindowManager.AllPopWindows)
                                                    {
                                                        win.Close();
                                                    }
                                                }
                                            }
                                            catch { }

                                            #endregion
                                            #region 在这里停止所有小应用的下载
                                            // Only items whose AppItem is downloading are stopped
                                            // and removed; the others stay in the list.
                                            if (MeldeVel.Work.MoreAppViewModel.MoreApp.DownLoadAppList != null && MeldeVel.Work.MoreAppViewModel.MoreApp.DownLoadAppList.Count != 0)
                                            {
                                                // The loop runs over a copy, because StopDownLoad
                                                // removes its item from DownLoadAppList.
                                                List<MeldeVel.Work.AppDownLoadStoreViewModel> removeList = new List<MeldeVel.Work.AppDownLoadStoreViewModel>();
                                                foreach (var item in new List<MeldeVel.Work.AppDownLoadStoreViewModel>(MeldeVel.Work.MoreAppViewModel.MoreApp.DownLoadAppList))
                                                {
                                                    if (item.AppItem != null && item.AppItem.IsDownLoading)
                                                    {
                                                        item.AppItem.IsDownLoading = false;
                                                        item.StopDownLoad();

                                                        removeList.Add(item);
                                                    }
                                                }

                                                if (removeList != null && removeList.Count != 0)
                                                {
                                                    foreach (var item in removeList)
                                                    {
                                                        // The Contains check skips items that StopDownLoad
                                                        // has already taken out of the list.
                                                        if (MeldeVel.Work.MoreAppViewModel.MoreApp.DownLoadAppList.Contains(item))
                                                        {
                                                            MeldeVel.Work.MoreAppViewModel.MoreApp.DownLoadAppList.Remove(item);
                                                        }
                                                    }
                                                }
                                            }
                                            #endregion

                                            // The image viewer is closed last.
                                            XiaoXin.Contacts.ImageViewWindow.CloseImageView();
                                        }));

        }

        /// <summary>
        /// Stores the school from the HTTP login result and then runs InitData. Any exception,
        /// including one thrown inside InitData, is logged and sends the user back to the login
        /// view. A false return from InitData has already done its own fallback.
        /// </summary>
        private void On_HttpLoginOK(NotificationMessage notifymsg)
        {
            try
            {
                //初始化学校数据
                #region schoolModel
                SchoolListViewModel.SchoolVM.CusSchool.SchoolName = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.schoolName;
                SchoolListViewModel.SchoolVM.CusSchool.SchoolId = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.schoolId;
                SchoolListViewModel.SchoolVM.CusSchool.IP = MainConstantConfig.IP;
                SchoolListViewModel.SchoolVM.CusSchool.Port = MainConstantConfig.Port;
                SchoolListViewModel.SchoolVM.CusSchool.ServerName = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafServer;
                SchoolListViewModel.SchoolVM.CusSchool.IsSchoolSkyDrive = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.isSingleSchoolCloudDisk;
                SchoolListViewModel.SchoolVM.SaveCurSchool(SchoolListViewModel.SchoolVM.CusSchool);
                //根据登录班级设置启用单校网盘开关
                if (SettingsFactory.CurrentSettings.SchoolNo == "common")
                {
                    // Only the "common" school setting takes the single-school cloud disk flag
                    // from the login. Any other setting leaves the sky drive version unchanged
                    // here.
                    MainConstantConfig.SetSkyDirveVer(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.isSingleSchoolCloudDisk);
                }
                #endregion schoolModel
                InitData();
            }
            catch (Exception ex)
            {
                MeldeVel_log.WriteLog("登录异常, 原因如下: " + ex.ToString());
                MainViewType = MainViewType.LoginView;
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录异常, 请查看日志!");
            }
        }

        /// <summary>
        /// Loads the user's data after HTTP login and returns true only once the main view is shown
        /// and the XMPP login has started. Each failed step switches back to the login view, logs,
        /// sends an error text through SendMsg_GetOrgChartFailed and returns false. Some of those
        /// steps also clear user data first.
        /// </summary>
        public bool InitData()
        {
            #region 校讯助手调用Demo
            bool ShowMsg = false;
            bool sendmailAddSky = false;
            string path = System.Windows.Forms.Application.ExecutablePath;
            // The cache directories are set up before WebChartHelper.Init receives them. The
            // settings are read from the running executable's own config file.
            ApplicationDataCacheDir.InitDir();
            Configuration assemblyConfigFile = ConfigurationManager.OpenExeConfiguration(path);
            if (assemblyConfigFile.AppSettings.Settings.AllKeys.Contains("ShowMessage"))
            {
                string strshowMsg = assemblyConfigFile.AppSettings.Settings["ShowMessage"].Value;
                // Only the exact lower-case text "true" turns a flag on. "True" or a missing key
                // leaves it false.
                if (strshowMsg == "true")
                {
                    ShowMsg = true;
                }
            }
            if (assemblyConfigFile.AppSettings.Settings.AllKeys.Contains("ShowSaveToSkyAction"))
            {
                string strshowMsg = assemblyConfigFile.AppSettings.Settings["ShowSaveToSkyAction"].Value;
                if (strshowMsg == "true")
                {
                    sendmailAddSky = true;
                }
            }


            WebChartHelper.Init(ApplicationDataCacheDir.AppDataCacheDir, ApplicationDataCacheDir.UserHeaderDir, ApplicationDataCacheDir.CaptureImageDir, sendmailAddSky);
            #endregion
            HttpResult httpresult = null;
            SiYeCaoOrgChartJsonTop root = null;
            SiYeCaoHttpProxy proxy = new SiYeCaoHttpProxy();
            // The org chart tree is fetched first. A failed request clears user data, while a
            // successful request with an empty tree only returns to login.
            if (!proxy.GetSiYeCaoOrgChart(out httpresult, out root))
            {
                SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
                this.MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("获取人员信息失败!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录失败, 未能获得组织架构数据!");
                return false;
            }

            if (root == null || root.treeList == null || root.treeList.Length == 0)
            {
                this.MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("获取人员信息失败!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录失败, 未能获得组织架构数据!");
                return false;
            }

            SiYeCaoOrgChartList orgChartList = null;
            // After a failed teacher request, the clearing runs synchronously on the UI dispatcher
            // through ClearDelegate. It is skipped when no application or dispatcher exists.
            if (!proxy.GetSiYeCaoOrgChartNew(out httpresult, out orgChartList))
            {
                if (Application.Current != null && Application.Current.Dispatcher != null)
                {
                    ClearDelegate clear = SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser;
                    Application.Current.Dispatcher.Invoke(clear, null);
                }
                this.MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("获取教师信息失败!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录失败, 未能获得教师组织架构数据!");
                return false;
            }

            // The teacher data counts as present when either list or teacher is non-null. When
            // both are null the login fails without clearing user data.
            if (orgChartList == null || (orgChartList.list == null && orgChartList.teacher == null))
            {
                this.MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("获取教师信息失败!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录失败, 未能获得教师组织架构数据!");
                return false;
            }

            SiYeCaoUserInfo info = null;
            // A failed user-info request is not an error; the sign and school name from the login
            // stay as they are.
            if (proxy.GetUserInfo(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafUid, out info))
            {
                SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.userSign = info.SpaceStatus;
                SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.schoolName = info.SchoolName;
            }

            SiYeCaoFriendProxy friendProxy = new SiYeCaoFriendProxy();
            AuthorDataItem[] items = null;
            friendProxy.GetApplyFriendList(ref items);

            XMessageManager.MessageMnger.SendMsg_GetNewCheckMsg(null);

            XiaoXin.Contacts.ViewModel.GroupListViewModel.GroupList.InitData();
            
            // The group list init result is not checked. A failing org chart init, however, clears
            // user data and returns false.
            if (!XiaoXin.SiYeCao.SiyecaoOrgChartViewModel.OrgChart.InitData())
            {
                SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
                MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("登录失败, 未能获得教师组织架构数据!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("登录失败, 未能获得教师组织架构数据!");
                return false;
            }

            // The current user is looked up by the bare JID built from fleafUid. Students and
            // parents are refused; any other type, or a user missing from the chart, continues.
            SiYeCaoOrgItemViewModel userItem = SiYeCaoUserManager.SiYeCaoMnger.GetUser(SiYeCaoURLConfig.GetJid(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafUid).Bare);
            if (userItem != null)
            {
                if (userItem.TreeItem.type == "student")
                {
                    SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
                    MainViewType = MainViewType.LoginView;
                    MeldeVel_log.WriteLog("登录失败, 当前用户身份是学生!");
                    XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("当前用户身份是学生，无法登陆客户端!");
                    return false;
                }
                else if (userItem.TreeItem.type == "parent")
                {
                    SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
                    MainViewType = MainViewType.LoginView;
                    MeldeVel_log.WriteLog("登录失败, 当前用户身份是家长!");
                    XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("当前用户身份是家长，无法登陆客户端!");
                    return false;
                }
            }
            else
            {
                // A user missing from the chart is built from the login info as a teacher and
                // added to both user lists. For example, fleafUid "1001" gives userId 1001. A
                // non-numeric fleafUid makes long.Parse throw, and On_HttpLoginOK catches and logs
                // it.
                SiYeCaoUser user = new SiYeCaoUser();
                user.name = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.userName;
                user.userId = long.Parse(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafUid);
                user.roles = "teacher";

                SiYeCaoOrgItemViewModel item = new SiYeCaoOrgItemViewModel(user);
                SiYeCaoUserManager.SiYeCaoMnger.Users.Add(item);
                SiYeCaoUserManager.SiYeCaoMnger.Users1.Add(item);
                MeldeVel_log.WriteLog("当前登录人员不在组织架构中，使用登录信息构造了当前用户!");
            }

            XiaoXin.Header.ViewModel.PerHeaderViewModel.UserHeader.InitData();

            // This window is only queued on the dispatcher, so it opens after this method has
            // moved on.
            Application.Current.Dispatcher.BeginInvoke(new Action(() =>
            {
                XiaoXin.SysMenu.View.BaiduStaticWindow.ShowWindow();
            }));

            // Friend data is the last step that can fail. The quick link and current contact inits
            // that follow are not checked.
            if (!SiYeFriendViewModel.FriendsViewModel.InitData())
            {
                SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
                this.MainViewType = MainViewType.LoginView;
                MeldeVel_log.WriteLog("初始化好友数据失败!");
                XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed("初始化好友数据失败!");
                return false;
            }

            XiaoXin.QuickLink.ViewModel.CommonLinkManager.Mnger.InitData();
            XiaoXin.QuickLink.ViewModel.QuickLinkViewModel.QuickLink.InitData(1);

            XiaoXin.Contacts.ViewModel.CurrentContactViewModel cvm = XiaoXin.Contacts.ViewModel.CurrentContactViewModel.CurrentContactVM;
            if (cvm != null)
            {
                cvm.InitData();
            }

            // The main view is set before the XMPP login starts, so screen capture is enabled from
            // here. The null text sent next follows the success path, whereas each failure above
            // sends an error text.
            this.MainViewType = MainViewType.MainView;

            XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed(null);
            //定时器 
            ConnectStateTimerModel.timer.Init();
            // The connection timer is initialised and started before Login. The status reads as
            // connecting until AgsXmpp_OnLogin marks it connected or an error handler marks it
            // lost.
            ConnectStateTimerModel.timer.StartTimer();
            SiYeCaoXMPPClient.Client.Login(SiYeCaoURLConfig.SiYeCao_UserId, SiYeCaoURLConfig.SiYeCao_Password);
            ConnectState.State = "正在连接通信服务...";
            ConnectState.IsConnected = false;
            XiaoXin.SysMenu.ViewModel.NotifyIconViewModel.NotifyVM.GetUnReadMessage();
            XiaoXin.QuickLink.ViewModel.QuickLinkViewModel.QuickLink.UpdateUnSysReadMsg();
            XiaoXin.Core.XiaoXin_Core_Log.WriteLog("正在登录XMPP服务器\r\n");
            
            // The message log window opens only when the ShowMessage setting is "true".
            if (ShowMsg)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    XiaoXin.Core.View.MsgLogWindow.ShowWindow();
                }));
            }

            // The updater and the server timer start only after a complete login.
            UpdateAndSend.TewUpdateStart(); //升级工具更新

            ServerTimer.Timer.StartTime();
            return true;
        }


        /// <summary>
        /// A parameterless void delegate that lets ClearDataWhenChangeUser be passed to
        /// Dispatcher.Invoke.
        /// </summary>
        private delegate void ClearDelegate();

    }
}
