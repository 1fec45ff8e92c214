/*
 * Rebuilds the chart's root nodes from the user manager singleton on each InitData call and, as a
 * side effect, refills the manager's two person lists. The tree is walked depth-first, so that
 * every node of a person type lands in Users, while the flat list and teacher arrays are merged
 * into Users1. One static instance exists, built by the private constructor.
 */
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.SiYeCao
{
    /// <summary>
    /// Builds the org chart's tree from what the user manager holds; its people go to Users, the
    /// teachers' list to Users1.
    /// </summary>
    public class SiyecaoOrgChartViewModel : ViewModelBase
    {
        public static readonly SiyecaoOrgChartViewModel OrgChart = new SiyecaoOrgChartViewModel();
        private static readonly string[] personTypes = { "teacher", "student", "parent" };

        SiyecaoOrgChartViewModel()
        {
            Roots = new ObservableCollection<SiYeCaoOrgItemViewModel>();
        }

        public ObservableCollection<SiYeCaoOrgItemViewModel> Roots { get; private set; }

        /// <summary>
        /// False when the user manager holds no org chart.
        /// </summary>
        public bool InitData()
        {
            SiYeCaoUserManager m = SiYeCaoUserManager.SiYeCaoMnger;
            Roots.Clear();
            // All three lists are emptied before the null check, so a missing chart leaves them
            // empty rather than stale.
            m.Users.Clear();
            m.Users1.Clear();
            if (m.OrgChart == null || m.OrgChart.treeList == null)
            {
                return false;
            }
            foreach (SiYeCaoTreeItem t in m.OrgChart.treeList)
            {
                SiYeCaoOrgItemViewModel node = new SiYeCaoOrgItemViewModel(t);
                Roots.Add(node);
                AddPeople(node);
            }
            if (m.OrgChartList != null)
            {
                // Null arrays count as empty, and a user id already in Users1 is skipped, so
                // someone in both list and teacher is added once, from list.
                foreach (SiYeCaoUser u in (m.OrgChartList.list ?? new SiYeCaoUser[0]).Concat(m.OrgChartList.teacher ?? new SiYeCaoUser[0]))
                {
                    if (!m.Users1.Any(x => x.User.userId == u.userId))
                    {
                        m.Users1.Add(new SiYeCaoOrgItemViewModel(u));
                    }
                }
            }
            return Roots.Count != 0;
        }

        private void AddPeople(SiYeCaoOrgItemViewModel node)
        {
            if (personTypes.Contains(node.Type))
            {
                SiYeCaoUserManager.SiYeCaoMnger.Users.Add(node);
            }
            foreach (SiYeCaoOrgItemViewModel child in node.Children)
            {
                AddPeople(child);
            }
        }
    }
}
