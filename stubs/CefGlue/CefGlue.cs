// Plain stand-in for Xilium.CefGlue (the Chromium Embedded Framework), which can't be had and is
// not rebuilt: the runtime calls succeed, and WpfCefBrowser only shows the address it holds.
using System;
using System.ComponentModel;
using System.Windows.Controls;

namespace Xilium.CefGlue
{
    public enum CefLogSeverity
    {
        Default,
        Verbose
    }

    public class CefRuntimeException : Exception
    {
    }

    public class CefMainArgs
    {
        public CefMainArgs(string[] args)
        {
        }
    }

    public class CefSettings
    {
        public bool SingleProcess { get; set; }
        public bool WindowlessRenderingEnabled { get; set; }
        public bool MultiThreadedMessageLoop { get; set; }
        public CefLogSeverity LogSeverity { get; set; }
        public string Locale { get; set; }
        public string CachePath { get; set; }
    }

    public class CefCommandLine
    {
        public void AppendSwitch(string name, string value)
        {
        }
    }

    public abstract class CefApp
    {
        protected virtual void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
        }
    }

    public static class CefRuntime
    {
        /// <summary>
        /// Does nothing, where CefGlue's Load loads libcef and throws if it is missing or
        /// mismatched.
        /// </summary>
        public static void Load()
        {
        }

        /// <summary>
        /// -1: this is the browser process.
        /// </summary>
        public static int ExecuteProcess(CefMainArgs args, CefApp app, IntPtr windowsSandboxInfo)
        {
            // Always -1, so every process acts as the browser; real CEF returns a subprocess's
            // exit code.
            return -1;
        }

        public static void Initialize(CefMainArgs args, CefSettings settings, CefApp app, IntPtr windowsSandboxInfo)
        {
        }

        public static void Shutdown()
        {
        }
    }

    public abstract class CefCompletionCallback
    {
        protected abstract void OnComplete();

        internal void Complete()
        {
            OnComplete();
        }
    }

    public class CefCookieManager
    {
        public static CefCookieManager Create(string path, bool persistSessionCookies, CefCompletionCallback callback)
        {
            if (callback != null)
            {
                // Runs the callback at once, where CEF runs it later on its IO thread.
                callback.Complete();
            }
            return new CefCookieManager();
        }

        public static CefCookieManager GetGlobal(CefCompletionCallback callback)
        {
            return new CefCookieManager();
        }

        public bool DeleteCookies(string url, string cookieName, CefCompletionCallback callback)
        {
            return true;
        }
    }
}

namespace Xilium.CefGlue.WPF
{
    public class LoadStartEventArgs : EventArgs
    {
    }

    public class LoadEndEventArgs : EventArgs
    {
    }

    public delegate void LoadStartEventHandler(object sender, LoadStartEventArgs e);
    public delegate void LoadEndEventHandler(object sender, LoadEndEventArgs e);

    public class WpfCefBrowser : ContentControl, IDisposable
    {
        private string startUrl;

        public event Action<string, CancelEventArgs> OnNewWindow;
        public event LoadStartEventHandler LoadStart;
        public event LoadEndEventHandler LoadEnd;

        public string StartUrl
        {
            get { return startUrl; }
            set { NavigateTo(value); }
        }

        public void NavigateTo(string url)
        {
            startUrl = url;
            Content = url;
            // Raises both load events at once without loading anything, unlike CefGlue.
            if (LoadStart != null) LoadStart(this, new LoadStartEventArgs());
            if (LoadEnd != null) LoadEnd(this, new LoadEndEventArgs());
        }

        public void Refresh()
        {
            NavigateTo(startUrl);
        }

        public void SetZoomLevel(double level)
        {
        }

        public void ExecuteJavaScript(string code, string url, int line)
        {
        }

        public void Dispose()
        {
        }
    }
}
