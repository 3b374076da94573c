using System;
using System.IO;
using com.dormetro.windows.FileKit;
using Xunit;

namespace Visualizer.Tests.ToolKit
{
    public class FileKitTests
    {
        [Fact]
        public void CheckFileNameRejectsEachWindowsIllegalCharacter()
        {
            bool isValid;
            // Spaces, dots, dashes and brackets are accepted.
            ICFileNameFormat.CheckFileName("Snapshot 2024-01-02 03.04.05 (1).jpg", out isValid);
            Assert.True(isValid);

            // The nine characters Windows forbids in file names.
            foreach (char c in "\\/:*?\"<>|")
            {
                ICFileNameFormat.CheckFileName("a" + c + "b", out isValid);
                Assert.False(isValid, "accepted " + c);
            }
        }

        [Fact]
        public void CheckFilePathAccessPermissionWritesAndRemovesTheProbeFile()
        {
            string dir = Path.Combine(Path.GetTempPath(), "ICAccessPermission." + Guid.NewGuid());
            Directory.CreateDirectory(dir);
            try
            {
                bool isValidated;
                ICAccessPermission.CheckFilePathAccessPermission(dir, out isValidated);
                Assert.True(isValidated);
                // The probe path is joined with '\' as the code joins it.
                Assert.False(File.Exists(dir + "\\temp.dormetro"));

                // The code joins with "\\" (Windows): a folder under a missing one fails on both systems.
                ICAccessPermission.CheckFilePathAccessPermission(Path.Combine(dir, "missing", "folder"), out isValidated);
                Assert.False(isValidated);

                // An empty path fails.
                ICAccessPermission.CheckFilePathAccessPermission(string.Empty, out isValidated);
                Assert.False(isValidated);
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }
}
