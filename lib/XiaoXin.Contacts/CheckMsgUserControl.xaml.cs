using System.Windows.Controls;

namespace XiaoXin.Contacts
{
    /// <summary>
    /// The friend requests (DataContext: CheckMsgWindowViewModel).
    /// </summary>
    public partial class CheckMsgUserControl : UserControl
    {
        public CheckMsgUserControl()
        {
            InitializeComponent();
        }
    }
}
