// "Save a copy to BRIVERIA cloud": UploadManager's sign-in rule and its upload of a saved file, against the cloud
// stand-in (stubs/ICCloudStorage: accounts and storage folder from OMNISTOR_ACCOUNTS / OMNISTOR_STORAGEFOLDER).
// UploadManager hands its items to WPF's Application (StartItem, the callbacks, HandleUploadResult), which mono lacks:
// the tests make the call of its UploadAction themselves and give the progress to its HandleUploadProgress.
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using com.dormetro.windows.Visualizer;
using ICCloudStorage;
using ICCloudStorage.OmniStor;
using ICCloudStorage.OmniStor.Responses;
using Visualizer.Tests.CameraKit.Wireless;
using Xunit;

namespace Visualizer.Tests
{
    // AppSettings and UploadManager are one each a process: tests that use them belong in this collection
    [Collection("AppSettings")]
    public class CloudUploadTests : IDisposable
    {
        /// <summary>
        /// One folder per test instance, deleted in Dispose with everything under it.
        /// </summary>
        private readonly string folder = Path.Combine(Path.GetTempPath(), "CloudUploadTests-" + Guid.NewGuid().ToString("N"));
        private readonly string storage;
        /// <summary>
        /// The values from before the test, put back in Dispose for the rest of the process.
        /// </summary>
        private readonly string accounts = Environment.GetEnvironmentVariable("OMNISTOR_ACCOUNTS");
        private readonly string storageFolder = Environment.GetEnvironmentVariable("OMNISTOR_STORAGEFOLDER");
        private readonly UploadManager manager;

        public CloudUploadTests()
        {
            storage = Path.Combine(folder, "cloud");
            Directory.CreateDirectory(folder);
            // teacher is the account these tests sign in as, with "secret" as its password. The
            // storage folder is not created here, so its absence shows that nothing was uploaded.
            Environment.SetEnvironmentVariable("OMNISTOR_ACCOUNTS", "teacher:secret");
            Environment.SetEnvironmentVariable("OMNISTOR_STORAGEFOLDER", storage);
            // This must come before UploadManager.Shared is first used, so the settings it writes
            // land under ProgramFolders.Root.
            ProgramFolders.RedirectAppSettings();
            manager = UploadManager.Shared;
            // The shared manager may still hold an earlier test's sign-in.
            manager.ClearAuthorization();
        }

        public void Dispose()
        {
            manager.ClearAuthorization();
            Environment.SetEnvironmentVariable("OMNISTOR_ACCOUNTS", accounts);
            Environment.SetEnvironmentVariable("OMNISTOR_STORAGEFOLDER", storageFolder);
            Directory.Delete(folder, true);
            // This comes after ClearAuthorization, because that call writes settings too.
            ProgramFolders.Clean(Environment.SpecialFolder.ApplicationData);
        }

        private OmniStorManager Service
        {
            // Reads the private field by name; after a rename GetField returns null and this
            // throws.
            get { return (OmniStorManager)typeof(UploadManager).GetField("service", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager); }
        }

        // the sign-in window's call; UploadManager keeps the token after the callback
        private OmniStorAPIStatus SignIn(string password)
        {
            TaskCompletionSource<CloudAPIResult> done = new TaskCompletionSource<CloudAPIResult>();
            ManualResetEvent tokenKept = new ManualResetEvent(false);
            Action<AppSettings.Keys, string> onTokenKept = (key, value) => tokenKept.Set();
            AppSettings.Shared.AddObserver(AppSettings.Keys.BRIVERIACloudUserToken, onTokenKept);
            try
            {
                manager.AuthorizeBRIVERIA(new LoginCredentials("teacher", password), result => done.SetResult(result));
                // The 30 s bound turns a callback that never comes into a failed assertion instead
                // of a hung run.
                Assert.True(done.Task.Wait(30000));
                OmniStorAPIStatus status = (OmniStorAPIStatus)done.Task.Result.Status;
                // On success the callback comes before the token is stored, so the test waits for
                // the setting's observer. On failure the || skips the wait.
                Assert.True(status != OmniStorAPIStatus.SUCCESS || tokenKept.WaitOne(30000));
                return status;
            }
            finally
            {
                AppSettings.Shared.RemoveObserver(AppSettings.Keys.BRIVERIACloudUserToken, onTokenKept);
            }
        }

        // the program's hook after each save (internal class)
        private static void HandleSaveFile(string path)
        {
            typeof(UploadManager).Assembly.GetType("com.dormetro.windows.Visualizer.BRIVERIA.FileSavingManager")
                .GetMethod("HandleSaveFile").Invoke(null, new object[] { path });
        }

