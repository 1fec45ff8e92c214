namespace MeldeVel.ViewModel
{
    public enum MainViewType
    {
        LoginView,
        MainView,
        SchoolListView
    }
}

namespace XiaoXin.Core.Search
{
    /// <summary>
    /// An entry of the main window's search results.
    /// </summary>
    public class SearchItemModel
    {
    }
}
