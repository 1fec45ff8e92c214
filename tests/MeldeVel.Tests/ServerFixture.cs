using System;
using System.Net;
using System.Net.Sockets;
using XiaoXin.Core.Config;
using XiaoXin.Core.Data;
using XiaoXin.Core.SiYeCao;

namespace MeldeVel.Tests
{
    /// <summary>
    /// The tests' own data folder, so that the user's is left as it was: Mono takes the
    /// application data folder from XDG_CONFIG_HOME. It is set before any test runs and deleted
    /// after the last.
    /// </summary>
    public class DataFolder : IDisposable
    {
        private readonly string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "MeldeVel.Tests." + Guid.NewGuid().ToString("N"));

        public DataFolder()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder + "/");
        }

        public void Dispose()
        {
            System.IO.Directory.Delete(folder, true);
        }
    }

    [Xunit.CollectionDefinition("client")]
    public class ClientCollection : Xunit.ICollectionFixture<DataFolder>
    {
    }

    /// <summary>
    /// Starts the school server's replacement on a free port of this machine and points the client
    /// at it.
    /// </summary>
    public static class Server
    {
        public static HttpListener Listener;
        private static int port;

        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public static void Start()
        {
            if (Listener == null)
            {
                port = FreePort();
                Listener = SchoolServer.Program.Start("http://127.0.0.1:" + port + "/", System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data"));
            }
            MainConstantConfig.IP = "127.0.0.1";
            MainConstantConfig.Port = port.ToString();
        }

        public static void SignIn(string account)
        {
            Start();
            HttpResult result;
            Assert(new SiYeCaoHttpProxy().Login(account, "123456", out result));
        }

        private static void Assert(bool ok)
        {
            if (!ok) throw new Exception("sign-in failed");
        }
    }
}
