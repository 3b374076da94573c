using System;
using System.IO;
using System.Windows;
using com.dormetro.windows.AppKit;
using com.dormetro.windows.LogKit;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// App.xaml: one instance, the log, then MainCenterControl shows the EULA window or the first MainWindow.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ICWpfSingleInstance.Make(ProjectInfo.prjName, this);

            // the log: <local application data>\DORMETRO\Visualizer log\<date>.log, beside the program's other files
            ICLog.AppName = ProjectInfo.prjName;
            ICLog.LogFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORMETRO");
            // Logging is turned on only after AppName and LogFilePath are set.
            ICLog.IsSupportedLog = true;

            Version osVersion = Environment.OSVersion.Version;
            // The OS version is passed as major.minor, so 10.0.x gives "10.0". Bitness is passed
            // as "64" or "32".
            MainCenterControl.sharedSingleInstance.readyToStartApp(osVersion.Major + "." + osVersion.Minor, Environment.Is64BitOperatingSystem ? "64" : "32");
        }
    }
}
