using System;
using System.Diagnostics;
using System.IO;
using CheckUpdateAPI;
using com.dormetro.windows.AppKit;
using com.dormetro.windows.Visualizer;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Visualizer.Tests
{
    public class UpdateCheckTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own folder, so parallel runs do not clash.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "VisualizerUpdateCheckTests-" + Guid.NewGuid().ToString("N"));

        public UpdateCheckTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        /// <summary>The stand-in answer (stubs/UpdateService/update.json) with another version, as a file:// address.</summary>
        private string answerWithVersion(string version)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // This walks up from the test's base directory. At the root, GetDirectoryName returns
            // null and Path.Combine throws instead of looping forever.
            while (!File.Exists(Path.Combine(dir, "stubs", "UpdateService", "update.json")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            JObject answer = JObject.Parse(File.ReadAllText(Path.Combine(dir, "stubs", "UpdateService", "update.json")));
            answer["version"] = version;
            // The version is part of the file name, so the two answers in one test do not
            // overwrite each other.
            string file = Path.Combine(_dir, "update-" + version + ".json");
            File.WriteAllText(file, answer.ToString());
            return new Uri(file).AbsoluteUri;
        }

        [Fact]
        public void OnlyAnAnswerWithAHigherVersionThanTheProgramsIsAnUpdate()
        {
            // SettingCheckUpdate: getNewestVersion(updateServer), then isNewerVersion(newest, MainWindow.GetAppVersion()).
            string installed = FileVersionInfo.GetVersionInfo(typeof(AppSettings).Assembly.Location).FileVersion;
            // A FileVersion that Version cannot parse throws here and fails the test.
            Version version = Version.Parse(installed);
            ICUpdateInfo same = ICCheckUpdate.getNewestVersion(answerWithVersion(installed));
            ICUpdateInfo newer = ICCheckUpdate.getNewestVersion(answerWithVersion(new Version(version.Major + 1, 0, 0, 0).ToString()));
            Assert.False(ICCheckUpdate.isNewerVersion(same, installed));
            Assert.True(ICCheckUpdate.isNewerVersion(newer, installed));

            // No answer or an unreadable version is no update.
            Assert.False(ICCheckUpdate.isNewerVersion(new ICUpdateInfo { version = "beta" }, installed));
            Assert.False(ICCheckUpdate.isNewerVersion(null, installed));
        }
    }
}
