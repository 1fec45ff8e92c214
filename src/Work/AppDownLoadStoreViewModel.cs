/*
 * Downloads one app store item and hands it on to installation. StartDownLoad builds the download
 * path and the versioned install paths, offers to reuse a leftover file whose length matches the
 * advertised size, and otherwise starts an asynchronous WebClient download. When the download
 * finishes, running copies of the app's executable are killed. A package is then unpacked on its
 * own thread by UnzipApp, while a standalone installer goes to an install view model that is
 * started at once or queued under the parent's lock. StopDownLoad cancels and detaches, and the
 * IsDownLoading and IsUnZip flags on AppItem track progress.
 */
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;
using XiaoXin.Common;
using XiaoXin.Common.Helper;
using XiaoXin.Core;
namespace MeldeVel.Work
{
    public class AppDownLoadStoreViewModel : ViewModelBase
    {
        public AppItemModel AppItem;
        public MoreAppViewModel Parent;

        /// <summary>
        /// These paths are set by StartDownLoad and read later by the completion handler and
        /// UnzipApp, so those must run after it.
        /// </summary>
        private String filePath = "";
        private String extractPath = "";
        private String targetPath = "";
        private String thisAppRoot = "";

        /// <summary>
        /// Disposed and replaced with a fresh instance on each StartDownLoad, so handlers from an
        /// earlier run stay on the old client.
        /// </summary>
        private WebClient client = new WebClient();

        public AppDownLoadStoreViewModel(AppItemModel appItem, MoreAppViewModel parent)
        {
            AppItem = appItem;
            Parent = parent;
        }

