using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using XiaoXin.Core.Data;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.XMessage;
using XiaoXin.History.Message.View;

namespace XiaoXin.Contacts.ViewModel
{
    public enum ContactType
    {
        Person,
        Group,
        CheckMsg,
        Web
    }

    /// <summary>
    /// An entry of the recent list: a conversation (Item is its SiYeCaoOrgItemViewModel), the
    /// friend requests (Item is their CheckMsgWindowViewModel) or the web message page.
    /// </summary>
    public class CheckeMsgModel : ViewModelBase
    {
        public ContactType MsgType { get; set; }
        public string Name { get; set; }
        public object Item { get; set; }
    }

    /// <summary>
    /// The recent list. OpenChartView adds the contact's entry when it is missing and selects it;
    /// a message received adds its conversation's entry without selecting it.
    /// </summary>
    public class CurrentContactViewModel : ViewModelBase
    {
        public static readonly CurrentContactViewModel CurrentContactVM = new CurrentContactViewModel();
        private static readonly string[] chartTypes = { "teacher", "parent", "student", "user", "forum" };
        public readonly CheckMsgWindowViewModel CheckMsgVM = new CheckMsgWindowViewModel();
        private CheckeMsgModel selectedItem;

        CurrentContactViewModel()
        {
            Items = new ObservableCollection<CheckeMsgModel>();
            XMessageManager.MessageMnger.XRegister<object>(this, XMessageType.OpenChartView, OpenChart);
            XMessageManager.MessageMnger.XRegister<SiYeCaoOrgItemViewModel>(this, XMessageType.ReceiveChartMsg, item => GetEntry(item));
        }

        public ObservableCollection<CheckeMsgModel> Items { get; private set; }

        public CheckeMsgModel SelectedItem
        {
            get { return selectedItem; }
            set
            {
                selectedItem = value;
                RaisePropertyChanged("SelectedItem");
            }
        }

        public void InitData()
        {
            Items.Clear();
            Items.Add(new CheckeMsgModel { MsgType = ContactType.Web, Name = "消息中心" });
            Items.Add(new CheckeMsgModel { MsgType = ContactType.CheckMsg, Name = "验证消息", Item = CheckMsgVM });
        }

        /// <summary>
        /// Empties the list; the registrations stay for the next user.
        /// </summary>
        public override void Cleanup()
        {
            SelectedItem = null;
            Items.Clear();
        }

        public void Remove(CheckeMsgModel entry)
        {
            Items.Remove(entry);
            XMessageManager.MessageMnger.XSend<object>(entry.Item, XMessageType.RefreshName_Image_SiYeCao);
        }

        /// <summary>
        /// Only the kinds that have a conversation (people and groups) get an entry; a school,
        /// department or class node gets none.
        /// </summary>
        private void OpenChart(object obj)
        {
            SiYeCaoOrgItemViewModel item = obj as SiYeCaoOrgItemViewModel;
            if (chartTypes.Contains(item.Type))
            {
                SelectedItem = GetEntry(item);
            }
        }

        private CheckeMsgModel GetEntry(SiYeCaoOrgItemViewModel item)
        {
            CheckeMsgModel entry = Items.FirstOrDefault(m => m.Item == item);
            if (entry == null)
            {
                entry = new CheckeMsgModel { MsgType = item.Type == "forum" ? ContactType.Group : ContactType.Person, Name = item.Name, Item = item };
                Items.Add(entry);
            }
            return entry;
        }
    }

    /// <summary>
    /// The friend requests fetched at sign-in; GetNewCheckMsg refreshes them.
    /// </summary>
    public class CheckMsgWindowViewModel : ViewModelBase
    {
        public CheckMsgWindowViewModel()
        {
            Items = new ObservableCollection<AuthorDataItem>();
            XMessageManager.MessageMnger.XRegister<object>(this, XMessageType.GetNewCheckMsg, o => Refresh());
        }

        public ObservableCollection<AuthorDataItem> Items { get; private set; }

        public void Refresh()
        {
            Items.Clear();
            foreach (AuthorDataItem item in SiYeCaoUserManager.SiYeCaoMnger.ApplyFriends ?? new AuthorDataItem[0])
            {
                Items.Add(item);
            }
        }
    }

    /// <summary>
    /// The user's groups, each a SiYeCaoOrgItemViewModel of type "forum", also kept in the user
    /// manager so that their messages find them. A group already known keeps its item.
    /// </summary>
    public class GroupListViewModel : ViewModelBase
    {
        public static readonly GroupListViewModel GroupList = new GroupListViewModel();

        GroupListViewModel()
        {
            Groups = new ObservableCollection<SiYeCaoOrgItemViewModel>();
        }

        public ObservableCollection<SiYeCaoOrgItemViewModel> Groups { get; private set; }

        public bool InitData()
        {
            SiYeCaoUser[] groups;
            bool ok = new SiYeCaoFriendProxy().GetGroupList(out groups);
            Groups.Clear();
            SiYeCaoUserManager.SiYeCaoMnger.Groups.Clear();
            foreach (SiYeCaoUser g in groups ?? new SiYeCaoUser[0])
            {
                SiYeCaoOrgItemViewModel item = SiYeCaoUserManager.SiYeCaoMnger.GetUser(SiYeCaoURLConfig.GetJid(g.userId.ToString()).Bare) ?? new SiYeCaoOrgItemViewModel(g);
                Groups.Add(item);
                SiYeCaoUserManager.SiYeCaoMnger.Groups.Add(item);
            }
            return ok;
        }
    }

    /// <summary>
    /// The open message-history windows.
    /// </summary>
    public class ChartHistroyFactoryForSiYeCao
    {
        public static List<SiYeCaoPersonHistoryView> ChartHisLst = new List<SiYeCaoPersonHistoryView>();
        public static List<SiYeCaoGroupHistoryView> GroupHisLst = new List<SiYeCaoGroupHistoryView>();

        public static void OpenHistory(SiYeCaoOrgItemViewModel item)
        {
            if (item.Type == "forum")
            {
                SiYeCaoGroupHistoryView view = new SiYeCaoGroupHistoryView(item);
                GroupHisLst.Add(view);
                view.Closed += (s, e) => GroupHisLst.Remove(view);
                view.Show();
            }
            else
            {
                SiYeCaoPersonHistoryView view = new SiYeCaoPersonHistoryView(item);
                ChartHisLst.Add(view);
                view.Closed += (s, e) => ChartHisLst.Remove(view);
                view.Show();
            }
        }
    }
}
