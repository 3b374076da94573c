using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using com.dormetro.windows.Visualizer;
using Xunit;

namespace Visualizer.Tests
{
    // SettingConfig's tests point the app-data folder (mono: XDG_CONFIG_HOME) elsewhere: they run alone.
    [CollectionDefinition("AppData", DisableParallelization = true)]
    public class AppDataCollection
    {
    }

    /// <summary>
    /// A temp app-data folder for SettingConfig: its static file paths are bound to it when its type initialiser runs here.
    /// </summary>
    public sealed class AppDataFolder : IDisposable
    {
        /// <summary>
        /// One root per fixture, so tests that share the fixture share these files.
        /// </summary>
        public readonly string Root = Path.Combine(Path.GetTempPath(), "VisualizerSettingsTests-" + Guid.NewGuid().ToString("N"));
        public readonly string CameraSettingFile;
        public readonly string PairSettingFile;

        public AppDataFolder()
        {
            Directory.CreateDirectory(Root);
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // On mono the app-data folder follows XDG_CONFIG_HOME. It only has to hold while the
            // type initialiser runs, since the paths are then kept in static fields.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Root, "appdata"));
            try
            {
                // This runs the initialiser only if it has not run yet. If SettingConfig was used
                // earlier in the process, its paths lie outside Root and the StartsWith check
                // below fails.
                RuntimeHelpers.RunClassConstructor(typeof(SettingConfig).TypeHandle);
            }
            finally
            {
                // Put back even when the initialiser throws, so other tests see the old value.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
            CameraSettingFile = settingFile("cameraSettingFile");
            PairSettingFile = settingFile("pairSettingFile");
        }

        // The paths are joined with '\': mono saves under that literal name but loads (XmlDocument.Load, through a file
        // URI) with '/' for '\'. There the literal name links to the file the load reads; the tests use that one.
        private string settingFile(string field)
        {
            string path = (string)typeof(SettingConfig).GetField(field, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.StartsWith(Root, path);
            // On Windows '\' is the separator, so the path is already the real one.
            if (Path.DirectorySeparatorChar == '\\')
            {
                return path;
            }
            string file = path.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            // Creates a link named with the literal '\' path that points at the '/' file, so saves
            // and loads reach the same data. symlink returns 0 on success.
            Assert.Equal(0, symlink(file, path));
            return file;
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int symlink(string target, string linkPath);

        public void Dispose()
        {
            Directory.Delete(Root, true);
        }
    }

    [Collection("AppData")]
    public class SettingsTests : IClassFixture<AppDataFolder>
    {
        private readonly AppDataFolder _appData;

        public SettingsTests(AppDataFolder appData)
        {
            _appData = appData;
        }

        [Fact]
        public void CameraSettingsPerClassAndIDocCamPairsAreKeptInTheAppDataFiles()
        {
            // MainWindow.saveCameraConfig hands allConfig() (keyed by "camera_class") over; loadCameraConfig reads one class back.
            Dictionary<string, string> uvc = new Dictionary<string, string> { { "camera_class", "ICCameraUVC" }, { "rotate", "90" }, { "zoom", "1.5" } };
            // The &, < and " in pwd check that values are escaped in the XML and read back
            // unchanged.
            Dictionary<string, string> iDocCam = new Dictionary<string, string> { { "camera_class", "ICNetCameraIDocCam" }, { "rotate", "0" }, { "user", "admin" }, { "pwd", "a&<\"b" } };
            SettingConfig.saveCameraConfig(uvc);
            SettingConfig.saveCameraConfig(iDocCam);
            uvc = new Dictionary<string, string>(uvc) { ["rotate"] = "180" };
            // Saving a class that is already kept replaces its entry; the Single check below
            // relies on that.
            SettingConfig.saveCameraConfig(uvc);
            // A config without camera_class is saved as well. The loads below show it leaves every
            // class's entry as it was.
            SettingConfig.saveCameraConfig(new Dictionary<string, string> { { "rotate", "270" } });

            Assert.Equal(uvc, SettingConfig.loadCameraConfigInFile("ICCameraUVC"));
            Assert.Equal(iDocCam, SettingConfig.loadCameraConfigInFile("ICNetCameraIDocCam"));
            // A class never saved reads back as empty, not null.
            Assert.Empty(SettingConfig.loadCameraConfigInFile("ICCameraV4K"));
            Assert.Single(XDocument.Parse(File.ReadAllText(_appData.CameraSettingFile)).Root.Elements("Camera"), e => (string)e.Attribute("camera_class") == "ICCameraUVC");

            // savePairSuccess adds to MainWindow.pairDevice and saves it all, removePair takes one out and saves; showSavedPair_iDocCam reads them.
            Dictionary<string, string> pairDevice = new Dictionary<string, string>();
            pairDevice.Add("uuid-1", "iDocCam A");
            SettingConfig.savePairConfigs(pairDevice);
            pairDevice.Add("uuid-2", "iDocCam B");
            SettingConfig.savePairConfigs(pairDevice);
            Assert.Equal(pairDevice, SettingConfig.loadPairConfigs());
            pairDevice.Remove("uuid-1");
            // Each save writes the whole dictionary, so the removed uuid is gone from the file.
            SettingConfig.savePairConfigs(pairDevice);
            Assert.Equal(new Dictionary<string, string> { { "uuid-2", "iDocCam B" } }, SettingConfig.loadPairConfigs());
        }

        [Fact]
        public void MissingOrGarbledFilesReadAsNoSettingsAndTheNextSaveWritesThemAnew()
        {
            // The tests share the fixture and run in any order; File.Delete does not throw when a
            // file is already gone.
            File.Delete(_appData.CameraSettingFile);
            File.Delete(_appData.PairSettingFile);
            Assert.Empty(SettingConfig.loadCameraConfigInFile("ICCameraUVC"));
            Assert.Empty(SettingConfig.loadPairConfigs());

            // XML cut off in the middle of an attribute must read as no settings, not throw.
            File.WriteAllText(_appData.CameraSettingFile, "<camera_configs><Camera camera_class=\"ICCameraUVC\" rotate=");
            File.WriteAllText(_appData.PairSettingFile, "<pair_configs><Camera uuid=");
            Assert.Empty(SettingConfig.loadCameraConfigInFile("ICCameraUVC"));
            Assert.Empty(SettingConfig.loadPairConfigs());

            Dictionary<string, string> vzr = new Dictionary<string, string> { { "camera_class", "ICCameraVZR" }, { "zoom", "2" } };
            Dictionary<string, string> pairs = new Dictionary<string, string> { { "uuid-3", "iDocCam C" } };
            SettingConfig.saveCameraConfig(vzr);
            SettingConfig.savePairConfigs(pairs);
            Assert.Equal(vzr, SettingConfig.loadCameraConfigInFile("ICCameraVZR"));
            Assert.Equal(pairs, SettingConfig.loadPairConfigs());
        }
    }

    // AppSettings' files under ProgramFolders (as CloudUploadTests', whose collection this joins so they don't overlap).
    [Collection("AppSettings")]
    public class AppSettingsTests : IDisposable
    {
        public AppSettingsTests()
        {
            ProgramFolders.RedirectAppSettings();
            // Cleaned first, as an earlier test in the process may have left a settings file.
            ProgramFolders.Clean(Environment.SpecialFolder.ApplicationData);
        }

        public void Dispose()
        {
            ProgramFolders.Clean(Environment.SpecialFolder.ApplicationData);
        }

        // a fresh AppSettings (through the private constructor AppSettings.Shared uses) reads the file anew
        private static AppSettings newAppSettings()
        {
            AppSettings settings = (AppSettings)Activator.CreateInstance(typeof(AppSettings), true);
            Configuration config = (Configuration)typeof(AppSettings).GetField("config", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(settings);
            // Checks that the redirect took hold, so no test writes to the user's real settings.
            Assert.StartsWith(ProgramFolders.Root, config.FilePath);
            return settings;
        }

        [Fact]
        public void AppSettingsAreKeptInTheirFileAndTheObserversAreTold()
        {
            AppSettings settings = newAppSettings();
            List<string> told = new List<string>();
            // Observers get null for a removed value.
            Action<AppSettings.Keys, string> observer = (key, value) => told.Add(key + "=" + (value ?? "(removed)"));
            settings.AddObserver(AppSettings.Keys.SaveCopyToBRIVERIACloud, observer);
            settings.AddObserver(AppSettings.Keys.BRIVERIACloudUserToken, observer);

            // SettingPage's check box and UploadManager's sign-in, then a fresh read of the file.
            Assert.False(settings.SaveCopyToBRIVERIACloud);
            settings.SaveCopyToBRIVERIACloud = true;
            settings.BRIVERIACloudUserToken = "token-1";
            AppSettings fresh = newAppSettings();
            Assert.True(fresh.SaveCopyToBRIVERIACloud);
            Assert.Equal("token-1", fresh.BRIVERIACloudUserToken);

            // UploadManager's sign-out: an empty token removes the value; a removed observer hears nothing more.
            settings.RemoveObserver(AppSettings.Keys.SaveCopyToBRIVERIACloud, observer);
            // A null token removes the key, so the fresh read falls back to the default passed in.
            settings.BRIVERIACloudUserToken = null;
            // Its observer is already removed, so this change is missing from told.
            settings.SaveCopyToBRIVERIACloud = false;
            fresh = newAppSettings();
            Assert.Equal("none", fresh.GetValue(AppSettings.Keys.BRIVERIACloudUserToken, "none"));
            Assert.False(fresh.SaveCopyToBRIVERIACloud);
            Assert.Equal(new[] { "SaveCopyToBRIVERIACloud=True", "BRIVERIACloudUserToken=token-1", "BRIVERIACloudUserToken=(removed)" }, told);
        }
    }
}
