// Stand-in for the agsXMPP library, which can't be had: a small working XMPP client over TCP
// (stream, PLAIN SASL, resource binding, session, chat messages) with the members the client calls.
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using agsXMPP.Xml.Dom;
using agsXMPP.protocol.client;

namespace agsXMPP
{
    public delegate void ObjectHandler(object sender);
    public delegate void ErrorHandler(object sender, Exception ex);
    public delegate void XmppElementHandler(object sender, Element e);
    public delegate void MessageHandler(object sender, Message msg);

    public enum XmppConnectionState
    {
        Disconnected,
        Connecting,
        SessionStarted
    }

    public class Jid
    {
        public string User;
        public string Server;

        /// <summary>
        /// Anything after '/' is dropped, so this Jid has no resource, unlike agsXMPP, whose Jid
        /// keeps it and shows it in ToString.
        /// </summary>
        public Jid(string jid)
        {
            string bare = jid.Split('/')[0];
            int at = bare.IndexOf('@');
            User = at < 0 ? null : bare.Substring(0, at);
            Server = bare.Substring(at + 1);
        }

        public string Bare
        {
            get { return User == null ? Server : User + "@" + Server; }
        }

        public override string ToString()
        {
            return Bare;
        }
    }

    public class XmppConnection
    {
        protected TcpClient tcp;
        protected Stream stream;

        public XmppConnectionState XmppConnectionState { get; protected set; }

        public void SocketDisconnect()
        {
            XmppConnectionState = XmppConnectionState.Disconnected;
            if (tcp != null)
            {
                tcp.Close();
            }
        }

        /// <summary>
        /// Ends the stream politely; the reading thread sees the server close it.
        /// </summary>
        public void Close()
        {
            try
            {
                Write("</stream:stream>");
            }
            catch { }
        }

        protected void Write(string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            stream.Write(data, 0, data.Length);
        }
    }

    public class XmppClientConnection : XmppConnection
    {
        public event ObjectHandler OnLogin;
        public event ObjectHandler OnClose;
        public event ErrorHandler OnError;
        public event ErrorHandler OnSocketError;
        public event XmppElementHandler OnAuthError;
        public event XmppElementHandler OnStreamError;
        public event MessageHandler OnMessage;

        public string Server;
        public string ConnectServer;
        public int Port = 5222;
        public string Username;
        public string Password;
        public string Resource = "MeldeVel";
        public Jid MyJID;

        private StanzaReader reader;

        public void Open()
        {
            XmppConnectionState = XmppConnectionState.Connecting;
            Thread th = new Thread(Run);
            th.IsBackground = true;
            th.Start();
        }

        public void Send(Element e)
        {
            Write(e.ToString());
        }

        private void Run()
        {
            try
            {
                // Only PLAIN is tried and no TLS is started; the stream features are read but
                // ignored, unlike agsXMPP, which chooses from the offered features.
                tcp = new TcpClient(ConnectServer ?? Server, Port);
                stream = tcp.GetStream();
                Restart();
                string auth = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Username + "\0" + Password));
                Write("<auth xmlns='urn:ietf:params:xml:ns:xmpp-sasl' mechanism='PLAIN'>" + auth + "</auth>");
                XElement answer = Expect();
                if (answer.Name.LocalName != "success")
                {
                    if (OnAuthError != null) OnAuthError(this, new Element(answer));
                    Close();
                }
                else
                {
                    Restart();
                    Write("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>" + Resource + "</resource></bind></iq>");
                    XElement bound = Expect();
                    MyJID = new Jid(bound.Descendants().First(x => x.Name.LocalName == "jid").Value);
                    Write("<iq type='set' id='sess'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
                    Expect();
                    Write("<presence/>");
                    XmppConnectionState = XmppConnectionState.SessionStarted;
                    if (OnLogin != null) OnLogin(this);
                }
                XElement x1;
                while ((x1 = reader.Next()) != null)
                {
                    if (x1.Name.LocalName == "message" && OnMessage != null)
                    {
                        OnMessage(this, new Message(x1));
                    }
                    else if (x1.Name.LocalName == "error" && OnStreamError != null)
                    {
                        OnStreamError(this, new Element(x1));
                    }
                }
            }
            catch (Exception ex)
            {
                bool socket = ex is SocketException || ex is IOException || ex is ObjectDisposedException;
                if (XmppConnectionState != XmppConnectionState.Disconnected)
                {
                    ErrorHandler handler = socket ? OnSocketError : OnError;
                    if (handler != null) handler(this, ex);
                }
            }
            XmppConnectionState = XmppConnectionState.Disconnected;
            if (tcp != null)
            {
                tcp.Close();
            }
            if (OnClose != null) OnClose(this);
        }

