/*
 * Hosts an embedded CEF browser for one web app, with back, refresh and close image buttons.
 * InitUrl stores the start URL and site name, builds the signed URL through ServiceUtils, and
 * navigates if a browser is already in the grid. Loaded asks CEF for a per-user cookie manager,
 * and its completion callback queues AddViewMethod on the UI thread. That method builds the
 * browser, registers it in CefListManager for Main's shutdown loop, and starts it at appUrl. Each
 * load start injects scrollbar CSS, each load end applies a zoom derived from the screen scale,
 * and Unloaded tears the browser down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Xilium.CefGlue.WPF;
using Xilium.CefGlue;
using System.ComponentModel;
using System.Windows.Threading;

using XiaoXin.Core;
  
namespace MeldeVel.Work
{
    /// <summary>
    /// MyAppWebCefPage.xaml 的交互逻辑
    /// </summary>
    public partial class MyAppWebCefPage : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created only in AddViewMethod, after the cookie-manager callback fires, so this stays
        /// null until then, and again after Unloaded.
        /// </summary>
        private WpfCefBrowser browser;
        /// <summary>
        /// Kept for the page's lifetime: Loaded subscribes to its CreatComplete event on every
        /// load, and both AddViewMethod and Unloaded call ClearEvent on it.
        /// </summary>
        private MyCefCompletionCallback cefCompletionCallback = new MyCefCompletionCallback();
        /// <summary>
        /// Signed URL from InitUrl. AddViewMethod reads it as the first page, so InitUrl can run
        /// before or after the browser is built.
        /// </summary>
        private string appUrl = "";
        #region 我的应用自定义CSS样式
        private string cssStr = @"
                        /*滚动条宽度*/  
                        ::-webkit-scrollbar {  
                        width: 10px;  
                        height: 10px;
                        }  
   
                        /* 轨道样式 */  
                        ::-webkit-scrollbar-track {  
                        background-color: #FFFFFF; 
                        }  
   
                        /* Handle样式 */  
                        ::-webkit-scrollbar-thumb {  
                        border-radius: 10px;  
                        background: rgba(0,0,0,0.2);   
                        }  
  
                        /*当前窗口未激活的情况下*/  
                        ::-webkit-scrollbar-thumb:window-inactive {  
                        background: rgba(0,0,0,0.1);   
                        }  
  
                        /*hover到滚动条上*/  
                        ::-webkit-scrollbar-thumb:vertical:hover{  
                        background-color: rgba(0,0,0,0.3);  
                        } 
                        ::-webkit-scrollbar-thumb:horizontal:hover{  
                        background-color: rgba(0,0,0,0.3);  
                        }   
                        /*滚动条按下*/  
                        ::-webkit-scrollbar-thumb:vertical:active{  
                        background-color: rgba(0,0,0,0.7);  
                        }
                        ::-webkit-scrollbar-thumb:horizontal:active{  
                        background-color: rgba(0,0,0,0.7);  
                        }";


        /// <summary>
        /// Script prefix. The style element is created only when no element with id clientCss
        /// exists, so repeated injections into one document add it once. The CSS is placed between
        /// this and loadCssStrEnd inside a double-quoted JavaScript string, so it must not contain
        /// double quotes.
        /// </summary>
        private string loadCssStrStart = @"var findref = document.getElementById(""clientCss"");
                            if(!findref){
                            var fileref = document.createElement('style');
                            fileref.setAttribute(""type"",""text/css"");
                            fileref.setAttribute(""id"",""clientCss"");
                            fileref.innerHTML=""";
        private string loadCssStrEnd = @""";
                            document.getElementsByTagName(""head"")[0].appendChild(fileref);}";
        #endregion
        public event Action CloseWebAction;
        public MyAppWebCefPage()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Raw URL as passed to InitUrl; the back button signs it again to return to the app's
        /// first page.
        /// </summary>
        private string startUrl = "";

        #region   鼠标实现按钮背景
        //鼠标进入事件
        private void Image_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image image = sender as Image;
            if (image != null)
            {
                if (image.Name == "imgBack")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/返回_h.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
                else if (image.Name == "imgRefresh")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/刷新_h.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
                else if (image.Name == "imgClose")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/关闭_h.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
            }
        }
        //鼠标离开事件
        private void Image_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Image image = sender as Image;
            if (image != null)
            {
                if (image.Name == "imgBack")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/返回.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
                else if (image.Name == "imgRefresh")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/刷新.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
                else if (image.Name == "imgClose")
                {
                    BitmapImage bitbmp = new BitmapImage();
                    bitbmp.BeginInit();
                    bitbmp.UriSource = new Uri("/XiaoXin.Common;Component/CustomResources/skydriveweb/关闭.png", UriKind.RelativeOrAbsolute);
                    bitbmp.EndInit();
                    image.Source = bitbmp;
                }
            }

        }  
        private void Image_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Image image = sender as Image;
            if (image != null)
            {
                // Back does not use browser history. It rebuilds the signed URL from the stored
                // name and start URL, and any exception in this branch is swallowed.
                if (image.Name == "imgBack")
                {
                    try
                    {
                        if (browser.StartUrl != null)
                        {
                            // A null startUrl is passed on as null; otherwise surrounding
                            // whitespace is trimmed, so "  /app " becomes "/app".
                            string[] strArray = { webName, startUrl == null ? startUrl : startUrl.Trim() };
                            string url = ServiceUtils.getAuthenticationSecurity(strArray);
                            browser.NavigateTo(url);
                        }
                    }
                    catch { }
                }
                else if (image.Name == "imgRefresh")
                {
                    if (browser != null)
                        browser.Refresh();
                }
                else if (image.Name == "imgClose")
                {
                    (this.Parent as FrameworkElement).Visibility = Visibility.Collapsed;
                    // Close only hides the host and blanks the page. The browser stays alive and
                    // in the grid, ready for the next InitUrl.
                    if (browser != null)
                        browser.NavigateTo("about:blank");
                }
            }
        }
        #endregion 
        
        string webName = "";
        /// <summary>
        /// 初始化url
        /// </summary>
        /// <param name="url">需要访问的url</param>
        /// <param name="webName">需要访问的网站名称</param>
        public void InitUrl(string url, string webName)
        {
            try
            {
                startUrl = url;
                this.webName = webName;

                if (!string.IsNullOrWhiteSpace(this.webName))
                {
                    try
                    {
                        this.webName = Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(this.webName));
                    }
                    catch { }
                }
                // Signed the same way as in the back button, so both give the same URL for the
                // same name and trimmed start URL.
                string[] strArray = { this.webName, startUrl == null ? startUrl : startUrl.Trim() };
                string loginUrl = ServiceUtils.getAuthenticationSecurity(strArray);
                appUrl = loginUrl;
                txbAppName.Text = webName; 
                // Until AddViewMethod has run, the browser is not in the grid. In that case only
                // appUrl is stored, and it becomes the first page once the browser is built.
                if (grdPanel.Children.Contains(browser))
                {
                    browser.NavigateTo(appUrl);
                }
            }
            catch (Exception ex)
            {
                // Failures from signing or navigation are logged and not rethrown to the caller.
                MeldeVel_log.WriteLog("h5应用访问失败，原因如下：" + ex.ToString());
            } 
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Every Loaded, including one after Unloaded, subscribes again and requests a cookie
            // manager whose folder is the web cache directory plus "glue" and the logged-in user's
            // uid, so each user's data lives in its own folder.
            cefCompletionCallback.CreatComplete += new Action(cefCompletionCallback_CreatComplete);
            //设定缓存目录
            CefCookieManager.Create(ApplicationDataCacheDir.WebCacheDir + @"\glue\" + XiaoXin.Core.SiYeCao.SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafUid, false, cefCompletionCallback);
        }

        void cefCompletionCallback_CreatComplete()
        {
            try
            {
                AddViewDelegate addViewDelegate = new AddViewDelegate(AddViewMethod);
                // The completion callback arrives off the UI thread, so the browser is built
                // through the Dispatcher. AddViewMethod reads appUrl there, on the UI thread, so an
                // InitUrl that runs before it is not lost.
                this.Dispatcher.BeginInvoke(addViewDelegate, new object[] { appUrl });
            }
            catch { }
        }
        delegate void AddViewDelegate(string url);
        void AddViewMethod(string url)
        {
            // Null URL and cookie name select every cookie in the global manager, so the new
            // browser starts with none.
            CefCookieManager ccm = CefCookieManager.GetGlobal(null);  
            ccm.DeleteCookies(null, null, null);

            browser = new WpfCefBrowser();
            // Registered so that Main disposes it at shutdown unless Unloaded has already removed
            // and disposed it.
            CefListManager.browserList.Add(browser);
           
            browser.OnNewWindow += browser_OnNewWindow;
            browser.LoadStart += new LoadStartEventHandler(browser_LoadStart);
            browser.Loaded += browser_Loaded;
            browser.LoadEnd += browser_LoadEnd;
            grdPanel.Children.Add(browser);
            Grid.SetRow(browser, 1);
            browser.StartUrl = appUrl;
            cefCompletionCallback.ClearEvent();
            
        }
        /// <summary>
        /// CEF zoom level, whose size factor is 1.2 raised to the level. It is set by
        /// browser_Loaded and applied on every LoadEnd, and it stays 1.0 if the browser never gets
        /// a presentation source.
        /// </summary>
        double zoomLevel = 1.0f;
        void browser_Loaded(object sender, RoutedEventArgs e)
        {
            PresentationSource source = PresentationSource.FromVisual(browser);
            if (source != null)
            {
                Matrix transformMatrix = source.CompositionTarget.TransformToDevice;
                // Shrinks the element by the inverse of the screen scale in each direction. At 144
                // DPI, M11 is 1.5, giving a scale of about 0.667.
                ScaleTransform scaleTransform = new ScaleTransform(1.0f / transformMatrix.M11, 1.0f / transformMatrix.M22);
                if (scaleTransform.CanFreeze)
                {
                    // A frozen transform cannot be changed later, and WPF can share it without
                    // tracking changes.
                    scaleTransform.Freeze();
                }
                browser.LayoutTransform = scaleTransform;
                // Turns the screen scale into a zoom level: for M11 = 1.5, log 1.5 / log 1.2 ≈
                // 0.405 / 0.182 ≈ 2.22, and 1.2^2.22 ≈ 1.5, so page content is enlarged by the
                // same factor the layout transform removed. At 96 DPI, M11 is 1 and the level is
                // 0.
                zoomLevel = Math.Log(transformMatrix.M11) / Math.Log(1.2);
            }
        }

        void browser_LoadEnd(object sender, LoadEndEventArgs e)
        {
            // Applied each time a load finishes, using the level that browser_Loaded last
            // computed.
            this.browser.SetZoomLevel(this.zoomLevel);
        }
        void browser_OnNewWindow(string targetUrl, CancelEventArgs e)
        {
            try
            {
                // The new-window target is loaded in this same browser, and Cancel is set only
                // after NavigateTo returns. If NavigateTo throws, the exception is swallowed and
                // Cancel stays unset.
                browser.NavigateTo(targetUrl);
                e.Cancel = true;
            }
            catch { }
        }
        void browser_LoadStart(object sender, LoadStartEventArgs e)
        {
            // Rebuilt and run at every load start, so each new document gets the style; the
            // clientCss id check keeps a document from getting it twice.
            string cssStrLoad = loadCssStrStart + cssStr + loadCssStrEnd;
            // A double-quoted JavaScript string cannot contain raw line breaks, so they are removed
            // before the script runs, "\r\n" and "\n" alike (the source may have either).
            cssStrLoad = cssStrLoad.Replace("\r\n", "").Replace("\n", "");
            browser.ExecuteJavaScript(cssStrLoad, null, 0);//改变滚动条样式
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Unloading hides the parent, blanks the page and unregisters the browser, so Main
            // does not dispose it a second time, then disposes it and takes it out of the grid. The
            // next Loaded builds a new one for appUrl.
            cefCompletionCallback.ClearEvent();
            // When no browser has been built yet, only ClearEvent runs and nothing else is torn
            // down.
            if (browser != null)
            {
                FrameworkElement parent=this.Parent as FrameworkElement;
                if (parent != null)
                    parent.Visibility = Visibility.Collapsed;
                browser.NavigateTo("about:blank");
                if (CefListManager.browserList.Contains(browser))
                    CefListManager.browserList.Remove(browser);
                browser.Dispose();
                grdPanel.Children.Remove(browser);
                // Clearing the field makes InitUrl's Contains check fail, so no navigation reaches
                // the disposed browser before the next Loaded builds a new one.
                browser = null;
            }
        }



    }
}
