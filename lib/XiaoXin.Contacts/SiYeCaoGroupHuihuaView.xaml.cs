/*
 * Group conversation view; all its behaviour comes from HuihuaViewBase.
 */
namespace XiaoXin.Contacts
{
    public partial class SiYeCaoGroupHuihuaView : HuihuaViewBase
    {
        public SiYeCaoGroupHuihuaView()
        {
            InitializeComponent();
        }
    }
}