        /// <summary>
        /// Opens a new stream (at the start and after authentication) and reads its features.
        /// </summary>
        private void Restart()
        {
            reader = new StanzaReader(stream);
            Write("<?xml version='1.0'?><stream:stream to='" + Server + "' xmlns='jabber:client' xmlns:stream='http://etherx.jabber.org/streams' version='1.0'>");
            Expect();
        }

        /// <summary>
        /// The next stanza of a step of the login; the stream ending there is a socket failure.
        /// </summary>
        private XElement Expect()
        {
            XElement x = reader.Next();
            if (x == null)
            {
                throw new IOException("连接已关闭");
            }
            return x;
        }
    }

    /// <summary>
    /// Cuts the incoming stream into top-level stanzas by counting tag depth, so that each one can
    /// be parsed as soon as it is complete.
    /// </summary>
    internal class StanzaReader
    {
        private readonly Stream stream;
        private readonly Decoder decoder = Encoding.UTF8.GetDecoder();
        private readonly StringBuilder text = new StringBuilder();
        private int depth;
        private int scan;
        private int start = -1;

        public StanzaReader(Stream s)
        {
            stream = s;
        }

        public XElement Next()
        {
            byte[] buf = new byte[4096];
            while (true)
            {
                string tag;
                while ((tag = NextTag()) != null)
                {
                    if (tag.StartsWith("<?") || tag.StartsWith("<!"))
                    {
                        continue;
                    }
                    if (tag.StartsWith("</"))
                    {
                        depth--;
                        if (depth == 0)
                        {
                            return null;
                        }
                        if (depth == 1)
                        {
                            return Take();
                        }
                    }
                    else if (tag.StartsWith("<stream:stream"))
                    {
                        depth = 1;
                        start = -1;
                    }
                    else
                    {
                        if (depth == 1)
                        {
                            start = scan - tag.Length;
                        }
                        if (tag.EndsWith("/>"))
                        {
                            if (depth == 1)
                            {
                                return Take();
                            }
                        }
                        else
                        {
                            depth++;
                        }
                    }
                }
                int n = stream.Read(buf, 0, buf.Length);
                if (n <= 0)
                {
                    return null;
                }
                char[] chars = new char[decoder.GetCharCount(buf, 0, n)];
                decoder.GetChars(buf, 0, n, chars, 0);
                text.Append(chars);
            }
        }

        private string NextTag()
        {
            string s = text.ToString();
            int lt = s.IndexOf('<', scan);
            if (lt < 0)
            {
                return null;
            }
            int gt = s.IndexOf('>', lt);
            if (gt < 0)
            {
                return null;
            }
            scan = gt + 1;
            return s.Substring(lt, gt + 1 - lt);
        }

        private XElement Take()
        {
            string xml = text.ToString(start, scan - start);
            text.Remove(0, scan);
            scan = 0;
            start = -1;
            XElement wrap = XElement.Parse("<w xmlns:stream='http://etherx.jabber.org/streams'>" + xml + "</w>");
            return wrap.Elements().First();
        }
    }
}

namespace agsXMPP.Xml.Dom
{
    public class Element
    {
        public readonly XElement Node;

        public Element(XElement node)
        {
            Node = node;
        }

        public string TagName
        {
            get { return Node.Name.LocalName; }
        }

        public Element FirstChild
        {
            get
            {
                XElement child = Node.Elements().FirstOrDefault();
                return child == null ? null : new Element(child);
            }
        }

        public string GetTag(string name)
        {
            XElement child = Node.Elements().FirstOrDefault(x => x.Name.LocalName == name);
            return child == null ? null : child.Value;
        }

        public override string ToString()
        {
            return Node.ToString(SaveOptions.DisableFormatting);
        }
    }
}

namespace agsXMPP.protocol.client
{
    public class Message : Element
    {
        public Message(XElement node) : base(node)
        {
        }

        public Message(Jid to, string body, string subject)
            : base(new XElement("message", new XAttribute("to", to.Bare), new XAttribute("type", "chat"), new XElement("body", body)))
        {
            if (subject != null)
            {
                Node.Add(new XElement("subject", subject));
            }
        }

        public Jid From
        {
            get { return new Jid((string)Node.Attribute("from")); }
        }

        public string Body
        {
            get { return GetTag("body"); }
        }

        public string Subject
        {
            get { return GetTag("subject"); }
        }
    }
}
