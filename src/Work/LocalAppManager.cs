/*
 * Keeps the local app list configuration for the logged-in account through one shared instance,
 * Mnger. InitData has to run first: it builds the per-account XML path, loads the saved
 * XMLAppConfig or makes a default, and settles the download directory. Save then rebuilds
 * AppConfig's type list from the given models and writes it back to the same path.
 */
using System.Collections.Generic;
using XiaoXin.Core.SiYeCao;
using XiaoXin.Core;
using XiaoXin.Core.Helpers;

namespace MeldeVel.Work
{
    public class LocalAppManager
    {
        /// <summary>
        /// The only instance; the constructor is private, so all callers share its paths and
        /// AppConfig.
        /// </summary>
        public static readonly LocalAppManager Mnger = new LocalAppManager();
        LocalAppManager()
        {

        }

        //当前登录用户EASYAPP配置文件保存目录
        public string LocalAppConfigPath { get; private set; }

        //软件列表下载目录
        public string LocalAppExePath { get; private set; }

        public XMLAppConfig AppConfig { get; set; }

        /// <summary>
        /// 初始化本地客户端软件配置目录
        /// </summary> 
        public void InitData()
        {
            LocalAppConfigPath = ApplicationDataCacheDir.MyAppListConfigDir
                + "\\"
                + SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.accountId
                + "@"
                + SiYeCaoUserManager.SiYeCaoMnger.LoginInfo.fleafXmppServer
                + "_AppList.xml";
            XMLAppConfig appConfig=null;

            XmlSerializerHelper<XMLAppConfig>.DeSerialize(LocalAppConfigPath,out appConfig);
            // A loaded config with AppDownloadDir set keeps it; one with a blank value falls to
            // the else branch but keeps its other contents.
            if (appConfig != null && !string.IsNullOrWhiteSpace(appConfig.AppDownloadDir))
            {
                LocalAppExePath = appConfig.AppDownloadDir;
            }
            else
            {                
                // Only when nothing was loaded is a default made, holding one type named 默认.
                if (appConfig == null) 
                { 
                    appConfig = new XMLAppConfig();
                    appConfig.AppTypeItems= new List<XMLAppType>();
                    appConfig.AppTypeItems.Add(new XMLAppType{AppTypeName = "默认"});
                }
                LocalAppExePath = ApplicationDataCacheDir.AppDataCacheDir+"\\AppDownload";
                if (!System.IO.Directory.Exists(LocalAppExePath))
                {
                    System.IO.Directory.CreateDirectory(LocalAppExePath);
                }
            }      
            AppConfig = appConfig;
        }



        /// <summary>
        /// InitData must have run first, since AppConfig is dereferenced unconditionally when the
        /// download path is stored.
        /// </summary>
        public void Save(List<AppTypeModel> applist)
        {
            if (AppConfig != null && AppConfig.AppTypeItems != null)
            {
                // Old types are cleared, so the file holds exactly the types in applist; a null or
                // empty applist saves none.
                AppConfig.AppTypeItems.Clear();
            }
            AppConfig.AppDownloadDir = LocalAppExePath;
            if (applist != null && applist.Count != 0)
            {
                foreach (var item in applist)
                {
                    XMLAppType appType = new XMLAppType(item.AppTypeName);
                    appType.IsExpand = item.IsExpand;
                    appType.AppTypeId = item.AppTypeId;
                    // A type with no apps leaves AppItems unset rather than an empty list.
                    if (item.AppItems != null && item.AppItems.Count != 0)
                    {
                        appType.AppItems = new List<XMLAppItem>();
                        foreach (var app in item.AppItems)
                        {
                            appType.AppItems.Add(new XMLAppItem(app.AppName, app.AppExeName, app.AppPath, app.AppSize, app.AppIcon, app.AppType,app.AppId,app.AppVer,app.AppUrl));
                        }
                    }
                    this.AppConfig.AppTypeItems.Add(appType);
                }
            }
            XmlSerializerHelper<XMLAppConfig>.Serialize(LocalAppConfigPath, AppConfig);
        }
    }
}
