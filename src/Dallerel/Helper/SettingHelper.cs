/*
 * Holds the program's appSettings values in one shared instance, SettingModel, whose property
 * initializers each read their key once when that instance is built, so later edits to the
 * configuration file are not seen.
 */
using System.Configuration;

namespace Dallerel.Helper.Setting
{
    /// <summary>
    /// The program's settings, read once from the appSettings of the exe's configuration file.
    /// </summary>
    public class SettingHelper
    {
        public static SettingHelper SettingModel { get; } = new SettingHelper();

        public string BaseAddress { get; } = ConfigurationManager.AppSettings["BaseAddress"];
        public string UsersFile { get; } = ConfigurationManager.AppSettings["UsersFile"];
        /// <summary>
        /// Only the exact lowercase text "true" turns this on; "True", a missing key or any other
        /// value leaves it false.
        /// </summary>
        public bool ShowClientRequestLogOnServer { get; } = ConfigurationManager.AppSettings["ShowClientRequestLogOnServer"] == "true";
        public string EzTspBaseUrl { get; } = ConfigurationManager.AppSettings["EzTspBaseUrl"];
        public string EzTspApiKey { get; } = ConfigurationManager.AppSettings["EzTspApiKey"];
        public string MoadianPrivateKey { get; } = ConfigurationManager.AppSettings["MoadianPrivateKey"];
        public string MoadianMemoryId { get; } = ConfigurationManager.AppSettings["MoadianMemoryId"];
        public string MoadianCodeEghtesadi { get; } = ConfigurationManager.AppSettings["MoadianCodeEghtesadi"];
    }
}
