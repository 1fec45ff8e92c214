/*
 * Builds the windows that show messages: a history window over one conversation item's
 * ChartVM.Messages, with person and group types that add nothing to it, and a log window over the
 * XMPP client's MsgLog.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.History.Message.View
{
    /// <summary>
    /// A window listing a conversation's messages.
    /// </summary>
    public class MessageHistoryWindow : Window
    {
        public MessageHistoryWindow(SiYeCaoOrgItemViewModel item)
        {
            Title = item.Name + " 的消息记录";
            Width = 420;
            Height = 480;
            Content = new ListBox { ItemsSource = item.ChartVM.Messages };
        }
    }

    public class SiYeCaoPersonHistoryView : MessageHistoryWindow
    {
        public SiYeCaoPersonHistoryView(SiYeCaoOrgItemViewModel item) : base(item)
        {
        }
    }

    public class SiYeCaoGroupHistoryView : MessageHistoryWindow
    {
        public SiYeCaoGroupHistoryView(SiYeCaoOrgItemViewModel item) : base(item)
        {
        }
    }
}

namespace XiaoXin.Core.View
{
    /// <summary>
    /// Shows the XMPP messages received since the client started.
    /// </summary>
    public class MsgLogWindow : Window
    {
        public static void ShowWindow()
        {
            MsgLogWindow w = new MsgLogWindow { Title = "消息日志", Width = 480, Height = 360 };
            // The lock is taken on the log that is about to be read. ToList copies it inside the
            // lock, so the window shows a snapshot, and messages logged later do not appear in an
            // open window.
            lock (XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.MsgLog)
            {
                w.Content = new ListBox { ItemsSource = XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.MsgLog.ToList() };
            }
            w.Show();
        }
    }
}
