/*
 * Saves the accepted license version under the current user's registry key for this project;
 * declining writes nothing.
 */
using Microsoft.Win32;

namespace com.dormetro.windows.Visualizer
{
    public class ProjectInfo
    {
        public static string prjName = "Visualizer";
        public static void EULA_result(bool accept, string app_version)
        {
            if (accept)
            {
                // The key path depends on prjName.
                Registry.SetValue("HKEY_CURRENT_USER\\SOFTWARE\\DORMETRO\\" + ProjectInfo.prjName, "eula_accept_version", app_version);
                
            }
        }
    }
}
