/*
 * Person conversation view; all its behaviour comes from HuihuaViewBase.
 */
namespace XiaoXin.Contacts
{
    public partial class SiYeCaoPersonHuihuaView : HuihuaViewBase
    {
        public SiYeCaoPersonHuihuaView()
        {
            InitializeComponent();
        }
    }
}
