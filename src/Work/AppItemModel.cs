/*
 * View models for an app list grouped in folders. AppTypeModel is one folder: built from an
 * XMLAppType, it copies the folder's fields and wraps each XMLAppItem in an AppItemModel that
 * points back through ParentVM. AppItemModel keeps one app's display and install state, and
 * several of its setters update derived properties. AppName recomputes Pinyin, AppType picks the
 * type icon, AppIcon starts a header load that later replaces HeaderURI, and the download and
 * install flags toggle the progress visibilities. Subscribers to ItemsDataChanged are told only
 * when CallChanged is called.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using MeldeVel.Work.DragView;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;


namespace MeldeVel.Work
{
    public class AppTypeModel : ViewModelBase
    {
        public MoreAppViewModel ParentVM;
        private string appTypeName;
        private string appTypeEditName;


        /// <summary>
        /// The second constructor writes this field directly through bool.TryParse, bypassing the
        /// IsDefaultFolder setter, so that constructor sets AllowDel itself afterwards.
        /// </summary>
        private bool isDefaultFolder = false;


        public ItemEditPanel PanelControl;

        public bool IsExpand
        {
            get
            {
                return isExpand;
            }
            set
            {
                isExpand = value;
                RaisePropertyChanged("IsExpand");
            }
        }
        public string AppTypeName
        {
            get
            {
                return appTypeName;
            }
            set
            {
                appTypeName = value;
                RaisePropertyChanged("AppTypeName");
            }
        }
        public string AppTypeEditName
        {
            get
            {
                return appTypeEditName;
            }
            set
            {
                appTypeEditName = value;
                RaisePropertyChanged("AppTypeEditName");
            }
        }

        public string AppTypeId { get; set; }
        public bool AllowDel
        {
            get
            {
                return allowDel;
            }
            set
            {
                allowDel = value;
                RaisePropertyChanged("AllowDel");
            }
        }

        /// <summary>
        /// The setter keeps AllowDel as the inverse, so a default folder cannot be deleted. Only
        /// AllowDel raises a change notice, not IsDefaultFolder.
        /// </summary>
        public bool IsDefaultFolder
        {
            get
            {
                return isDefaultFolder;
            }
            set
            {
                isDefaultFolder = value;
                AllowDel = !value;
            }
        }

        public ItemEditPanelForDx PanelControlDx;

        public System.Windows.Controls.Grid PanelRoot;
        public System.Windows.Controls.ScrollViewer ScvRootScroll;

        public ObservableCollection<AppItemModel> AppItems
        {
            get
            {
                return appItems;
            }
            set
            {
                appItems = value;
                RaisePropertyChanged("AppItems");
            }
        }



        /// <summary>
        /// Folders start expanded and deletable, with an empty, non-null AppItems collection.
        /// </summary>
        private bool isExpand = true;
        private bool allowDel = true;
        private ObservableCollection<AppItemModel> appItems = new ObservableCollection<AppItemModel>();

        public AppTypeModel(MoreAppViewModel parentVM)
        {
            ParentVM = parentVM;
        }

        /// <summary>
        /// A null apptype leaves every default in place. AppTypeEditName starts equal to
        /// AppTypeName.
        /// </summary>
        public AppTypeModel(XMLAppType apptype, MoreAppViewModel parentVM)
        {
            ParentVM = parentVM;
            if (apptype != null)
            {
                IsExpand = apptype.IsExpand;
                AppTypeName = apptype.AppTypeName;
                AppTypeEditName = AppTypeName;
                AppTypeId = apptype.AppTypeId;
                // TryParse gives false for null or any text other than "true" or "false" (ignoring
                // case). For example, "True" makes the folder default and not deletable, while
                // "yes" keeps it deletable.
                bool.TryParse(apptype.AppIsDefault, out isDefaultFolder);
                if (IsDefaultFolder) AllowDel = false;
                // A null or empty item list leaves AppItems empty.
                if (apptype.AppItems != null && apptype.AppItems.Count != 0)
                {
                    foreach (var item in apptype.AppItems)
                    {
                        AppItems.Add(new AppItemModel(item, this));
                    }
                }
            }
        }

        /// <summary>
        /// Raised only through CallChanged. ClearHandle drops all subscribers at once by setting
        /// the event to null.
        /// </summary>
        public event Action ItemsDataChanged;

        public void ClearHandle()
        {
            ItemsDataChanged = null;
        }

        public void CallChanged()
        {
            if (ItemsDataChanged != null)
            {
                ItemsDataChanged();
            }
        }
        #region rectangle
        System.Windows.Media.RectangleGeometry rectangleGeometry;
        /// <summary>
        /// Plain storage that raises no change notice.
        /// </summary>
        public System.Windows.Media.RectangleGeometry RectangleGeometry
        {
            get { return rectangleGeometry; }
            set { rectangleGeometry = value; }
        }
        #endregion
    }
    public class AppItemModel : ViewModelBase
    {
        public AppTypeModel ParentVM;
        private string appName;
        private string appSize;
        private string appPath;
        private string appExeName;

        private string appIcon = @"/XiaoXin.Common;component/CustomResources/Work/defaultAppIcon.png";
        private string appId;
        private string appver;
        private string appurl;

        /// <summary>
        /// Default type is STANDALONE (2), and the default apptypeuri is the same web icon that the
        /// AppType setter picks for 2.
        /// </summary>
        private int iappType = (int)appType.STANDALONE;
        private string apptypeuri = "/XiaoXin.Common;component/CustomResources/Work/apptype_web.png";

        private bool isDownLoading;
        private bool isUnZip;
        private bool isInstalling;

        private bool isDefault;
        /// <summary>
        /// Public fields: writing them directly skips the PlatformMark and PlatformName change
        /// notices.
        /// </summary>
        public string platformMark;
        public string platformName;

        public DragEditItem ItemControl;

        public AppTypeModel CurrentInVM;

        private bool isAdded;
        public AppItemModel TempControlVM;

        public bool IsTemp;

        public Point MouseDownPosition = new Point();

        /// <summary>
        /// Shows the default icon until an AppIcon header load reports a non-blank path.
        /// </summary>
        private string headerUri = "/XiaoXin.Common;component/CustomResources/Work/defaultAppIcon.png";


        private Visibility processVisibility = Visibility.Collapsed;

        private Visibility installProceddVisibility = Visibility.Collapsed;

        private long appCurrentSize = 0;

        public string AppName
        {
            get { return appName; }
            set
            {
                appName = value;
                // Pinyin follows every AppName change; the XML constructor sets it once more right
                // after.
                Pinyin = XiaoXin.Core.Helpers.ChineseCharHelper.GetPinyin(appName);
                RaisePropertyChanged("AppName");
            }
        }

        public string AppSize
        {
            get
            {
                return appSize;
            }
            set
            {
                appSize = value;
                RaisePropertyChanged("AppSize");
            }
        }

        public string AppPath
        {
            get
            {
                return appPath;
            }
            set
            {
                appPath = value;
                RaisePropertyChanged("AppPath");
            }
        }

        public string AppIcon
        {
            get
            {
                return appIcon;
            }
            set
            {
                // Raises no notice for AppIcon itself. Each set creates a new
                // SiYeCaoAppHeaderManager, and its callback replaces HeaderURI only with a
                // non-blank path, so a load that reports nothing keeps the current picture.
                appIcon = value;
                XiaoXin.Core.SiYeCao.SiYeCaoAppHeaderManager manger = new XiaoXin.Core.SiYeCao.SiYeCaoAppHeaderManager();
                manger.LoadHeader(appIcon, imagePath =>
                {
                    if (!string.IsNullOrWhiteSpace(imagePath))
                    {
                        HeaderURI = imagePath;
                    }
                });
            }
        }

        public string HeaderURI
        {
            get
            {
                return headerUri;
            }
            set
            {
                headerUri = value;
                RaisePropertyChanged("HeaderURI");
            }
        }

        public string AppExeName
        {
            get
            {
                return appExeName;
            }
            set
            {
                appExeName = value;
                RaisePropertyChanged("AppExeName");
            }
        }

        public int AppType
        {
            get
            {
                return iappType;
            }
            set
            {
                iappType = value;
                RaisePropertyChanged("AppType");
                // Maps types to icons: 1 and 2 give the web icon, 3 gives the green icon, and any
                // other value gives null. For example, AppType 3 shows apptype_green.png.
                if (iappType == 1)//web应用
                {
                    AppTypeUri = "/XiaoXin.Common;component/CustomResources/Work/apptype_web.png";
                }
                else if (iappType == (int)appType.STANDALONE)//native应用
                {
                    AppTypeUri = "/XiaoXin.Common;component/CustomResources/Work/apptype_web.png";
                }
                else if (iappType == (int)appType.PACKAGE)//应用类型
                {
                    AppTypeUri = "/XiaoXin.Common;component/CustomResources/Work/apptype_green.png";
                }
                else
                {
                    AppTypeUri = null;
                }
            }
        }

        public string AppTypeUri
        {
            get
            {
                return apptypeuri;
            }
            set
            {
                apptypeuri = value;
                RaisePropertyChanged("AppTypeUri");
            }
        }

        public string AppId
        {
            get
            {
                return appId;
            }
            // Raises no change notice.
            set
            {
                appId = value;
            }
        }

        public string AppVer
        {
            get
            {
                // Null or empty versions read as "0". For example, an item built from XML with no
                // AppVer reports "0".
                if (!string.IsNullOrEmpty(appver))
                {
                    return appver;
                }
                return "0";
            }
            set
            {
                appver = value;
                RaisePropertyChanged("AppVer");
            }
        }

        public string AppUrl
        {
            get
            {
                return appurl;
            }
            set
            {
                appurl = value;
                RaisePropertyChanged("AppUrl");
            }
        }

        public bool IsAdded
        {
            get
            {
                return isAdded;
            }
            set
            {
                isAdded = value;
                RaisePropertyChanged("IsAdded");
            }
        }

        public bool IsDownLoading
        {
            get
            {
                return isDownLoading;
            }
            set
            {
                isDownLoading = value;
                // The download flag drives ProcessVisibility: true shows the progress, false
                // collapses it.
                if (isDownLoading)
                {
                    ProcessVisibility = Visibility.Visible;
                }
                else
                {
                    ProcessVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("IsDownLoading");
            }
        }

        public bool IsUnZip
        {
            get
            {
                return isUnZip;
            }
            set
            {
                // Raises no change notice.
                isUnZip = value;
            }
        }

        public bool IsInstalling
        {
            get
            {
                return isInstalling;
            }
            set
            {
                isInstalling = value;
                // The install flag drives InstallProceddVisibility in the same way.
                if (isInstalling)
                {
                    InstallProceddVisibility = Visibility.Visible;
                }
                else
                {
                    InstallProceddVisibility = Visibility.Collapsed;
                }
                RaisePropertyChanged("IsInstalling");
            }
        }

        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                isDefault = value;
            }
        }

        public string PlatformMark
        {
            get
            {
                return platformMark;
            }
            set
            {
                platformMark = value;
                RaisePropertyChanged("PlatformMark");
            }
        }

        public string PlatformName
        {
            get
            {
                // A non-null name gets a fixed prefix, so an empty name yields just the prefix,
                // while null stays null.
                if (platformName != null)
                {
                    return "来源于" + platformName;
                }
                return platformName;
            }
            set
            {
                platformName = value;
                RaisePropertyChanged("PlatformName");
            }
        }

        public string Pinyin { get; set; }

        public Visibility ProcessVisibility
        {
            get
            {
                return processVisibility;
            }
            set
            {
                processVisibility = value;
                RaisePropertyChanged("ProcessVisibility");
            }
        }

        public Visibility InstallProceddVisibility
        {
            get
            {
                return installProceddVisibility;
            }
            set
            {
                installProceddVisibility = value;
                RaisePropertyChanged("InstallProceddVisibility");
            }
        }

        public long AppCurrentSize
        {
            get
            {
                return appCurrentSize;
            }
            set
            {
                appCurrentSize = value;
                RaisePropertyChanged("AppCurrentSize");
            }
        }

        #region rectangle
        System.Windows.Media.RectangleGeometry rectangleGeometry;
        public System.Windows.Media.RectangleGeometry RectangleGeometry
        {
            get { return rectangleGeometry; }
            set { rectangleGeometry = value; }
        }
        #endregion

        /// <summary>
        /// Leaves every field at its default apart from ParentVM.
        /// </summary>
        public AppItemModel(AppTypeModel parentVM)
        {
            ParentVM = parentVM;
        }

        /// <summary>
        /// appitem must not be null. AppIcon is assigned only when non-blank, so a blank icon keeps
        /// the default picture and starts no header load.
        /// </summary>
        public AppItemModel(XMLAppItem appitem, AppTypeModel parentVM)
        {
            ParentVM = parentVM;
            AppName = appitem.AppName;
            Pinyin = XiaoXin.Core.Helpers.ChineseCharHelper.GetPinyin(AppName);
            AppExeName = appitem.AppExeName;
            AppSize = appitem.AppSize;
            if (!string.IsNullOrWhiteSpace(appitem.AppIcon))
            {
                AppIcon = appitem.AppIcon;
            }
            AppPath = appitem.AppExePath;
            // Setting AppType here also sets AppTypeUri.
            AppType = appitem.AppType;
            AppId = appitem.AppId;
            AppVer = appitem.AppVer;
            AppUrl = appitem.AppUrl;
        }

        /// <summary>
        /// The values of AppType that are installed from a download.
        /// </summary>
        public enum appType
        {
            /// <summary>
            /// Type 1 has no member here; the AppType setter compares it as a literal.
            /// </summary>
            STANDALONE = 2,
            PACKAGE = 3
        }
    }
}
