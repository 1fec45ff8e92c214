/*
 * Calls SiYeCaoHttpProxy directly against the local server and checks what each call returns and
 * what it stores in shared state. A successful login fills the user manager's LoginInfo and the
 * user id and password in SiYeCaoURLConfig, and the org chart fetch keeps its root in the user
 * manager. A call to a port where nothing listens returns false with code -1 and a null result.
 */
using XiaoXin.Core.Config;
using XiaoXin.Core.Data;
using XiaoXin.Core.SiYeCao;
using Xunit;

namespace MeldeVel.Tests
{
    [Collection("client")]
    public class ProxyTests
    {
        [Fact]
        public void SignInFillsLoginInfoAndRefusesAWrongPassword()
        {
            Server.Start();
            HttpResult result;
            SiYeCaoHttpProxy proxy = new SiYeCaoHttpProxy();
            // A refused login returns false and passes the server's message in result.msg.
            Assert.False(proxy.Login("zhanglaoshi", "wrong", out result));
            Assert.Equal("账号或密码错误", result.msg);

            Assert.True(proxy.Login("zhanglaoshi", "123456", out result));
            // The login writes the user's details to the shared LoginInfo and keeps the id and
            // password in SiYeCaoURLConfig.
            SiYeCaoLoginInfo info = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo;
            Assert.Equal("1001", info.fleafUid);
            Assert.Equal("张老师", info.userName);
            Assert.Equal("1001", SiYeCaoURLConfig.SiYeCao_UserId);
            Assert.Equal("123456", SiYeCaoURLConfig.SiYeCao_Password);
        }

        [Fact]
        public void OrgChartAndUserInfoAreFetchedAndKept()
        {
            Server.SignIn("zhanglaoshi");
            SiYeCaoHttpProxy proxy = new SiYeCaoHttpProxy();
            HttpResult result;
            SiYeCaoOrgChartJsonTop root;
            SiYeCaoOrgChartList list;
            SiYeCaoUserInfo info;
            Assert.True(proxy.GetSiYeCaoOrgChart(out result, out root));
            // The root returned is the same object the user manager keeps as its OrgChart.
            Assert.Same(root, SiYeCaoUserManager.SiYeCaoMnger.OrgChart);
            Assert.Equal("实验小学", root.treeList[0].name);
            Assert.True(proxy.GetSiYeCaoOrgChartNew(out result, out list));
            Assert.Equal(2, list.teacher.Length);
            Assert.True(proxy.GetUserInfo("1001", out info));
            Assert.Equal("认真教书", info.SpaceStatus);
            // An id the server does not know gives false.
            Assert.False(proxy.GetUserInfo("4711", out info));
        }

        [Fact]
        public void ACallWhileTheServerIsDownReturnsFalse()
        {
            Server.SignIn("zhanglaoshi");
            string port = MainConstantConfig.Port;
            MainConstantConfig.Port = Server.FreePort().ToString();
            try
            {
                HttpResult result;
                SiYeCaoOrgChartJsonTop root;
                Assert.False(new SiYeCaoHttpProxy().GetSiYeCaoOrgChart(out result, out root));
                Assert.Equal(-1, result.code);
                Assert.Null(root);
            }
            finally
            {
                // The port is restored in finally, so a failed assertion does not leave later
                // tests pointed at a dead port.
                MainConstantConfig.Port = port;
            }
        }
    }
}
