using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Xml.Serialization;
using Xilium.CefGlue;
using Xilium.CefGlue.WPF;
using XiaoXin.Core.SiYeCao;

namespace XiaoXin.Core
{
    /// <summary>
    /// The client's data folders, all under the user's application data folder. The paths are
    /// valid from the start; InitDir creates the folders.
    /// </summary>
    public class ApplicationDataCacheDir
    {
        public static readonly string AppDataCacheDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\XiaoXin";
        public static readonly string UserHeaderDir = AppDataCacheDir + "\\UserHeader";
        public static readonly string CaptureImageDir = AppDataCacheDir + "\\CaptureImage";
        public static readonly string MyAppListConfigDir = AppDataCacheDir + "\\MyAppList";
        public static readonly string AppStoreDownDir = AppDataCacheDir + "\\AppStoreDown";
        public static readonly string AppStoreInstallDir = AppDataCacheDir + "\\AppStoreInstall";
        public static readonly string WebCacheDir = AppDataCacheDir + "\\WebCache";

        public static void InitDir()
        {
            foreach (string dir in new[] { AppDataCacheDir, UserHeaderDir, CaptureImageDir, MyAppListConfigDir, AppStoreDownDir, AppStoreInstallDir, WebCacheDir })
            {
                Directory.CreateDirectory(dir);
            }
        }
    }

    public class XiaoXin_Core_Log
    {
        public static void WriteLog(string strLogTxt)
        {
            XiaoXin.Common.Log.WriteLog("XiaoXin_Core_Log", strLogTxt);
        }
    }

    /// <summary>
    /// Logs unhandled exceptions of the process.
    /// </summary>
    public class ProcessHook
    {
        public void InitHook()
        {
            AppDomain.CurrentDomain.UnhandledException += (s, e) => XiaoXin_Core_Log.WriteLog("未处理的异常: " + e.ExceptionObject);
        }
    }

    /// <summary>
    /// The server's clock as last read, moved on by a one-second timer.
    /// </summary>
    public class ServerTimer
    {
        public static readonly ServerTimer Timer = new ServerTimer();
        private System.Threading.Timer timer;

        public DateTime Now { get; private set; }

        public void StartTime()
        {
            Now = DateTime.Now;
            if (timer == null)
            {
                timer = new System.Threading.Timer(o => Now = Now.AddSeconds(1), null, 1000, 1000);
            }
        }
    }

    public class CefListManager
    {
        public static List<WpfCefBrowser> browserList = new List<WpfCefBrowser>();
    }

    public class MyCefCompletionCallback : CefCompletionCallback
    {
        public event Action CreatComplete;

        protected override void OnComplete()
        {
            if (CreatComplete != null)
            {
                CreatComplete();
            }
        }

        public void ClearEvent()
        {
            CreatComplete = null;
        }
    }

    public class ServiceUtils
    {
        /// <summary>
        /// Signs a web app's address {name, url} for the signed-in user: the user's id, the time
        /// and an MD5 signature over them and the user's password are added to the query.
        /// </summary>
        public static string getAuthenticationSecurity(string[] nameAndUrl)
        {
            SiYeCaoLoginInfo info = SiYeCaoUserManager.SiYeCaoMnger.LoginInfo;
            string time = DateTime.Now.ToString("yyyyMMddHHmmss");
            string sign;
            using (MD5 md5 = MD5.Create())
            {
                sign = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(info.fleafUid + time + info.password))).Replace("-", "").ToLower();
            }
            string url = nameAndUrl[1];
            return url + (url.Contains("?") ? "&" : "?") + "uid=" + info.fleafUid + "&name=" + Uri.EscapeDataString(nameAndUrl[0] ?? "")
                + "&time=" + time + "&sign=" + sign;
        }

        public static void openBrowseByEncodedUrl(string encodedUrl, string text)
        {
            string url = Uri.UnescapeDataString(encodedUrl);
            Process.Start(getAuthenticationSecurity(new[] { Uri.UnescapeDataString(text), url }));
        }
    }
}

namespace XiaoXin.Core.UIHelper
{
    public class ScreenShotMnger
    {
        public static bool IsEnable;
    }
}

namespace XiaoXin.Core.Config
{
    /// <summary>
    /// The school server's address: the ServerIP and ServerPort settings, this machine by default.
    /// </summary>
    public class MainConstantConfig
    {
        public static string IP = ConfigurationManager.AppSettings["ServerIP"] ?? "127.0.0.1";
        public static string Port = ConfigurationManager.AppSettings["ServerPort"] ?? "8080";
        public static bool IsSingleSchoolSkyDrive;

