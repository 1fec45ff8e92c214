using System;
using System.ComponentModel;
using agsXMPP;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.Contacts.ConnectState
{
    /// <summary>
    /// The state of the XMPP connection as the main window shows it (static properties that WPF
    /// binds to through StaticPropertyChanged).
    /// </summary>
    public class ConnectState
    {
        private static string state;
        private static bool isConnected;

        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static string State
        {
            get { return state; }
            set
            {
                state = value;
                Changed("State");
            }
        }

        public static bool IsConnected
        {
            get { return isConnected; }
            set
            {
                isConnected = value;
                Changed("IsConnected");
            }
        }

        private static void Changed(string name)
        {
            if (StaticPropertyChanged != null)
            {
                StaticPropertyChanged(null, new PropertyChangedEventArgs(name));
            }
        }
    }
}

namespace XiaoXin.Contacts.ConnectState.ConnectStateViewModel
{
    /// <summary>
    /// While signed in, checks the XMPP connection every ten seconds and logs in again when it is
    /// down (LoginOk false and no attempt under way).
    /// </summary>
    public class ConnectStateTimerModel
    {
        public static readonly ConnectStateTimerModel timer = new ConnectStateTimerModel();
        private System.Timers.Timer tm;

        public bool LoginOk { get; set; }

        public void Init()
        {
            StopTimer();
            LoginOk = false;
            tm = new System.Timers.Timer(10000);
            tm.Elapsed += (s, e) => CheckConnect();
        }

        public void StartTimer()
        {
            if (tm != null)
            {
                tm.Start();
            }
        }

        public void StopTimer()
        {
            if (tm != null)
            {
                tm.Stop();
            }
        }

        public void CheckConnect()
        {
            XmppClientConnection xmpp = XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.AgsXmpp;
            if (!LoginOk && xmpp.XmppConnectionState == XmppConnectionState.Disconnected)
            {
                XiaoXin.Core.SiYeCaoXMPPClient.SiYeCaoXMPPClient.Client.Login(SiYeCaoURLConfig.SiYeCao_UserId, SiYeCaoURLConfig.SiYeCao_Password);
            }
        }
    }
}
