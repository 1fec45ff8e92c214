using GalaSoft.MvvmLight;
using XiaoXin.Core.SiYeCao;

namespace MeldeVel.Lianxiren
{
    /// <summary>
    /// The contact chosen in one of the lists, shown beside them.
    /// </summary>
    public class LianxirenViewModel : ViewModelBase
    {
        private SiYeCaoOrgItemViewModel currentItem;

        public SiYeCaoOrgItemViewModel CurrentItem
        {
            get { return currentItem; }
            set
            {
                currentItem = value;
                RaisePropertyChanged("CurrentItem");
            }
        }

        public void InitData(SiYeCaoOrgItemViewModel item)
        {
            CurrentItem = item;
        }
    }
}
