/*
 * Tests whether the process can create a file in a given directory. It creates a fixed-name
 * temporary file there, deletes it again, and reports the result through an out flag instead of
 * throwing.
 */
namespace com.dormetro.windows.FileKit
{
    using System;
    using System.IO;

    /// <summary>
    /// ICAccessPermission.cs
    /// </summary>
    public class ICAccessPermission
    {
        /// <summary>
        /// The temporary file name
        /// </summary>
        private static string _tempFileName = "temp.dormetro";

        /// <summary>
        /// 檢查目标路徑是否有寫入權限 false沒有 true有
        /// </summary>
        /// <param name="path">path</param>
        /// <param name="isValidated">isValidated</param>
        public static void CheckFilePathAccessPermission(string path, out bool isValidated)
        {
            isValidated = false;
            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    DirectoryInfo dir = new DirectoryInfo(path);
                    // FileMode.Create overwrites any existing file of that name, so a probe file
                    // left over from an earlier call does not make the check fail.
                    FileStream filePermission = new FileStream(path + "\\" + _tempFileName, FileMode.Create);
                    filePermission.Close();
                    filePermission?.Dispose();
                }
                catch (Exception ex)
                {
                    // Any failure to create the file, such as a missing directory or denied
                    // access, ends up here; clearing path makes the block below skip, so
                    // isValidated stays false.
                    path = string.Empty;
                }

                if (!string.IsNullOrEmpty(path))
                {
                    if (File.Exists(path + "\\" + _tempFileName))
                    {
                        File.Delete(path + "\\" + _tempFileName);
                    }

                    isValidated = true;
                }
            }
        }
    }
}
