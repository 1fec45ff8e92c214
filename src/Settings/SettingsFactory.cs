/*
 * Reads SystrayURI and SchoolNo from the config file's appSettings once, when SettingsFactory is
 * first used; a missing key leaves that field null.
 */
using System.Configuration;

namespace MeldeVel.Settings
{
    public class AppSettings
    {
        public string SystrayURI;
        public string SchoolNo;
    }

    /// <summary>
    /// The settings from the app's config file.
    /// </summary>
    public class SettingsFactory
    {
        public static readonly AppSettings CurrentSettings = new AppSettings
        {
            SystrayURI = ConfigurationManager.AppSettings["SystrayURI"],
            SchoolNo = ConfigurationManager.AppSettings["SchoolNo"]
        };
    }
}
