using GalaSoft.MvvmLight;
using XiaoXin.Contacts.ViewModel;

namespace MeldeVel.Huihua
{
    /// <summary>
    /// The web message page's entry of the message page.
    /// </summary>
    public class MsgCenterViewModel : ViewModelBase
    {
    }

    /// <summary>
    /// What the message page shows for the chosen recent entry: the conversation's item, the
    /// friend requests, or the web message page.
    /// </summary>
    public class HuihuaViewModel : ViewModelBase
    {
        private readonly MsgCenterViewModel msgCenter = new MsgCenterViewModel();
        private object currentModel;

        public object CurrentModel
        {
            get { return currentModel; }
            set
            {
                currentModel = value;
                RaisePropertyChanged("CurrentModel");
            }
        }

        public void InitData(CheckeMsgModel model)
        {
            if (model == null)
            {
                CurrentModel = null;
            }
            else if (model.MsgType == ContactType.Web)
            {
                CurrentModel = msgCenter;
            }
            else
            {
                CurrentModel = model.Item;
            }
        }
    }
}
