/*
 * Plain data classes for the saved app list: a config holds a download folder and a list of
 * categories, and each category holds a list of app entries. Every class has a public
 * parameterless constructor and settable properties only.
 */
using System.Collections.Generic;

namespace MeldeVel.Work
{
    /// <summary>
    /// The user's app list as saved in XML: the download folder and the categories.
    /// </summary>
    public class XMLAppConfig
    {
        public string AppDownloadDir { get; set; }
        /// <summary>
        /// Null until assigned, so code that reads AppTypeItems or a category's AppItems has to
        /// fill them first.
        /// </summary>
        public List<XMLAppType> AppTypeItems { get; set; }
    }

    public class XMLAppType
    {
        public XMLAppType()
        {
            // New categories start expanded, including those made by the name constructor, which
            // chains to this one.
            IsExpand = true;
        }

        public XMLAppType(string name) : this()
        {
            AppTypeName = name;
        }

        public bool IsExpand { get; set; }
        public string AppTypeName { get; set; }
        public string AppTypeId { get; set; }
        public string AppIsDefault { get; set; }
        public List<XMLAppItem> AppItems { get; set; }
    }

    public class XMLAppItem
    {
        public XMLAppItem()
        {
        }

        public XMLAppItem(string appName, string appExeName, string appExePath, string appSize, string appIcon, int appType, string appId, string appVer, string appUrl)
        {
            AppName = appName;
            AppExeName = appExeName;
            AppExePath = appExePath;
            AppSize = appSize;
            AppIcon = appIcon;
            AppType = appType;
            AppId = appId;
            AppVer = appVer;
            AppUrl = appUrl;
        }

        public string AppName { get; set; }
        public string AppExeName { get; set; }
        public string AppExePath { get; set; }
        public string AppSize { get; set; }
        public string AppIcon { get; set; }
        public int AppType { get; set; }
        public string AppId { get; set; }
        public string AppVer { get; set; }
        public string AppUrl { get; set; }
    }
}
