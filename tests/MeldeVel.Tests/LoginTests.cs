using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using XiaoXin.Core.Config;
using XiaoXin.Core.XMessage;
using XiaoXin.Login.ViewModel;
using XiaoXin.QuickLink.ViewModel;
using Xunit;

namespace MeldeVel.Tests
{
    [Collection("client")]
    public class LoginTests
    {
        [Fact]
        public void SignInRefusesEmptyFieldsShowsTheServersErrorAndSendsHttpLoginOk()
        {
            Server.Start();
            LoginViewModel vm = new LoginViewModel();
            vm.Account = "zhanglaoshi";
            vm.Login();
            Assert.Equal("请输入账号和密码!", vm.ErrorText);

            vm.Password = "wrong";
            vm.Login();
            Assert.Equal("账号或密码错误", vm.ErrorText);

            object receiver = new object();
            NotificationMessage sent = null;
            XMessageManager.MessageMnger.XRegister<NotificationMessage>(receiver, XMessageType.HttpLoginOk, m => sent = m);
            vm.Password = "123456";
            vm.Login();
            Messenger.Default.Unregister(receiver);
            Assert.NotNull(sent);

            XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed(null);
            Assert.Null(vm.ErrorText);
        }

        [Fact]
        public void TheSavedSchoolIsReadBackAtStart()
        {
            new SchoolListViewModel().SaveCurSchool(new SchoolModel { SchoolName = "第二小学", SchoolId = "2", IP = "127.0.0.2", Port = "8081" });
            SchoolListViewModel again = new SchoolListViewModel();
            Assert.Equal("第二小学", again.CusSchool.SchoolName);
            Assert.Equal("127.0.0.2", MainConstantConfig.IP);
            Assert.Equal("8081", MainConstantConfig.Port);
            again.SaveCurSchool(new SchoolModel { SchoolName = "第三小学", SchoolId = "3", IP = "127.0.0.3", Port = "8082" });
            again.SaveCurSchool(new SchoolModel { SchoolName = "第二小学", SchoolId = "2", IP = "127.0.0.2", Port = "8081" });
            Assert.Equal(new[] { "第二小学", "第三小学" }, new[] { new SchoolListViewModel().Schools[0].SchoolName, again.Schools[1].SchoolName });
            Assert.Equal(1, new SchoolListViewModel().Schools.Count(s => s.SchoolId == "2"));
        }

        [Fact]
        public void QuickLinksAreFetchedAndFilteredByTypeAndEmptyWhenTheServerIsDown()
        {
            Server.SignIn("zhanglaoshi");
            Assert.True(CommonLinkManager.Mnger.InitData());
            QuickLinkViewModel.QuickLink.InitData(1);
            Assert.Equal(new[] { "学校主页" }, QuickLinkViewModel.QuickLink.Links.Select(l => l.name));
            QuickLinkViewModel.QuickLink.UpdateUnSysReadMsg();
            Assert.Equal(1, QuickLinkViewModel.QuickLink.UnReadSysCount);
            Assert.Contains("msgcenter?uid=1001&", QuickLinkViewModel.QuickLink.GetLinkClick());

            MainConstantConfig.Port = Server.FreePort().ToString();
            Assert.False(CommonLinkManager.Mnger.InitData());
            QuickLinkViewModel.QuickLink.InitData(1);
            Assert.Empty(QuickLinkViewModel.QuickLink.Links);
            QuickLinkViewModel.QuickLink.UpdateUnSysReadMsg();
            Assert.Equal(0, QuickLinkViewModel.QuickLink.UnReadSysCount);
            Server.Start();
        }
    }
}
