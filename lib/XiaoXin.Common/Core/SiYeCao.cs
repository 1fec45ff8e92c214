/*
 * Connects the client to the school server and its chat: the JSON shapes the server returns, a
 * shared user manager holding what was fetched, view models for people, groups and conversations,
 * the HTTP calls, the avatar cache and the XMPP connection. SiYeCaoHttpProxy.Login must run first,
 * because it fills LoginInfo. Its fleafUid is sent as uid by every later call, and its
 * fleafXmppServer forms every Jid. Fetched people become SiYeCaoOrgItemViewModel items in the
 * manager's lists. GetUser finds them by bare Jid, so outgoing sends and incoming XMPP messages
 * reach the one conversation each item owns.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using agsXMPP;
using agsXMPP.protocol.client;
using GalaSoft.MvvmLight;
using Newtonsoft.Json.Linq;
using XiaoXin.Core.Config;
using XiaoXin.Core.Data;

namespace XiaoXin.Core.Data
{
    /// <summary>
    /// The outcome of a call to the school server: code 0 is success, -1 no answer.
    /// </summary>
    public class HttpResult
    {
        /// <summary>
        /// HttpGet sets this to -1 first and replaces it with the server's code only when an answer
        /// was parsed.
        /// </summary>
        public int code;
        public string msg;
        /// <summary>
        /// The raw answer text; it stays null when the download itself failed.
        /// </summary>
        public string Content;
    }

    /// <summary>
    /// A friend request.
    /// </summary>
    public class AuthorDataItem
    {
        public long userId { get; set; }
        public string name { get; set; }
        public string remark { get; set; }
    }
}

namespace XiaoXin.Core.SiYeCao
{
    #region 服务器数据
    public class SiYeCaoLoginInfo
    {
        public string accountId;
        public string password;
        public string userName;
        public string schoolName;
        public string schoolId;
        public string fleafServer;
        /// <summary>
        /// The domain of every Jid made by GetJid and the server the XMPP connection opens.
        /// </summary>
        public string fleafXmppServer;
        /// <summary>
        /// The user's server id: sent as uid by later calls, skipped among group members in Send,
        /// and kept as SiYeCao_UserId.
        /// </summary>
        public string fleafUid;
        public string userSign;
        public bool isSingleSchoolCloudDisk;
    }

    /// <summary>
    /// A person, or a group when roles is "forum" (members holds its people).
    /// </summary>
    public class SiYeCaoUser
    {
        public string name;
        public long userId;
        public string roles;
        public string icon;
        /// <summary>
        /// Only read for groups: Send addresses each id here except the user's own.
        /// </summary>
        public long[] members;
    }

    /// <summary>
    /// A node of the org chart: a department or class with children, or a person (id is the
    /// user's id, type the role).
    /// </summary>
    public class SiYeCaoTreeItem
    {
        /// <summary>
        /// GetJid turns this into an address, and a group's id also travels as the message subject.
        /// </summary>
        public string id;
        public string name;
        public string type;
        public string icon;
        public SiYeCaoTreeItem[] children;
    }

    public class SiYeCaoOrgChartJsonTop
    {
        public SiYeCaoTreeItem[] treeList;
    }

    public class SiYeCaoOrgChartList
    {
        public SiYeCaoUser[] list;
        public SiYeCaoUser[] teacher;
    }

    public class SiYeCaoUserInfo
    {
        public string SpaceStatus;
        public string SchoolName;
    }
    #endregion

    /// <summary>
    /// The signed-in user and everything fetched for them: the org chart's people (Users), the
    /// teachers (Users1), friends and groups.
    /// </summary>
    public class SiYeCaoUserManager
    {
        public static readonly SiYeCaoUserManager SiYeCaoMnger = new SiYeCaoUserManager();

        public SiYeCaoLoginInfo LoginInfo = new SiYeCaoLoginInfo();
        public List<SiYeCaoOrgItemViewModel> Users = new List<SiYeCaoOrgItemViewModel>();
        public List<SiYeCaoOrgItemViewModel> Users1 = new List<SiYeCaoOrgItemViewModel>();
        public List<SiYeCaoOrgItemViewModel> Friends = new List<SiYeCaoOrgItemViewModel>();
        public List<SiYeCaoOrgItemViewModel> Groups = new List<SiYeCaoOrgItemViewModel>();
        public SiYeCaoOrgChartJsonTop OrgChart;
        public SiYeCaoOrgChartList OrgChartList;
        public AuthorDataItem[] ApplyFriends;

        /// <summary>
        /// Everyone and every group known, from all the lists.
        /// </summary>
        public IEnumerable<SiYeCaoOrgItemViewModel> AllUsers
        {
            // The order decides GetUser's result: a Jid in Users is found before the same Jid in
            // Friends or Groups. Concat is lazy, so each enumeration reads the lists as they are
            // at that moment.
            get { return Users.Concat(Users1).Concat(Friends).Concat(Groups); }
        }

        public SiYeCaoOrgItemViewModel GetUser(string bareJid)
        {
            // A linear search that returns null when no list holds the Jid. Example: the bare Jid
            // "42@" plus fleafXmppServer matches an item whose TreeItem.id is "42".
            return AllUsers.FirstOrDefault(u => u.Jid == bareJid);
        }

        /// <summary>
        /// Drops what was fetched for the user; LoginInfo stays for the sign-out calls.
        /// </summary>
        public void ClearDataWhenChangeUser()
        {
            // Once the lists are emptied, GetUser finds nobody, so incoming XMPP messages are
            // dropped until the lists are filled again.
            Users.Clear();
            Users1.Clear();
            Friends.Clear();
            Groups.Clear();
            OrgChart = null;
            OrgChartList = null;
            ApplyFriends = null;
        }
    }

    /// <summary>
    /// One person or group as shown in the lists. It wraps a tree node for its name, type, id and
    /// icon, and owns its unread count, selection and single conversation.
    /// </summary>
    public class SiYeCaoOrgItemViewModel : ViewModelBase
    {
        public SiYeCaoTreeItem TreeItem;
        public SiYeCaoUser User;
        private string headerPath;
        private bool isSelected;
        private int unReadCount;
        private SiYeCaoChartViewModel chartVM;

        /// <summary>
        /// Builds a childless node from a friend or group record, so both kinds read the same way;
        /// Children stays null here.
        /// </summary>
        public SiYeCaoOrgItemViewModel(SiYeCaoUser user)
        {
            User = user;
            TreeItem = new SiYeCaoTreeItem { id = user.userId.ToString(), name = user.name, type = user.roles, icon = user.icon };
        }

        /// <summary>
        /// Wraps the node and, recursively, all its descendants; a missing children array gives an
        /// empty list. User stays null for chart items.
        /// </summary>
        public SiYeCaoOrgItemViewModel(SiYeCaoTreeItem item)
        {
            TreeItem = item;
            Children = (item.children ?? new SiYeCaoTreeItem[0]).Select(c => new SiYeCaoOrgItemViewModel(c)).ToList();
        }

        public List<SiYeCaoOrgItemViewModel> Children { get; private set; }

        public string Type
        {
            get { return TreeItem.type; }
        }

        public string Name
        {
            get { return TreeItem.name; }
        }

        public string Jid
        {
            // Rebuilt on every read from the current LoginInfo, so it depends on a signed-in user.
            get { return SiYeCaoURLConfig.GetJid(TreeItem.id).Bare; }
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

        public bool IsSelected
        {
            get { return isSelected; }
            set
            {
                isSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        public int UnReadCount
        {
            get { return unReadCount; }
            set
            {
                unReadCount = value;
                RaisePropertyChanged("UnReadCount");
            }
        }

        /// <summary>
        /// The conversation with this person or group, made when first asked for.
        /// </summary>
        public SiYeCaoChartViewModel ChartVM
        {
            get
            {
                // Created on first use and then kept, so sent and received messages gather in one
                // Messages list for the item's lifetime.
                if (chartVM == null)
                {
                    chartVM = new SiYeCaoChartViewModel(this);
                }
                return chartVM;
            }
        }

        public void LoadHeader()
        {
            // The callback runs on a pool thread, so HeaderPath's change is raised from there.
            new SiYeCaoAppHeaderManager().LoadHeader(TreeItem.icon, path => HeaderPath = path);
        }
    }

    public class SiYeCaoChartMessage
    {
        public string Sender { get; set; }
        public string Text { get; set; }
        public DateTime Time { get; set; }

        public override string ToString()
        {
            // Example: sender "A" at 14:05:09 gives "A  14:05:09", a CR LF, then the text.
            return Sender + "  " + Time.ToString("HH:mm:ss") + "\r\n" + Text;
        }
    }

    /// <summary>
    /// A conversation: its messages, the text being written, and sending over XMPP. A group's
    /// message goes to each member, with the group's id as subject. A message received is
    /// announced with ReceiveChartMsg, so that the recent list shows the conversation.
    /// </summary>
    public class SiYeCaoChartViewModel : ViewModelBase
    {
        /// <summary>
        /// Its Type selects group sending, its TreeItem.id is the address, and Receive raises its
        /// unread count.
        /// </summary>
        public readonly SiYeCaoOrgItemViewModel Owner;
        /// <summary>
        /// While this is true, received messages add no unread count; it is set from outside this
        /// class.
        /// </summary>
        public bool IsActive;
        private string inputText;

        public SiYeCaoChartViewModel(SiYeCaoOrgItemViewModel owner)
        {
            Owner = owner;
            Messages = new ObservableCollection<SiYeCaoChartMessage>();
        }

        public ObservableCollection<SiYeCaoChartMessage> Messages { get; private set; }

        public int CurrentControlPage { get; set; }

        public string InputText
        {
            get { return inputText; }
            set
            {
                inputText = value;
                RaisePropertyChanged("InputText");
            }
        }

        /// <summary>
        /// Nothing is sent while the XMPP session is down; the text stays in the box.
        /// </summary>
        public void Send()
        {
            // Empty or whitespace-only text is ignored as well.
            if (string.IsNullOrWhiteSpace(InputText) || XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.AgsXmpp.XmppConnectionState != XmppConnectionState.SessionStarted)
            {
                return;
            }
            SiYeCaoLoginInfo info = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo;
            // A group has no address of its own, so one message goes to each member. The subject
            // carries the group id, so receiving clients route the message to the group.
            if (Owner.Type == "forum")
            {
                // The user's own id is skipped by comparing its text with fleafUid. If the user is
                // the only member, nothing is sent, yet the message is still added below.
                foreach (long uid in Owner.User.members.Where(m => m.ToString() != info.fleafUid))
                {
                    XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.Send(SiYeCaoURLConfig.GetJid(uid.ToString()), InputText, Owner.TreeItem.id);
                }
            }
            else
            {
                XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.Send(SiYeCaoURLConfig.GetJid(Owner.TreeItem.id), InputText, null);
            }
            // Shown with the user's name and local time; nothing here confirms delivery.
            Messages.Add(new SiYeCaoChartMessage { Sender = info.userName, Text = InputText, Time = DateTime.Now });
            InputText = "";
        }

        public void Receive(string sender, string text)
        {
            // The XMPP client calls this through the dispatcher, so the collection and the count
            // change on the UI thread.
            Messages.Add(new SiYeCaoChartMessage { Sender = sender, Text = text, Time = DateTime.Now });
            if (!IsActive)
            {
                Owner.UnReadCount++;
            }
            // Sent for every received message, even while the conversation is open.
            XiaoXin.Core.XMessage.XMessageManager.MessageMnger.XSend<SiYeCaoOrgItemViewModel>(Owner, XiaoXin.Core.XMessage.XMessageType.ReceiveChartMsg);
        }
    }

    public class SiYeCaoURLConfig
    {
        public static string SiYeCao_UserId;
        public static string SiYeCao_Password;

        public static string BaseUrl
        {
            get { return "http://" + MainConstantConfig.IP + ":" + MainConstantConfig.Port + "/"; }
        }

        public static string MsgCenterUrl
        {
            get { return BaseUrl + "msgcenter"; }
        }

        public static Jid GetJid(string uid)
        {
            // The uid becomes the user part and fleafXmppServer the domain, so LoginInfo must
            // already be filled by sign-in.
            return new Jid(uid + "@" + SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer);
        }
    }

    /// <summary>
    /// The school server's calls. Each answer is {code, msg, data}; what is fetched is kept in
    /// the user manager.
    /// </summary>
    public class SiYeCaoHttpProxy
    {
        /// <summary>
        /// Every failure returns false. A download or parse error is logged, and code stays -1 with
        /// the cannot-connect text. A nonzero code keeps the server's code and msg and is not
        /// logged. data is converted from the answer's data field only when code is 0; otherwise it
        /// stays default.
        /// </summary>
        public static bool HttpGet<T>(string path, out HttpResult result, out T data)
        {
            data = default(T);
            // This is preset so that a caller reading result after an exception sees -1 and the
            // cannot-connect message.
            result = new HttpResult { code = -1, msg = "无法连接服务器" };
            try
            {
                using (WebClient wc = new WebClient())
                {
                    wc.Encoding = Encoding.UTF8;
                    // path is appended as given, so callers must escape their own query values.
                    result.Content = wc.DownloadString(SiYeCaoURLConfig.BaseUrl + path);
                }
                JObject json = JObject.Parse(result.Content);
                result.code = (int)json["code"];
                result.msg = (string)json["msg"];
                if (result.code != 0)
                {
                    return false;
                }
                data = json["data"].ToObject<T>();
                return true;
            }
            catch (Exception ex)
            {
                XiaoXin_Core_Log.WriteLog(path + " 请求失败: " + ex.Message);
                return false;
            }
        }

        public static string Uid
        {
            // Empty before sign-in; the value is escaped for use in a query.
            get { return Uri.EscapeDataString(SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafUid ?? ""); }
        }

        /// <summary>
        /// The sign-in call: fills LoginInfo and the XMPP credentials.
        /// </summary>
        public bool Login(string account, string password, out HttpResult result)
        {
            SiYeCaoLoginInfo info;
            if (!HttpGet("login?account=" + Uri.EscapeDataString(account) + "&password=" + Uri.EscapeDataString(password), out result, out info))
            {
                return false;
            }
            // The answer's data becomes the login info. The password typed is put back in because
            // later code reads it from there, such as the signing in ServiceUtils.
            info.password = password;
            SiYeCaoUserManager.SiYeCaoMnger.LoginInfo = info;
            SiYeCaoURLConfig.SiYeCao_UserId = info.fleafUid;
            SiYeCaoURLConfig.SiYeCao_Password = password;
            return true;
        }

        public bool GetSiYeCaoOrgChart(out HttpResult result, out SiYeCaoOrgChartJsonTop root)
        {
            bool ok = HttpGet("orgchart?uid=" + Uid, out result, out root);
            // Stored even on failure, when root is null, so a failed fetch also clears the
            // previous chart.
            SiYeCaoUserManager.SiYeCaoMnger.OrgChart = root;
            return ok;
        }

        public bool GetSiYeCaoOrgChartNew(out HttpResult result, out SiYeCaoOrgChartList root)
        {
            bool ok = HttpGet("orgchartnew?uid=" + Uid, out result, out root);
            // Stored even on failure, when root is null, so a failed fetch also clears the
            // previous list.
            SiYeCaoUserManager.SiYeCaoMnger.OrgChartList = root;
            return ok;
        }

        public bool GetUserInfo(string uid, out SiYeCaoUserInfo info)
        {
            HttpResult result;
            return HttpGet("userinfo?uid=" + Uri.EscapeDataString(uid ?? ""), out result, out info);
        }
    }

    public class SiYeCaoFriendProxy
    {
        public bool GetApplyFriendList(ref AuthorDataItem[] items)
        {
            HttpResult result;
            // Because HttpGet treats items as out, the caller's array is replaced: null on
            // failure, the fetched list on success. ApplyFriends is set either way.
            bool ok = SiYeCaoHttpProxy.HttpGet("applyfriends?uid=" + SiYeCaoHttpProxy.Uid, out result, out items);
            SiYeCaoUserManager.SiYeCaoMnger.ApplyFriends = items;
            return ok;
        }

        public bool GetFriendList(out SiYeCaoUser[] friends)
        {
            HttpResult result;
            // Not stored here; SiYeFriendViewModel.InitData fills both friend lists from the
            // result.
            return SiYeCaoHttpProxy.HttpGet("friends?uid=" + SiYeCaoHttpProxy.Uid, out result, out friends);
        }

        public bool GetGroupList(out SiYeCaoUser[] groups)
        {
            HttpResult result;
            return SiYeCaoHttpProxy.HttpGet("groups?uid=" + SiYeCaoHttpProxy.Uid, out result, out groups);
        }

        public bool AddFriend(string friendUid, string remark, out HttpResult result)
        {
            object data;
            // The answer's data is read as a plain object and dropped, so only the success flag
            // and result matter.
            return SiYeCaoHttpProxy.HttpGet("addfriend?uid=" + SiYeCaoHttpProxy.Uid + "&friend=" + Uri.EscapeDataString(friendUid) + "&remark=" + Uri.EscapeDataString(remark ?? ""), out result, out data);
        }
    }

    public class SiYeCaoAppHeaderManager
    {
        /// <summary>
        /// Downloads the picture into the header cache once, then hands its local path on (from a
        /// worker thread). An address without a host is taken on the school server.
        /// </summary>
        public void LoadHeader(string iconUrl, Action<string> localPath)
        {
            // Empty addresses and resource paths of the XiaoXin.Common assembly are skipped, and
            // then the callback is never called.
            if (string.IsNullOrWhiteSpace(iconUrl) || iconUrl.StartsWith("/XiaoXin.Common;"))
            {
                return;
            }
            // Example: "/img/a.png" becomes BaseUrl followed by "img/a.png".
            string url = iconUrl.StartsWith("http") ? iconUrl : SiYeCaoURLConfig.BaseUrl + iconUrl.TrimStart('/');
            // The cache file is named after the last segment of the address's path.
            string path = ApplicationDataCacheDir.UserHeaderDir + "\\" + Path.GetFileName(new Uri(url).LocalPath);
            ThreadPool.QueueUserWorkItem(o =>
            {
                try
                {
                    // A file already in the cache is used as it is, without downloading it again.
                    if (!File.Exists(path))
                    {
                        Directory.CreateDirectory(ApplicationDataCacheDir.UserHeaderDir);
                        using (WebClient wc = new WebClient())
                        {
                            wc.DownloadFile(url, path);
                        }
                    }
                    // Runs on the pool thread, and is not reached when the download throws.
                    localPath(path);
                }
                catch (Exception ex)
                {
                    XiaoXin_Core_Log.WriteLog("头像下载失败: " + ex.Message);
                }
            });
        }
    }
}

namespace XiaoXin.Core.SiYeCaoXMPPClient
{
    using XiaoXin.Core.SiYeCao;

    /// <summary>
    /// The XMPP connection of the signed-in user. Incoming chat messages go to the conversation
    /// of their sender, or of their group when they carry its id as subject.
    /// </summary>
    public class SiYeCaoXMPPClient
    {
        public static readonly SiYeCaoXMPPClient Client = new SiYeCaoXMPPClient();

        public XmppClientConnection AgsXmpp = new XmppClientConnection();
        public List<string> MsgLog = new List<string>();

        SiYeCaoXMPPClient()
        {
            // Subscribed once, in the constructor of the single instance.
            AgsXmpp.OnMessage += AgsXmpp_OnMessage;
        }

        public void Login(string user, string password)
        {
            // Reads the server name from LoginInfo, so the HTTP sign-in must come first.
            AgsXmpp.Server = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer;
            AgsXmpp.Username = user;
            AgsXmpp.Password = password;
            // Opening only starts the connection; Send in the chat view model waits for
            // SessionStarted before using it.
            AgsXmpp.Open();
        }

        public void Send(Jid to, string text, string subject)
        {
            // The subject is null for a person and the group id for a group message.
            AgsXmpp.Send(new Message(to, text, subject));
        }

        private void AgsXmpp_OnMessage(object sender, Message msg)
        {
            if (msg.Body == null)
            {
                return;
            }
            // Locked because this handler may run on a different thread from other code that uses
            // MsgLog.
            lock (MsgLog)
            {
                MsgLog.Add(DateTime.Now.ToString("HH:mm:ss ") + msg.From.Bare + ": " + msg.Body);
            }
            SiYeCaoOrgItemViewModel from = SiYeCaoUserManager.SiYeCaoMnger.GetUser(msg.From.Bare);
            // When the message has a subject, it belongs to the group with that id, and the sender
            // only supplies the display name. Example: subject "7" looks up 7@ plus the XMPP
            // server. An unknown sender, or an unknown group, drops the message.
            SiYeCaoOrgItemViewModel item = msg.Subject == null ? from : SiYeCaoUserManager.SiYeCaoMnger.GetUser(SiYeCaoURLConfig.GetJid(msg.Subject).Bare);
            if (item != null)
            {
                // A sender found in no list is still shown, by the user part of its Jid, when the
                // group is known.
                string name = from == null ? msg.From.User : from.Name;
                // Sent to the UI thread, where the conversation's collection and the item's unread
                // count are changed.
                System.Windows.Application.Current.Dispatcher.BeginInvoke(new Action(() => item.ChartVM.Receive(name, msg.Body)));
            }
        }
    }
}
