/*
 * Entry point that loads the CEF runtime and lets CEF subprocess launches of this executable exit
 * early. For the main process it initializes CEF with windowless rendering and runs the
 * single-instance WPF application. After the application returns, it disposes the browsers still
 * registered in CefListManager and shuts CEF down. SampleCefApp adds a plugin switch to each
 * process's command line when the plugin DLL sits in the startup folder.
 */
using System;
using System.IO;
using System.Windows;
using agsXMPP.Xml.Dom;
using MeldeVel.Properties;
using XiaoXin.Core;
using Xilium.CefGlue;
using Xilium.CefGlue.WPF;
using Application = System.Windows.Application;
namespace MeldeVel
{
    public class Startup
    {
        [STAThread]
        public static void Main(string[] args)
        {            
            try
            {
                // Each load failure is shown in a message box and ends the program before any
                // later CEF call can depend on the runtime.
                CefRuntime.Load();
            }
            catch (DllNotFoundException ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (CefRuntimeException ex)
            {
                MessageBox.Show(ex.Message, "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var mainArgs = new CefMainArgs(args);
            var app = new SampleCefApp();
            ProcessHook ph = new ProcessHook();
            ph.InitHook();
            // CEF starts this same executable for its subprocesses. For those, ExecuteProcess runs
            // the subprocess and returns its exit code; only the browser process gets -1 and goes
            // on to initialization.
            var init = CefRuntime.ExecuteProcess(mainArgs, app, IntPtr.Zero);
            if (init != -1) return;

            var settings = new CefSettings
            {
                SingleProcess = false,
                WindowlessRenderingEnabled = true,
                MultiThreadedMessageLoop = true,  
                LogSeverity = CefLogSeverity.Verbose,
                Locale = "zh-CN",
                CachePath = ApplicationDataCacheDir.WebCacheDir,  
            };

            try
            {
                CefRuntime.Initialize(mainArgs, settings, app, IntPtr.Zero);
            }
            catch (CefRuntimeException ex)
            {
                MessageBox.Show(ex.ToString(), "Error!", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var application = new SingleInstanceApplicationWrapper();

            // Run blocks until the application ends, so the cleanup below runs only after the UI
            // is gone.
            application.Run(args);
          

            // Browsers are disposed before Shutdown. MyAppWebCefPage removes a browser from this
            // list when it disposes it on unload, so that browser is not disposed again here.
            foreach (WpfCefBrowser browser in CefListManager.browserList)
            { 
                    browser.Dispose(); //关闭所有的cef相关线程
            }
            CefRuntime.Shutdown();
        }
    }

    internal sealed class SampleCefApp : CefApp
    {
        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            
            //添加flash
            string currentAssemblyPath = System.Windows.Forms.Application.StartupPath;  //获取动态链接库的目录  
            var fullPathToLoad = Path.GetFullPath(currentAssemblyPath + "\\flash\\pepflashplayer.dll");
            // The two switches are added only when the DLL exists under the flash subfolder of the
            // startup folder; otherwise the command line is passed on unchanged.
            if (File.Exists(fullPathToLoad))
            {
                commandLine.AppendSwitch("--ppapi-flash-version", "22.0.0.192");
                commandLine.AppendSwitch("--ppapi-flash-path", fullPathToLoad);
            }

            base.OnBeforeCommandLineProcessing(processType, commandLine);
        }
    }
}