        public static void SetSkyDirveVer(bool isSingleSchool)
        {
            IsSingleSchoolSkyDrive = isSingleSchool;
        }
    }
}

namespace XiaoXin.Core.Helpers
{
    public class XmlSerializerHelper<T>
    {
        public static void Serialize(string path, T obj)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (FileStream fs = File.Create(path))
            {
                new XmlSerializer(typeof(T)).Serialize(fs, obj);
            }
        }

        /// <summary>
        /// obj is left at its default when the file is missing or unreadable.
        /// </summary>
        public static void DeSerialize(string path, out T obj)
        {
            obj = default(T);
            try
            {
                using (FileStream fs = File.OpenRead(path))
                {
                    obj = (T)new XmlSerializer(typeof(T)).Deserialize(fs);
                }
            }
            catch { }
        }
    }

    public class ChineseCharHelper
    {
        private static readonly int[] areaStarts = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062, 49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string letters = "abcdefghjklmnopqrstwxyz";

        /// <summary>
        /// The first letter of each character's pinyin, found from its GB2312 code; other
        /// characters are kept in lower case.
        /// </summary>
        public static string GetPinyin(string text)
        {
            if (text == null)
            {
                return null;
            }
            Encoding gb = Encoding.GetEncoding("gb2312");
            StringBuilder sb = new StringBuilder();
            foreach (char c in text)
            {
                byte[] b = gb.GetBytes(c.ToString());
                int code = b.Length == 2 ? b[0] * 256 + b[1] : 0;
                int i = Array.FindLastIndex(areaStarts, s => s <= code);
                sb.Append(i >= 0 && i < letters.Length ? letters[i] : char.ToLower(c));
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Trims the process's memory once a minute.
    /// </summary>
    public class MemoryClearHelper
    {
        public static readonly MemoryClearHelper Helper = new MemoryClearHelper();
        private System.Threading.Timer timer;

        public void Start()
        {
            if (timer == null)
            {
                timer = new System.Threading.Timer(o =>
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }, null, 60000, 60000);
            }
        }
    }

    /// <summary>
    /// Where conversations keep their files, and whether mail attachments may be saved to the
    /// cloud disk.
    /// </summary>
    public class WebChartHelper
    {
        public static string AppDataDir;
        public static string HeaderDir;
        public static string CaptureDir;
        public static bool SendMailAddSky;

        public static void Init(string appDataDir, string headerDir, string captureDir, bool sendMailAddSky)
        {
            AppDataDir = appDataDir;
            HeaderDir = headerDir;
            CaptureDir = captureDir;
            SendMailAddSky = sendMailAddSky;
        }
    }
}

namespace XiaoXin.Common
{
    public class Log
    {
        private static readonly object locker = new object();

        /// <summary>
        /// Appends a dated line to the source's log file of the day under the data folder.
        /// </summary>
        public static void WriteLog(string source, string strLogTxt)
        {
            string dir = XiaoXin.Core.ApplicationDataCacheDir.AppDataCacheDir + "\\Log";
            lock (locker)
            {
                Directory.CreateDirectory(dir);
                File.AppendAllText(dir + "\\" + source + "_" + DateTime.Now.ToString("yyyyMMdd") + ".log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + strLogTxt + "\r\n");
            }
        }
    }

    public class SkyDriveMnger
    {
        /// <summary>
        /// Passes the command to the cloud-disk program when it is installed beside the client.
        /// </summary>
        public static void SendMsgToSkyDrive(string account, string password, string filePath, string fileName, bool upload, bool exit, bool show)
        {
            string exe = AppDomain.CurrentDomain.BaseDirectory + "SkyDrive\\SkyDrive.exe";
            if (File.Exists(exe))
            {
                Process.Start(exe, string.Join(" ", new[] { account, password, "\"" + filePath + "\"", "\"" + fileName + "\"", upload.ToString(), exit.ToString(), show.ToString(), XiaoXin.Core.Config.MainConstantConfig.IsSingleSchoolSkyDrive.ToString() }));
            }
        }
    }
}

namespace XiaoXin.Common.Helper
{
    public class _7ZipHelper
    {
        public static void _7ZipExtract(string archive, string dir)
        {
            ZipFile.ExtractToDirectory(archive, dir);
        }
    }
}

namespace UpdateService
{
    public class UpdateAndSend
    {
        /// <summary>
        /// Starts the updater when it is installed beside the client.
        /// </summary>
        public static void TewUpdateStart()
        {
            string exe = AppDomain.CurrentDomain.BaseDirectory + "Update.exe";
            if (File.Exists(exe))
            {
                Process.Start(exe);
            }
        }
    }
}
