using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using MeldeVel.ViewModel;
using XiaoXin.Core;

namespace MeldeVel.Work
{
    /// <summary>
    /// The "my apps" page: the signed-in user's categories of apps, loaded from LocalAppManager
    /// once the main view shows, and the downloads and installs under way.
    /// </summary>
    public class MoreAppViewModel : ViewModelBase
    {
        public static readonly MoreAppViewModel MoreApp = new MoreAppViewModel();

        public readonly object InstallLocker = new object();
        public List<AppInsrallStoreViewModel> InstallAppList = new List<AppInsrallStoreViewModel>();
        public List<AppDownLoadStoreViewModel> DownLoadAppList = new List<AppDownLoadStoreViewModel>();
        public Grid PanelRoot;
        public ScrollViewer ScvRootScroll;
        public MyAppWebCefPage WebPage;

        MoreAppViewModel()
        {
            AppTypes = new ObservableCollection<AppTypeModel>();
            MainViewModel.MainVM.PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == "MainViewType" && MainViewModel.MainVM.MainViewType == MainViewType.MainView)
                {
                    InitData();
                }
            };
        }

        public ObservableCollection<AppTypeModel> AppTypes { get; private set; }

        public void InitData()
        {
            LocalAppManager.Mnger.InitData();
            AppTypes.Clear();
            foreach (XMLAppType type in LocalAppManager.Mnger.AppConfig.AppTypeItems)
            {
                AppTypes.Add(new AppTypeModel(type, this));
            }
        }

        /// <summary>
        /// The folder that an app's version is downloaded and unpacked to, as AppDownLoadStoreViewModel
        /// names it.
        /// </summary>
        public static string VersionDir(AppItemModel app)
        {
            return ApplicationDataCacheDir.AppStoreInstallDir + "\\" + app.AppId + "\\" + app.AppVer.ToLower().Replace("v", "");
        }

        public void SaveMyAppList()
        {
            LocalAppManager.Mnger.Save(AppTypes.ToList());
        }

        /// <summary>
        /// A web app opens in the app browser; an installed app starts; any other is downloaded.
        /// </summary>
        public void AppItemClick(AppItemModel app)
        {
            if (app.AppType == 1)
            {
                MainViewModel.MainVM.CurrentControlPage = MainViewModel.ControlPageType.CefPage;
                ((FrameworkElement)WebPage.Parent).Visibility = Visibility.Visible;
                WebPage.InitUrl(app.AppUrl, app.AppName);
                return;
            }
            string exe = app.AppPath;
            if (app.AppType == (int)AppItemModel.appType.PACKAGE)
            {
                exe = VersionDir(app) + "\\" + app.AppExeName;
            }
            if (!string.IsNullOrWhiteSpace(exe) && File.Exists(exe))
            {
                Process.Start(exe);
            }
            else if (!app.IsDownLoading)
            {
                AppDownLoadStoreViewModel download = new AppDownLoadStoreViewModel(app, this);
                DownLoadAppList.Add(download);
                download.StartDownLoad();
            }
        }
    }

    /// <summary>
    /// Installs one downloaded app: runs its installer, or unpacks its package's zip as the
    /// download does. The running install stays first in InstallAppList, so that others queue
    /// behind it; each one starts the next when it ends.
    /// </summary>
    public class AppInsrallStoreViewModel : ViewModelBase
    {
        public AppItemModel AppItem;
        public MoreAppViewModel Parent;
        public AppDownLoadStoreViewModel Download;

        public AppInsrallStoreViewModel(AppItemModel appItem, MoreAppViewModel parent)
        {
            AppItem = appItem;
            Parent = parent;
        }

        public void InstallApp()
        {
            lock (Parent.InstallLocker)
            {
                if (!Parent.InstallAppList.Contains(this))
                {
                    Parent.InstallAppList.Insert(0, this);
                }
            }
            AppItem.IsInstalling = true;
            try
            {
                if (AppItem.AppType == (int)AppItemModel.appType.PACKAGE)
                {
                    Download.UnzipApp();
                }
                else
                {
                    Process.Start(MoreAppViewModel.VersionDir(AppItem) + "\\" + AppItem.AppName + ".exe").WaitForExit();
                }
            }
            catch (System.Exception ex)
            {
                XiaoXin_Core_Log.WriteLog("安装失败: " + ex);
            }
            AppItem.IsInstalling = false;
            AppItem.IsDownLoading = false;
            AppInsrallStoreViewModel next = null;
            lock (Parent.InstallLocker)
            {
                Parent.InstallAppList.Remove(this);
                if (Parent.InstallAppList.Count != 0)
                {
                    next = Parent.InstallAppList[0];
                }
            }
            if (next != null)
            {
                next.InstallApp();
            }
        }
    }
}
