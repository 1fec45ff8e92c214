/*
 * Tests the contacts side of the client against the local replacement of the school server: the
 * reconnect timer, the friends and groups lists, the recent-conversations list and the org chart
 * that the user manager holds. Each test first signs in through Server, directly or through
 * LoadOrgChart, which points MainConstantConfig at that server and fills the shared login info.
 * The view models under test are static singletons, so their state carries over between tests and
 * each test sets up what it reads. The "client" collection keeps these tests from running in
 * parallel with the other classes that touch the same singletons.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using XiaoXin.ChartFriends.ViewModel;
using XiaoXin.Contacts.ConnectState.ConnectStateViewModel;
using XiaoXin.Contacts.ViewModel;
using XiaoXin.Core.Config;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core.SiYeCaoXMPPClient;
using XiaoXin.Core.XMessage;
using XiaoXin.SiYeCao;
using Xunit;

namespace MeldeVel.Tests
{
    [Collection("client")]
    public class ContactsTests
    {
        [Fact]
        public void TheTimerLogsInAgainOnlyWhileTheLinkIsDown()
        {
            // The XMPP connection is aimed at a bare TcpListener on a port the OS picks (port 0),
            // so a login attempt shows up only as an accepted connection; no XMPP is spoken on it.
            Server.SignIn("zhanglaoshi");
            SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer = "127.0.0.1";
            TcpListener xmppServer = new TcpListener(IPAddress.Loopback, 0);
            xmppServer.Start();
            SiYeCaoXMPPClient.Client.AgsXmpp.Port = ((IPEndPoint)xmppServer.LocalEndpoint).Port;
            try
            {
                Task<TcpClient> accepted = xmppServer.AcceptTcpClientAsync();
                // While LoginOk is true, CheckConnect must not dial; getting no connection within
                // one second is the proof.
                ConnectStateTimerModel.timer.LoginOk = true;
                ConnectStateTimerModel.timer.CheckConnect();
                Assert.False(accepted.Wait(1000));

                // Once LoginOk is false, CheckConnect dials within five seconds; closing the
                // accepted socket ends the stream, so the client's login thread fails instead of
                // waiting for a stream header.
                ConnectStateTimerModel.timer.LoginOk = false;
                ConnectStateTimerModel.timer.CheckConnect();
                Assert.True(accepted.Wait(5000));
                accepted.Result.Close();
            }
            finally
            {
                // The listener is stopped in finally so that a failed assertion does not leave the
                // port bound.
                xmppServer.Stop();
            }
        }

        /// <summary>
        /// Signs in and builds the org chart as the sign-in does.
        /// </summary>
        private static bool LoadOrgChart()
        {
            // Both org chart fetches run before InitData, which builds from what the user manager
            // holds; their out results are not used here, and the return value is InitData's.
            Server.SignIn("zhanglaoshi");
            SiYeCaoHttpProxy proxy = new SiYeCaoHttpProxy();
            XiaoXin.Core.Data.HttpResult result;
            SiYeCaoOrgChartJsonTop root;
            SiYeCaoOrgChartList list;
            proxy.GetSiYeCaoOrgChart(out result, out root);
            proxy.GetSiYeCaoOrgChartNew(out result, out list);
            return SiyecaoOrgChartViewModel.OrgChart.InitData();
        }

        [Fact]
        public void FriendsAndGroupsAreFetchedAndKeptForTheirMessages()
        {
            LoadOrgChart();
            // The signed-in user has exactly one friend, named 李老师, and opening its chat makes it
            // the selected recent entry.
            Assert.True(SiYeFriendViewModel.FriendsViewModel.InitData());
            SiYeCaoOrgItemViewModel friend = SiYeFriendViewModel.FriendsViewModel.Friends.Single();
            Assert.Equal("李老师", friend.Name);
            XMessageManager.MessageMnger.SendMsg_OpenChartView(friend);
            // The XMPP handler gives a message to the item that the user manager holds for its sender.
            SiYeCaoUserManager.SiYeCaoMnger.GetUser("1002@localhost").ChartVM.Receive("李老师", "你好");
            // The message was delivered through the user manager's item for 1002@localhost, yet it
            // shows in the chat of the opened entry, so both lead to the same chat.
            SiYeCaoOrgItemViewModel opened = (SiYeCaoOrgItemViewModel)CurrentContactViewModel.CurrentContactVM.SelectedItem.Item;
            Assert.Equal("你好", Assert.Single(opened.ChartVM.Messages).Text);

            Assert.True(GroupListViewModel.GroupList.InitData());
            SiYeCaoOrgItemViewModel group = GroupListViewModel.GroupList.Groups.Single();
            Assert.Equal("forum", group.Type);
            // The single group is the same object that the user manager returns for
            // 9001@localhost, which is how a group message finds its group.
            Assert.Same(group, SiYeCaoUserManager.SiYeCaoMnger.GetUser("9001@localhost"));
        }

        [Fact]
        public void FriendsAndGroupsReportAFailedFetch()
        {
            Server.SignIn("zhanglaoshi");
            Assert.True(SiYeFriendViewModel.FriendsViewModel.InitData());
            // Moving the port to one where nothing listens makes the next fetch fail; the friends
            // list keeps its one entry from the first fetch, and the groups list is empty.
            MainConstantConfig.Port = Server.FreePort().ToString();
            Assert.False(SiYeFriendViewModel.FriendsViewModel.InitData());
            Assert.Single(SiYeFriendViewModel.FriendsViewModel.Friends);
            Assert.False(GroupListViewModel.GroupList.InitData());
            Assert.Empty(GroupListViewModel.GroupList.Groups);
            // Restores MainConstantConfig to the running server for the tests that follow.
            Server.Start();
        }

        [Fact]
        public void AMessageAddsItsConversationToTheRecentListUnselectedWithItsUnreadCount()
        {
            LoadOrgChart();
            SiYeCaoOrgItemViewModel sender = SiYeCaoUserManager.SiYeCaoMnger.GetUser("1002@localhost");
            CurrentContactViewModel recent = CurrentContactViewModel.CurrentContactVM;
            recent.InitData();
            // The first entry is selected so the test can check that incoming messages do not move
            // the selection.
            recent.SelectedItem = recent.Items[0];

            sender.ChartVM.Receive("李老师", "在吗");
            sender.ChartVM.Receive("李老师", "在吗");
            // Two messages from one sender give a single Person entry and an unread count of 2,
            // and the selection stays where it was.
            Assert.Single(recent.Items, m => m.Item == sender && m.MsgType == ContactType.Person);
            Assert.Same(recent.Items[0], recent.SelectedItem);
            Assert.Equal(2, sender.UnReadCount);
        }

        [Fact]
        public void OpenChartViewAddsOrSelectsTheContactsEntryAndRemovingItIsAnnounced()
        {
            Server.SignIn("zhanglaoshi");
            SiYeFriendViewModel.FriendsViewModel.InitData();
            SiYeCaoOrgItemViewModel friend = SiYeFriendViewModel.FriendsViewModel.Friends.Single();
            CurrentContactViewModel recent = CurrentContactViewModel.CurrentContactVM;
            recent.InitData();
            // A fresh recent list holds exactly the Web entry followed by the CheckMsg entry.
            Assert.Equal(new[] { ContactType.Web, ContactType.CheckMsg }, recent.Items.Select(m => m.MsgType).ToArray());

            XMessageManager.MessageMnger.SendMsg_OpenChartView(friend);
            // Opening the same friend twice adds one entry and selects it; opening a class
            // afterwards adds a third entry but leaves the selection on the friend.
            XMessageManager.MessageMnger.SendMsg_OpenChartView(friend);
            CheckeMsgModel entry = recent.Items.Single(m => m.Item == friend);
            Assert.Same(entry, recent.SelectedItem);
            XMessageManager.MessageMnger.SendMsg_OpenChartView(new SiYeCaoOrgItemViewModel(new SiYeCaoTreeItem { id = "c1", name = "一年级一班", type = "class" }));
            Assert.Equal(3, recent.Items.Count);
            Assert.Same(entry, recent.SelectedItem);
            MeldeVel.Huihua.HuihuaViewModel page = new MeldeVel.Huihua.HuihuaViewModel();
            // A person entry makes the friend itself the page's model, while the first (Web) entry
            // gives a MsgCenterViewModel.
            page.InitData(entry);
            Assert.Same(friend, page.CurrentModel);
            page.InitData(recent.Items[0]);
            Assert.IsType<MeldeVel.Huihua.MsgCenterViewModel>(page.CurrentModel);

            object removed = null;
            object receiver = new object();
            XMessageManager.MessageMnger.XRegister<object>(receiver, XMessageType.RefreshName_Image_SiYeCao, o => removed = o);
            recent.Remove(entry);
            // The receiver is unregistered before the asserts, so later messages of this type
            // cannot overwrite removed.
            GalaSoft.MvvmLight.Messaging.Messenger.Default.Unregister(receiver);
            Assert.Same(friend, removed);
            Assert.Equal(2, recent.Items.Count);
        }

        [Fact]
        public void TheOrgChartIsBuiltFromWhatTheUserManagerHolds()
        {
            // With the user manager cleared, InitData has nothing to build from and returns false.
            SiYeCaoUserManager.SiYeCaoMnger.ClearDataWhenChangeUser();
            Assert.False(SiyecaoOrgChartViewModel.OrgChart.InitData());
            Assert.True(LoadOrgChart());
            // The users keep the server's order: 张老师, 李老师, 王小明, 王爸爸; Users1 also has four entries.
            Assert.Equal(new[] { "张老师", "李老师", "王小明", "王爸爸" }, SiYeCaoUserManager.SiYeCaoMnger.Users.Select(u => u.Name));
            Assert.Equal(4, SiYeCaoUserManager.SiYeCaoMnger.Users1.Count);
            Assert.Equal("student", SiYeCaoUserManager.SiYeCaoMnger.GetUser("2001@localhost").TreeItem.type);
        }
    }
}
