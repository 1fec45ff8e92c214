using System;
using GalaSoft.MvvmLight.Messaging;

namespace XiaoXin.Core.XMessage
{
    /// <summary>
    /// The channels of the client's messages; each is the token a message is sent and received
    /// under.
    /// </summary>
    public enum XMessageType
    {
        HttpLoginOk,
        ChangedUser,
        ChangeMainView,
        RefreshName_Image_SiYeCao,
        BlcakOrwhite_SiYeCao,
        UpdateContactInfoEditStateMessage,
        GetOrgChartFailed,
        ChangeNotifyIcon,
        GetNewCheckMsg,
        OpenChartView,
        ReceiveChartMsg
    }

    /// <summary>
    /// Sends and receives the client's messages over MVVM Light's Messenger. A receiver gets a
    /// message only when it registered the same type and channel as it was sent with.
    /// </summary>
    public class XMessageManager
    {
        public static readonly XMessageManager MessageMnger = new XMessageManager();

        public void XRegister<T>(object recipient, XMessageType type, Action<T> action)
        {
            Messenger.Default.Register<T>(recipient, type, action);
        }

        public void XSend<T>(T message, XMessageType type)
        {
            Messenger.Default.Send<T>(message, type);
        }

        /// <summary>
        /// The sign-in view shows the text; null clears it.
        /// </summary>
        public void SendMsg_GetOrgChartFailed(string text)
        {
            XSend<string>(text, XMessageType.GetOrgChartFailed);
        }

        public void SendMsg_ChangeNotifyIcon(string uri)
        {
            XSend<string>(uri, XMessageType.ChangeNotifyIcon);
        }

        public void SendMsg_GetNewCheckMsg(object obj)
        {
            XSend<object>(obj, XMessageType.GetNewCheckMsg);
        }

        public void SendMsg_OpenChartView(object item)
        {
            XSend<object>(item, XMessageType.OpenChartView);
        }

        public void SendMsg_OpenInfoView(XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel item)
        {
            XSend<XiaoXin.Core.SiYeCao.SiYeCaoOrgItemViewModel>(item, XMessageType.UpdateContactInfoEditStateMessage);
        }
    }
}
