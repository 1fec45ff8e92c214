/*
 * Fetches the signed-in user's quick links and unread system-message count over HTTP and exposes
 * them for binding, along with the user's header data. CommonLinkManager.InitData fills the full
 * link list, and QuickLinkViewModel.InitData filters it by type into its own collection, so the
 * view model shows nothing until the manager has been filled. PerHeaderViewModel takes the name
 * and sign from the login info and loads the picture of the user's own contact item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using XiaoXin.Core;
using XiaoXin.Core.Data;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.QuickLink.ViewModel
{
    public class QuickLinkItem
    {
        public string name { get; set; }
        public string url { get; set; }
        public int type { get; set; }
    }

    /// <summary>
    /// All quick links of the signed-in user, as the school server gives them.
    /// </summary>
    public class CommonLinkManager
    {
        public static readonly CommonLinkManager Mnger = new CommonLinkManager();
        /// <summary>
        /// InitData replaces this list rather than changing it, so a caller holding the old
        /// reference keeps the old links.
        /// </summary>
        public List<QuickLinkItem> Links = new List<QuickLinkItem>();

        public bool InitData()
        {
            HttpResult result;
            QuickLinkItem[] links;
            bool ok = SiYeCaoHttpProxy.HttpGet("quicklinks?uid=" + SiYeCaoHttpProxy.Uid, out result, out links);
            // A failed request leaves an empty list, not the previous links.
            Links = ok ? links.ToList() : new List<QuickLinkItem>();
            return ok;
        }
    }

    /// <summary>
    /// The quick links of one type, the count of unread system messages, and the web message page.
    /// </summary>
    public class QuickLinkViewModel : ViewModelBase
    {
        public static readonly QuickLinkViewModel QuickLink = new QuickLinkViewModel();
        private int unReadSysCount;

        public QuickLinkViewModel()
        {
            Links = new ObservableCollection<QuickLinkItem>();
        }

        public ObservableCollection<QuickLinkItem> Links { get; private set; }

        public int UnReadSysCount
        {
            get { return unReadSysCount; }
            set
            {
                unReadSysCount = value;
                RaisePropertyChanged("UnReadSysCount");
            }
        }

        public void InitData(int type)
        {
            // Clearing first means each call shows only the given type. A type that no link has
            // leaves the list empty.
            Links.Clear();
            foreach (QuickLinkItem link in CommonLinkManager.Mnger.Links.Where(l => l.type == type))
            {
                Links.Add(link);
            }
        }

        public void UpdateUnSysReadMsg()
        {
            HttpResult result;
            Dictionary<string, int> data;
            // A failed request shows a count of 0.
            UnReadSysCount = SiYeCaoHttpProxy.HttpGet("unreadmsg?uid=" + SiYeCaoHttpProxy.Uid, out result, out data) ? data["count"] : 0;
        }

        /// <summary>
        /// The signed address of the web message page.
        /// </summary>
        public string GetLinkClick()
        {
            // Passes the page's fixed title and its address from SiYeCaoURLConfig, and returns
            // getAuthenticationSecurity's result unchanged.
            return ServiceUtils.getAuthenticationSecurity(new[] { "消息中心", SiYeCaoURLConfig.MsgCenterUrl });
        }
    }
}

namespace XiaoXin.Header.ViewModel
{
    /// <summary>
    /// The signed-in user's name, sign and picture.
    /// </summary>
    public class PerHeaderViewModel : ViewModelBase
    {
        public static readonly PerHeaderViewModel UserHeader = new PerHeaderViewModel();
        private string userName;
        private string userSign;
        private string headerPath;

        public string UserName
        {
            get { return userName; }
            set
            {
                userName = value;
                RaisePropertyChanged("UserName");
            }
        }

        public string UserSign
        {
            get { return userSign; }
            set
            {
                userSign = value;
                RaisePropertyChanged("UserSign");
            }
        }

        public string HeaderPath
        {
            get { return headerPath; }
            set
            {
                headerPath = value;
                RaisePropertyChanged("HeaderPath");
            }
        }

        public void InitData()
        {
            SiYeCaoLoginInfo info = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo;
            // Name and sign are read straight from LoginInfo, so InitData must run after sign-in
            // has filled it.
            UserName = info.userName;
            UserSign = info.userSign;
            // Looks up the user's own item by the bare JID built from fleafUid. When that item is
            // not loaded, HeaderPath keeps its earlier value.
            SiYeCaoOrgItemViewModel me = SiYeCaoUserManager.SiYeCaoMnger.GetUser(SiYeCaoURLConfig.GetJid(info.fleafUid).Bare);
            if (me != null)
            {
                // HeaderPath is set only when LoadHeader calls back with a path.
                new SiYeCaoAppHeaderManager().LoadHeader(me.TreeItem.icon, path => HeaderPath = path);
            }
        }
    }
}
