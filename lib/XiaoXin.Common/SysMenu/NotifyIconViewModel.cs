using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.XMessage;

namespace XiaoXin.SysMenu.ViewModel
{
    /// <summary>
    /// The tray icon, made on the UI thread: Visible shows or hides it, ChangeNotifyIcon sets its picture, and MsgItems
    /// holds the conversations with unread messages. A double click brings the main window up.
    /// </summary>
    public class NotifyIconViewModel : ViewModelBase
    {
        public static readonly NotifyIconViewModel NotifyVM = new NotifyIconViewModel();

        private readonly System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        private Visibility visible = Visibility.Collapsed;

        NotifyIconViewModel()
        {
            MsgItems = new ObservableCollection<SiYeCaoOrgItemViewModel>();
            notifyIcon.Text = "MeldeVel";
            notifyIcon.DoubleClick += (s, e) =>
            {
                Application.Current.MainWindow.Show();
                Application.Current.MainWindow.Activate();
            };
            SetIcon("pack://application:,,,/XiaoXin.Common;component/CustomResources/tray.ico");
            XMessageManager.MessageMnger.XRegister<string>(this, XMessageType.ChangeNotifyIcon, SetIcon);
        }

        public ObservableCollection<SiYeCaoOrgItemViewModel> MsgItems { get; private set; }

        public Visibility Visible
        {
            get { return visible; }
            set
            {
                visible = value;
                Application.Current.Dispatcher.BeginInvoke(new Action(() => notifyIcon.Visible = value == Visibility.Visible));
                RaisePropertyChanged("Visible");
            }
        }

        /// <summary>
        /// The icon is changed on the UI thread, as the XMPP handlers that ask for it run on the
        /// connection's thread.
        /// </summary>
        private void SetIcon(string uri)
        {
            if (uri != null)
            {
                Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                {
                    using (Stream s = Application.GetResourceStream(new Uri(uri)).Stream)
                    {
                        notifyIcon.Icon = new Icon(s);
                    }
                }));
            }
        }

        public void GetUnReadMessage()
        {
            MsgItems.Clear();
            foreach (SiYeCaoOrgItemViewModel item in SiYeCaoUserManager.SiYeCaoMnger.AllUsers.Where(u => u.UnReadCount > 0).Distinct())
            {
                MsgItems.Add(item);
            }
        }
    }
}

namespace XiaoXin.SysMenu
{
    /// <summary>
    /// The tip window for system messages.
    /// </summary>
    public class SystemMsgTipWindow : Window
    {
        public static readonly SystemMsgTipWindow Tip = new SystemMsgTipWindow();

        SystemMsgTipWindow()
        {
            Title = "系统消息";
            Width = 260;
            Height = 120;
            Content = new TextBlock { Text = "您有新的系统消息", Margin = new Thickness(12) };
        }
    }
}

namespace XiaoXin.SysMenu.View
{
    /// <summary>
    /// Plain stand-in for the site statistics window, which reported each start of the client to
    /// an analytics service. That service is not rebuilt: nothing is sent.
    /// </summary>
    public class BaiduStaticWindow
    {
        public static void ShowWindow()
        {
        }
    }
}
