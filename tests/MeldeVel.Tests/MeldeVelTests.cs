/*
 * Tests the main window's view model and helpers: switching the main view by message code, the
 * reaction to a failed XMPP socket, the local application list read from its XML config, and the
 * daily log file. Messages go through XMessageManager, and tests that listen register a throwaway
 * receiver and unregister it before asserting. The XMPP test aims the client at a port where
 * nothing listens and polls the shared ConnectState until the failure arrives on the connection
 * thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using MeldeVel.ViewModel;
using MeldeVel.Work;
using XiaoXin.Contacts.ConnectState;
using XiaoXin.Contacts.ConnectState.ConnectStateViewModel;
using XiaoXin.Core;
using XiaoXin.Core.Helpers;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.SiYeCaoXMPPClient;
using XiaoXin.Core.UIHelper;
using XiaoXin.Core.XMessage;
using Xunit;

namespace MeldeVel.Tests
{
    [Collection("client")]
    public class MeldeVelTests
    {
        [Fact]
        public void ChangeMainViewPicksTheViewAndIgnoresOtherCodes()
        {
            MainViewModel vm = MainViewModel.MainVM;
            // Code 1 shows the main view and enables screenshots, 2 shows the school list and
            // disables them, an unknown code such as 7 leaves the view unchanged, and 0 shows the
            // login view.
            XMessageManager.MessageMnger.XSend<int>(1, XMessageType.ChangeMainView);
            Assert.Equal(MainViewType.MainView, vm.MainViewType);
            Assert.True(ScreenShotMnger.IsEnable);
            XMessageManager.MessageMnger.XSend<int>(2, XMessageType.ChangeMainView);
            Assert.Equal(MainViewType.SchoolListView, vm.MainViewType);
            Assert.False(ScreenShotMnger.IsEnable);
            XMessageManager.MessageMnger.XSend<int>(7, XMessageType.ChangeMainView);
            Assert.Equal(MainViewType.SchoolListView, vm.MainViewType);
            XMessageManager.MessageMnger.XSend<int>(0, XMessageType.ChangeMainView);
            Assert.Equal(MainViewType.LoginView, vm.MainViewType);
        }

        [Fact]
        public void AFailedXmppSocketIsReportedAsALostLink()
        {
            Server.SignIn("zhanglaoshi");
            Assert.NotNull(MainViewModel.MainVM);
            bool iconChanged = false;
            object receiver = new object();
            XMessageManager.MessageMnger.XRegister<string>(receiver, XMessageType.ChangeNotifyIcon, uri => iconChanged = true);
            // The state is first set as if connected, so each of the four asserts can only pass
            // through the failure handling.
            ConnectState.State = "正在连接通信服务...";
            ConnectState.IsConnected = true;
            ConnectStateTimerModel.timer.LoginOk = true;
            SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer = "127.0.0.1";
            // Nothing listens on this port, so the socket connect fails and the connection reports
            // a socket error, not an authentication error.
            SiYeCaoXMPPClient.Client.AgsXmpp.Port = Server.FreePort();

            SiYeCaoXMPPClient.Client.Login(SiYeCaoURLConfig.SiYeCao_UserId, SiYeCaoURLConfig.SiYeCao_Password);
            // Polls for up to 50 × 100 ms = 5 seconds, because the failure is reported on the
            // connection's background thread.
            for (int i = 0; i < 50 && ConnectState.IsConnected; i++)
            {
                Thread.Sleep(100);
            }
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(receiver);
            Assert.Equal("无法连接消息服务或本地网络已断开", ConnectState.State);
            Assert.False(ConnectState.IsConnected);
            Assert.False(ConnectStateTimerModel.timer.LoginOk);
            // Besides the status text, a lost link clears IsConnected and LoginOk, which lets the
            // reconnect timer dial again, and changes the tray icon.
            Assert.True(iconChanged);
        }

        [Fact]
        public void LocalAppListStartsWithADefaultCategoryAndReadsASavedOneBack()
        {
            // A new account id is set for each run before InitData; with no config found, it
            // yields only the category 默认 and the AppDownload folder under the cache dir, and
            // creates that folder.
            SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.accountId = Guid.NewGuid().ToString("N");
            SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer = "localhost";
            LocalAppManager.Mnger.InitData();
            Assert.Equal("默认", Assert.Single(LocalAppManager.Mnger.AppConfig.AppTypeItems).AppTypeName);
            Assert.Equal(ApplicationDataCacheDir.AppDataCacheDir + "\\AppDownload", LocalAppManager.Mnger.LocalAppExePath);
            Assert.True(Directory.Exists(LocalAppManager.Mnger.LocalAppExePath));

            XMLAppType office = new XMLAppType("办公");
            office.AppItems = new List<XMLAppItem> { new XMLAppItem("课表", "kb.exe", "", "10", "", 1, "7", "v1", "http://127.0.0.1/kb") };
            // A saved config with its own download folder is read back by the next InitData: the
            // folder and the single item's URL.
            XmlSerializerHelper<XMLAppConfig>.Serialize(LocalAppManager.Mnger.LocalAppConfigPath,
                new XMLAppConfig { AppDownloadDir = "D:\\Apps", AppTypeItems = new List<XMLAppType> { office } });
            LocalAppManager.Mnger.InitData();
            Assert.Equal("D:\\Apps", LocalAppManager.Mnger.LocalAppExePath);
            XMLAppItem app = Assert.Single(Assert.Single(LocalAppManager.Mnger.AppConfig.AppTypeItems).AppItems);
            Assert.Equal("http://127.0.0.1/kb", app.AppUrl);

            // The README's entry of each kind, as a user writes it.
            string readme = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "README.md"));
            // The README's XML runs from its first <?xml to the closing code fence and is written
            // as the config file unchanged.
            int start = readme.IndexOf("<?xml");
            File.WriteAllText(LocalAppManager.Mnger.LocalAppConfigPath, readme.Substring(start, readme.IndexOf("```", start) - start));
            LocalAppManager.Mnger.InitData();
            // The README's config does not keep the folder set above; the default comes back.
            Assert.Equal(ApplicationDataCacheDir.AppDataCacheDir + "\\AppDownload", LocalAppManager.Mnger.LocalAppExePath);
            List<XMLAppItem> apps = Assert.Single(LocalAppManager.Mnger.AppConfig.AppTypeItems).AppItems;
            Assert.Equal(new[] { 1, 2, 3 }, apps.Select(a => a.AppType));
            Assert.All(apps, a => Assert.StartsWith("http://127.0.0.1:8080/", a.AppUrl));
            // The type 1 entry has no size and may lack an exe name; entries of types 2 and 3
            // carry both.
            Assert.Equal(new[] { null, "1048576", "524288" }, apps.Select(a => a.AppSize));
            Assert.All(apps.Where(a => a.AppType != 1), a => Assert.NotNull(a.AppExeName));
        }

        [Fact]
        public void TheLogGetsADatedLine()
        {
            // The GUID makes the line unique, so Single finds exactly this call's line in a file
            // shared with other runs on the same day.
            string text = "测试日志 " + Guid.NewGuid();
            MeldeVel_log.WriteLog(text);
            string file = ApplicationDataCacheDir.AppDataCacheDir + "\\Log\\MeldeVel_log_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
            string line = File.ReadAllText(file).Split('\n').Single(l => l.Contains(text));
            Assert.StartsWith(DateTime.Now.ToString("yyyy-MM-dd") + " ", line);
            // Splitting on '\n' leaves the '\r', which shows the log ends its lines with CRLF.
            Assert.EndsWith(text + "\r", line);
        }
    }
}