        public void StartDownLoad()
        {
            AppItem.AppCurrentSize = 0;
            // The version folder name is lowercased with every "v" removed, so "V2.1" becomes
            // "2.1".
            string fileVersion = AppItem.AppVer.ToLower().Contains("v") ? AppItem.AppVer.ToLower().Replace("v", "") : AppItem.AppVer.ToLower();
            client.Dispose();
            client = new WebClient();

            client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            // A package downloads as <AppId>.zip into the download cache, while any other type is
            // written straight into its version folder under the install root as <AppName>.exe.
            if (AppItem.AppType == (int)AppItemModel.appType.PACKAGE)
            {
                filePath = ApplicationDataCacheDir.AppStoreDownDir + "\\" + AppItem.AppId + ".zip";
            }
            else
            {
                if (!Directory.Exists(ApplicationDataCacheDir.AppStoreInstallDir + "\\" + AppItem.AppId + "\\" + fileVersion))
                {
                    Directory.CreateDirectory(ApplicationDataCacheDir.AppStoreInstallDir + "\\" + AppItem.AppId + "\\" + fileVersion);
                }
                filePath = ApplicationDataCacheDir.AppStoreInstallDir + "\\" + AppItem.AppId + "\\" + fileVersion + "\\" + AppItem.AppName + ".exe";
            }
            // With AppId 42 and version 2.1, targetPath is <install root>\42\2.1 and extractPath
            // is <install root>\42\2.1_temp\, and UnzipApp relies on that trailing backslash.
            thisAppRoot = ApplicationDataCacheDir.AppStoreInstallDir + "\\" + AppItem.AppId;
            targetPath = thisAppRoot + "\\" + fileVersion;
            extractPath = targetPath + "_temp\\";


            // 出现异常中断场景处理，自动安装
            try
            {
                if (File.Exists(filePath))
                {
                    FileInfo file = new FileInfo(filePath);
                    // A leftover file is reused only when its byte count as text equals AppSize
                    // exactly, for example 1048576 against "1048576". A mismatch or a declined
                    // prompt deletes the file and downloads again.
                    if (file.Length.ToString() == AppItem.AppSize)
                    {
                        TipWindow.TipAlert s = new TipWindow.TipAlert(TipWindow.MessageBoxState.YESANDNO, "检测到存在安装程序文件，是否尝试使用此文件安装？", Application.Current.MainWindow);
                        if (s.ShowDialog() == true)
                        {
                            try
                            {
                                // While the parent's install lock is held, an empty InstallAppList
                                // starts the install on a new thread at once; otherwise the view
                                // model is appended to the list.
                                Monitor.Enter(Parent.InstallLocker);
                                if (Parent.InstallAppList.Count == 0)
                                {
                                    AppInsrallStoreViewModel apvm = new AppInsrallStoreViewModel(AppItem, Parent) { Download = this };
                                    Thread installThread = new Thread(new ThreadStart(apvm.InstallApp));
                                    installThread.Start();
                                }
                                else
                                {
                                    AppInsrallStoreViewModel apvm = new AppInsrallStoreViewModel(AppItem, Parent) { Download = this };
                                    Parent.InstallAppList.Add(apvm);
                                }
                            }
                            catch (Exception ex)
                            {
                                XiaoXin_Core_Log.WriteLog(ex.ToString());
                                AppItem.IsDownLoading = false;
                            }
                            finally
                            {
                                Monitor.Exit(Parent.InstallLocker);
                            }

                            // Returns without downloading, because the existing file has been
                            // handed to installation.
                            return;
                        }
                        else
                        {
                            File.Delete(filePath);
                        }
                    }
                    else
                    {
                        File.Delete(filePath);
                    }
                }
            }
            catch
            {
                // Any failure while checking or deleting the leftover file, such as a locked file,
                // stops the whole download with a warning.
                TipWindow.TipAlert tg = new TipWindow.TipAlert(TipWindow.MessageBoxState.WARRING, "缓存文件被占用，无法清除，下载停止!", Application.Current.MainWindow);
                tg.ShowDialog();
                return;
            }

            if (!String.IsNullOrWhiteSpace(AppItem.AppUrl))
            {
                AppItem.IsDownLoading = true;
                // The call returns at once, and progress and completion arrive through the
                // handlers attached above.
                client.DownloadFileAsync(new Uri(AppItem.AppUrl, UriKind.RelativeOrAbsolute), filePath);
            }
            else
            {
                TipWindow.TipAlert tg = new TipWindow.TipAlert(TipWindow.MessageBoxState.WARRING, "应用下载地址为空!", Application.Current.MainWindow);
                tg.ShowDialog();
            }
        }

        public void StopDownLoad()
        {
            // The handlers are removed before CancelAsync, so the completion event raised by
            // cancelling does not reach the kill-and-install logic.
            client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
            client.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadFileCompleted);

            client.CancelAsync();
            client.Dispose();
            if (Parent.DownLoadAppList.Contains(this))
            {
                Parent.DownLoadAppList.Remove(this);
            }
            if (AppItem != null)
            {
                AppItem.IsDownLoading = false;
                AppItem.IsUnZip = false;// 为了解决UNZIP下载时如果取消了解压进度条没有取消问题
            }
        }

