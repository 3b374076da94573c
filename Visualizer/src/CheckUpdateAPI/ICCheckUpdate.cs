using System;
using System.Net;
using com.dormetro.windows.AppKit;
using Newtonsoft.Json;

namespace CheckUpdateAPI
{
    /// <summary>
    /// Asks DORMETRO's update service for the newest version; the answer is an AppKit.ICUpdateInfo in JSON.
    /// The service's address is a setting (http(s):// or file://); stubs/UpdateService holds a stand-in answer.
    /// </summary>
    public static class ICCheckUpdate
    {
        /// <summary>
        /// Synchronous. Download and JSON errors are not caught here and reach the caller.
        /// </summary>
        public static ICUpdateInfo getNewestVersion(string serviceAddress)
        {
            using (WebClient client = new WebClient())
            {
                return JsonConvert.DeserializeObject<ICUpdateInfo>(client.DownloadString(new Uri(serviceAddress)));
            }
        }

        /// <summary>
        /// False when newest is null or either version fails to parse. Because missing parts count
        /// as lower, "1.2.0" is newer than "1.2".
        /// </summary>
        public static bool isNewerVersion(ICUpdateInfo newest, string currentVersion)
        {
            Version newestVersion, installedVersion;
            return newest != null && Version.TryParse(newest.version, out newestVersion)
                && Version.TryParse(currentVersion, out installedVersion) && newestVersion > installedVersion;
        }
    }
}
