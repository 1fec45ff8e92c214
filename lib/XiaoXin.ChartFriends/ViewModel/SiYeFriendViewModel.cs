using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.XMessage;

namespace XiaoXin.ChartFriends.ViewModel
{
    /// <summary>
    /// The user's friends, also kept in the user manager so that their messages find them. A friend
    /// already known (from the org chart) keeps its item, so that it has one conversation.
    /// </summary>
    public class SiYeFriendViewModel : ViewModelBase
    {
        public static readonly SiYeFriendViewModel FriendsViewModel = new SiYeFriendViewModel();

        SiYeFriendViewModel()
        {
            Friends = new ObservableCollection<SiYeCaoOrgItemViewModel>();
        }

        public ObservableCollection<SiYeCaoOrgItemViewModel> Friends { get; private set; }

        /// <summary>
        /// False, with the list left as it was, when the fetch fails. A new list is announced
        /// with BlcakOrwhite_SiYeCao, so that open conversations are brought in line with it.
        /// </summary>
        public bool InitData()
        {
            SiYeCaoUser[] friends;
            if (!new SiYeCaoFriendProxy().GetFriendList(out friends))
            {
                return false;
            }
            Friends.Clear();
            SiYeCaoUserManager.SiYeCaoMnger.Friends.Clear();
            foreach (SiYeCaoUser f in friends)
            {
                SiYeCaoOrgItemViewModel item = SiYeCaoUserManager.SiYeCaoMnger.GetUser(SiYeCaoURLConfig.GetJid(f.userId.ToString()).Bare) ?? new SiYeCaoOrgItemViewModel(f);
                Friends.Add(item);
                SiYeCaoUserManager.SiYeCaoMnger.Friends.Add(item);
            }
            XMessageManager.MessageMnger.XSend<string>("friends", XMessageType.BlcakOrwhite_SiYeCao);
            return true;
        }
    }
}