        private string SavedFile(string name, int size)
        {
            string path = Path.Combine(folder, name);
            byte[] bytes = new byte[size];
            // Seeding with the size gives the same bytes for the same size on every run.
            new Random(size).NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        // UploadManager.Upload's UploadAction: its service, the task's transaction id (empty on the first attempt), the
        // progress to HandleUploadProgress
        private CloudAPIResult Upload(UploadTaskItem item, string path)
        {
            MethodInfo handleUploadProgress = typeof(UploadManager).GetMethod("HandleUploadProgress", BindingFlags.NonPublic | BindingFlags.Instance);
            TaskCompletionSource<CloudAPIResult> done = new TaskCompletionSource<CloudAPIResult>();
            item.AttemptCount += 1;
            Service.UploadToDefaultFolder(path, Path.GetFileName(path), result => done.SetResult(result), (transactionID, bytesSent, totalBytes) =>
            {
                // The progress is given as a percentage: 75000 of 150000 bytes sent gives 50.
                handleUploadProgress.Invoke(manager, new object[] { transactionID, (double)bytesSent / totalBytes * 100, item });
            }, item.transactionID);
            Assert.True(done.Task.Wait(30000));
            return done.Task.Result;
        }

        [Fact]
        public void SignedInUploadPutsTheSavedFileInTheUsersCloudFolder()
        {
            Assert.Equal(OmniStorAPIStatus.SUCCESS, SignIn("secret"));
            Assert.Equal(Service.UserToken, AppSettings.Shared.BRIVERIACloudUserToken);
            using (Posts statusChanged = new Posts(UploadManager.ICNotification.CloudUploadStatusChanged))
            {
                // the setting page's "save a copy to cloud"
                AppSettings.Shared.SaveCopyToBRIVERIACloud = true;
                Assert.Equal(UploadManager.Status.NoTask, manager.CurrentStatus);
                Assert.NotEmpty(statusChanged.UserInfos);
            }

            string saved = SavedFile("snapshot.jpg", 150000);
            UploadTaskItem item = new UploadTaskItem("snapshot.jpg", 150000, UploadTaskItem.Status.Started);
            Assert.Equal(OmniStorAPIStatus.APIStatusOK, (OmniStorAPIStatus)Upload(item, saved).Status);
            Assert.Equal(File.ReadAllBytes(saved), File.ReadAllBytes(Path.Combine(storage, "teacher", "snapshot.jpg")));
            // The last progress call must report every byte.
            Assert.Equal(100, item.ProgressValue);
            Assert.NotEqual("", item.transactionID);

            // at the next start UploadManager takes the kept token up again
            Service.UserToken = null;
            // Made through the private constructor, so it reads the kept token on its own.
            UploadManager restarted = (UploadManager)Activator.CreateInstance(typeof(UploadManager), true);
            // The new instance's observer on the shared settings is taken off again, so later
            // changes reach only UploadManager.Shared. A delegate made for the same target and
            // method is equal to the one that was added.
            AppSettings.Shared.RemoveObserver(AppSettings.Keys.SaveCopyToBRIVERIACloud, (Action<AppSettings.Keys, string>)typeof(UploadManager)
                .GetMethod("OnNotify_SaveCopyToBRIVERIACloudChanged", BindingFlags.NonPublic | BindingFlags.Instance).CreateDelegate(typeof(Action<AppSettings.Keys, string>), restarted));
            Assert.True(restarted.IsAuthorized);
        }

        [Fact]
        public void SavedFileGoesToTheCloudOnlyWhileSignedInWithSaveCopyOn()
        {
            string saved = SavedFile("snapshot.jpg", 1000);

            // A wrong password leaves no token and no sign-in, so the save hook below has nothing
            // to act on.
            Assert.Equal(OmniStorAPIStatus.INVALID_CREDENTIALS, SignIn("wrong"));
            Assert.False(manager.IsAuthorized);
            Assert.Equal("", AppSettings.Shared.BRIVERIACloudUserToken);
            HandleSaveFile(saved);

            // signed in, but "save a copy" off
            Assert.Equal(OmniStorAPIStatus.SUCCESS, SignIn("secret"));
            Assert.Equal(UploadManager.Status.Disabled, manager.CurrentStatus);
            HandleSaveFile(saved);
            // Nothing is queued and the cloud folder is never created.
            Assert.Empty(manager.taskItems);
            Assert.False(Directory.Exists(storage));

            // both: ready to take saved files (their upload list UploadManager fills through WPF's Application, which mono lacks)
            AppSettings.Shared.SaveCopyToBRIVERIACloud = true;
            // Only a sign-in together with "save a copy" moves the status from Disabled to NoTask.
            Assert.Equal(UploadManager.Status.NoTask, manager.CurrentStatus);

            // signing out drops the token and "save a copy"
            manager.ClearAuthorization();
            Assert.Equal(UploadManager.Status.Disabled, manager.CurrentStatus);
            Assert.Equal("", AppSettings.Shared.BRIVERIACloudUserToken);
            Assert.False(AppSettings.Shared.SaveCopyToBRIVERIACloud);
        }
    }
}
