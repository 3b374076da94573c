using System;
using System.Collections;
using System.IO;
using System.Threading;
using com.dormetro.windows.LogKit;
using Xunit;

namespace Visualizer.Tests.LogKit
{
    // ICLog keeps its state in statics and initialises on the first set of IsSupportedLog,
    // so each case runs in an AppDomain of its own, as a freshly started program would.
    public class ICLogTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each case, so every case gets its own folder name.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // ICLog joins with '\': under mono its log folder and file lie beside ours, named "<folder>\Visualizer log..."
            foreach (string entry in Directory.GetFileSystemEntries(Path.GetTempPath(), Path.GetFileName(folder) + "*"))
            {
                if (File.Exists(entry)) File.Delete(entry); else Directory.Delete(entry, true);
            }
        }

        [Fact]
        public void PrintLogWritesTheMessageToTheLogFile()
        {
            Directory.CreateDirectory(folder);

            AppDomain domain = newDomain(folder, "Visualizer");
            // Statics of the other domain are out of reach, so results come back through SetData
            // and GetData.
            domain.DoCallBack(new CrossAppDomainDelegate(startAndLog));
            string logFile = (string) domain.GetData("logFile");
            AppDomain.Unload(domain);

            string text = File.ReadAllText(logFile);
            // The expected values are the ones startAndLog puts under keys "0", "1", "2" and "5".
            Assert.Contains("Thread ID: 7", text);
            Assert.Contains("Line number: 42", text);
            Assert.Contains("File Name: MainWindow.cs", text);
            Assert.Contains("camera attached", text);
        }

        [Fact]
        public void FailedInitialisationLeavesLoggingOff()
        {
            // A log folder that cannot be created: its parent is a file.
            File.WriteAllText(folder, "");
            // The file written just above, at folder, makes "sub" impossible to create.
            Assert.False(startsLogging(Path.Combine(folder, "sub"), "Visualizer"));

            // No program name: the set-up is skipped, so logging stays off (PrintLog would have no worker).
            Assert.False(startsLogging(Path.GetTempPath(), ""));
        }

        private static bool startsLogging(string logFolder, string appName)
        {
            AppDomain domain = newDomain(logFolder, appName);
            domain.DoCallBack(new CrossAppDomainDelegate(startOnly));
            bool supported = (bool) domain.GetData("supported");
            AppDomain.Unload(domain);
            return supported;
        }

        private static AppDomain newDomain(string logFolder, string appName)
        {
            // The current setup information is reused, so the new domain loads the same test and
            // program assemblies.
            AppDomain domain = AppDomain.CreateDomain("ICLogTest", null, AppDomain.CurrentDomain.SetupInformation);
            domain.SetData("folder", logFolder);
            domain.SetData("appName", appName);
            return domain;
        }

        private static void startOnly()
        {
            // AppName and LogFilePath have to be set before IsSupportedLog, since setting it
            // starts the initialisation.
            ICLog.AppName = (string) AppDomain.CurrentDomain.GetData("appName");
            ICLog.LogFilePath = (string) AppDomain.CurrentDomain.GetData("folder");
            ICLog.IsSupportedLog = true;
            // Read back: false when the initialisation failed or was skipped.
            AppDomain.CurrentDomain.SetData("supported", ICLog.IsSupportedLog);
            if (!ICLog.IsSupportedLog)
            {
                // what is posted to a logger that is off is dropped
                ICLog.SharedLog.PrintLog(new Hashtable { { "0", 1 }, { "1", "dropped" } });
            }
        }

        private static void startAndLog()
        {
            startOnly();

            Hashtable userInfo = new Hashtable();
            userInfo.Add("0", 7);
            userInfo.Add("1", 42);
            userInfo.Add("2", "MainWindow.cs");
            userInfo.Add("3", "caller");
            userInfo.Add("4", "current");
            userInfo.Add("5", "camera attached");
            ICLog.SharedLog.PrintLog(userInfo);

            // Read after logging; the test then opens it as the file that was written, not as the
            // folder set before.
            AppDomain.CurrentDomain.SetData("logFile", ICLog.LogFilePath);
        }
    }
}
