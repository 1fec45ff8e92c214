/*
 * Tests sign-in through LoginViewModel, the saved school list and the quick links, all against the
 * local server replacement. The messages the view model sends are caught by registering a
 * throwaway receiver with the messenger and unregistering it right after the call, so that no
 * later test writes into these locals. Reading the saved school at start runs in a fresh
 * application domain, where the shared SchoolVM is built again from what was saved to disk.
 */
using System;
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
            // With a password missing, the sign-in is refused before the server is asked.
            vm.Login();
            Assert.Equal("请输入账号和密码!", vm.ErrorText);

            vm.Password = "wrong";
            // The server's own error text is shown unchanged.
            vm.Login();
            Assert.Equal("账号或密码错误", vm.ErrorText);

            object receiver = new object();
            NotificationMessage sent = null;
            XMessageManager.MessageMnger.XRegister<NotificationMessage>(receiver, XMessageType.HttpLoginOk, m => sent = m);
            vm.Password = "123456";
            vm.Login();
            Messenger.Default.Unregister(receiver);
            Assert.NotNull(sent);

            // An org chart failure sent with null leaves ErrorText null.
            XMessageManager.MessageMnger.SendMsg_GetOrgChartFailed(null);
            Assert.Null(vm.ErrorText);
        }

        /// <summary>
        /// The start is a new application domain, where the shared SchoolVM is built anew.
        /// </summary>
        [Fact]
        public void TheSavedSchoolIsReadBackAtStart()
        {
            SchoolListViewModel saved = new SchoolListViewModel();
            saved.SaveCurSchool(new SchoolModel { SchoolName = "第二小学", SchoolId = "2", IP = "127.0.0.2", Port = "8081" });
            saved.SaveCurSchool(new SchoolModel { SchoolName = "第三小学", SchoolId = "3", IP = "127.0.0.3", Port = "8082" });
            // Saving 第二小学 again keeps it in the list only once and makes it the current school.
            saved.SaveCurSchool(new SchoolModel { SchoolName = "第二小学", SchoolId = "2", IP = "127.0.0.2", Port = "8081" });
            // The new domain gets the same setup; the data folder comes from XDG_CONFIG_HOME, a
            // process-wide variable, so it reads the same saved file.
            AppDomain start = AppDomain.CreateDomain("start", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // DoCallBack runs the static method in the new domain, and its results come back
                // through SetData and GetData as strings and string arrays.
                start.DoCallBack(ReadSchoolAtStart);
                Assert.Equal(new[] { "第二小学", "第三小学" }, ((string[])start.GetData("schools")).Take(2));
                Assert.Equal(1, ((string[])start.GetData("schools")).Count(s => s == "第二小学"));
                Assert.Equal("第二小学", start.GetData("current"));
                Assert.Equal("127.0.0.2:8081", start.GetData("server"));
            }
            finally
            {
                AppDomain.Unload(start);
            }
        }

        private static void ReadSchoolAtStart()
        {
            SchoolListViewModel vm = SchoolListViewModel.SchoolVM;
            AppDomain.CurrentDomain.SetData("schools", vm.Schools.Select(s => s.SchoolName).ToArray());
            AppDomain.CurrentDomain.SetData("current", vm.CusSchool.SchoolName);
            AppDomain.CurrentDomain.SetData("server", MainConstantConfig.IP + ":" + MainConstantConfig.Port);
        }

        [Fact]
        public void QuickLinksAreFetchedAndFilteredByTypeAndEmptyWhenTheServerIsDown()
        {
            Server.SignIn("zhanglaoshi");
            // CommonLinkManager is loaded first; QuickLink's InitData(1) then keeps only the links
            // of type 1, here just 学校主页.
            Assert.True(CommonLinkManager.Mnger.InitData());
            QuickLinkViewModel.QuickLink.InitData(1);
            Assert.Equal(new[] { "学校主页" }, QuickLinkViewModel.QuickLink.Links.Select(l => l.name));
            QuickLinkViewModel.QuickLink.UpdateUnSysReadMsg();
            Assert.Equal(1, QuickLinkViewModel.QuickLink.UnReadSysCount);
            // The link carries the uid of the signed-in user, 1001.
            Assert.Contains("msgcenter?uid=1001&", QuickLinkViewModel.QuickLink.GetLinkClick());

            MainConstantConfig.Port = Server.FreePort().ToString();
            // With the server unreachable, the links and the unread count filled above are emptied
            // and reset to 0.
            Assert.False(CommonLinkManager.Mnger.InitData());
            QuickLinkViewModel.QuickLink.InitData(1);
            Assert.Empty(QuickLinkViewModel.QuickLink.Links);
            QuickLinkViewModel.QuickLink.UpdateUnSysReadMsg();
            Assert.Equal(0, QuickLinkViewModel.QuickLink.UnReadSysCount);
            Server.Start();
        }
    }
}