        /// <summary>
        /// 下载进度
        /// </summary>
        private void client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            AppItem.AppCurrentSize = e.BytesReceived;
        }
        /// <summary>
        /// 下载完成
        /// </summary>

        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // The item leaves the download list on success or failure alike; a failed download
            // resets the progress and the downloading flag, then stops here.
            Parent.DownLoadAppList.Remove(this);
            if (client != null)
            {
                client.DownloadProgressChanged -= new DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted -= new AsyncCompletedEventHandler(client_DownloadFileCompleted);
                client.Dispose();
            }
            if (e.Error != null)
            {
                AppItem.AppCurrentSize = 0;
                AppItem.IsDownLoading = false;
                return;
            }

            // 下载完成后关闭应用
            String processName = "";
            // Only a trailing ".exe" is stripped, because process lookup takes names without an
            // extension: "Tool.exe" gives "Tool", while "Tool.exe.old" stays as is.
            if (AppItem.AppExeName.Contains(".exe") && AppItem.AppExeName.LastIndexOf(".exe") == (AppItem.AppExeName.Length - 4))
            {
                processName = AppItem.AppExeName.Remove(AppItem.AppExeName.Length - 4);

            }
            else
            {
                processName = AppItem.AppExeName;
            }

            Process[] pro = Process.GetProcessesByName(processName);

            if ((pro != null) || (pro.Length > 0))
            {
                foreach (Process process in pro)
                {
                    // Each matching process is killed and waited on before unpacking or installing
                    // begins.
                    process.Kill();
                    process.WaitForExit();
                }
            }

            // 如果是压缩包则解压
            if (AppItem.AppType == (int)AppItemModel.appType.PACKAGE)
            {
                // Unpacking runs on its own thread, and UnzipApp clears the progress flags itself
                // when it is done.
                Thread extractThread = new Thread(new ThreadStart(UnzipApp));
                extractThread.Start();
            }
            // 如果是独立应用直接启动安装程序开启安装
            else if (AppItem.AppType == (int)AppItemModel.appType.STANDALONE)
            {
                try
                {
                    Monitor.Enter(Parent.InstallLocker);
                    if (Parent.InstallAppList.Count == 0)
                    {
                        AppInsrallStoreViewModel apvm = new AppInsrallStoreViewModel(AppItem, Parent);
                        Thread installThread = new Thread(new ThreadStart(apvm.InstallApp));
                        installThread.Start();
                    }
                    else
                    {
                        AppInsrallStoreViewModel apvm = new AppInsrallStoreViewModel(AppItem, Parent);
                        Parent.InstallAppList.Add(apvm);
                    }
                }
                catch (Exception ex)
                {
                    XiaoXin_Core_Log.WriteLog(ex.ToString());
                    AppItem.IsDownLoading = false;
                }
                finally
                {
                    Monitor.Exit(Parent.InstallLocker);
                }
            }
        }

        /// <summary>
        /// Extracts the downloaded archive into the temporary folder and deletes the archive. It
        /// then moves the temp folder into the version folder after removing every other folder
        /// under the app root. IsUnZip stays true for the whole run, and both flags are cleared at
        /// the end or when extraction fails.
        /// </summary>
        public void UnzipApp()
        {
            AppItem.IsUnZip = true;
            try
            {
                try
                {
                    // Clears any temp folder left by an earlier attempt; if no such folder exists,
                    // the exception is ignored.
                    Directory.Delete(extractPath, true);
                }
                catch
                {
                }
                _7ZipHelper._7ZipExtract(filePath, extractPath);
                File.Delete(filePath);
            }
            catch (Exception ex)
            {
                // When extraction fails, the archive and the older versions are left in place.
                XiaoXin_Core_Log.WriteLog(String.Format("Extract方法执行失败, 原因如下：{0}", ex.ToString()));
                AppItem.IsDownLoading = false;
                AppItem.IsUnZip = false;
                return;
            }

            try
            {
                // Older versions go only once the new one is unpacked, so a failed update keeps them.
                foreach (string oldDir in Directory.GetDirectories(thisAppRoot))
                {
                    // GetDirectories returns paths with no trailing backslash, so one is appended
                    // before comparing with extractPath. Every other folder is deleted, including
                    // an existing folder for this same version, which lets the move below succeed.
                    if (oldDir + "\\" != extractPath)
                    {
                        Directory.Delete(oldDir, true);
                    }
                }
                Directory.Move(extractPath, targetPath);
            }
            catch (Exception ex)
            {
                // A failure here is only logged, and the flags are still cleared below.
                XiaoXin_Core_Log.WriteLog(String.Format("client_DownloadFileCompleted方法执行失败, 原因如下：{0}", ex.ToString()));
            }

            AppItem.IsDownLoading = false;
            AppItem.IsUnZip = false;
        }

    }
}
