namespace com.dormetro.windows.FileKit
{
    using System.Text.RegularExpressions;

    /// <summary>
    /// ICFileNameFormat.
    /// </summary>
    /// <remarks>windows的檔名規定，以半是半角為主.</remarks>
    public class ICFileNameFormat
    {
        /// <summary>
        /// 檢查檔案名稱是否符合[windows的檔名規定](不含非法字元).
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="isValid">是否合格(符合返回true, 否則返回false).</param>
        public static void CheckFileName(string name, out bool isValid)
        {
            // True only when the name has none of \ / : * ? " < > |. A null name makes
            // Regex.IsMatch throw.
            isValid = !(Regex.IsMatch(name, @"[\\/\:\*\?""\<\>\|]+"));
        }
    }
}
