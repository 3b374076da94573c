// Stand-in for the BRIVERIA/OmniStor cloud service that DORMETRO's ICCloudStorage client talks to (a remote sign-in
// and storage service): it runs in the program itself.
// - Accounts come from the setting OmniStor.Accounts ("name:password;name2:password2"); there are none by default,
//   so nothing signs in until one is set.
// - A sign-in hands out a token (the name and a keyed hash of it); every upload checks the token against the
//   accounts again, so a token of a removed account or a changed password is refused.
// - An upload goes into <OmniStor.StorageFolder>/<name>/ (default %LocalAppData%\DORMETRO\OmniStor), through a part
//   file named by its transaction id, so a later attempt with that id resumes where the last one stopped.
// Settings are read from the program's .config appSettings; an environment variable of the same name in capitals
// with '_' for '.' (OMNISTOR_ACCOUNTS, OMNISTOR_STORAGEFOLDER, OMNISTOR_BASEURL) overrides them.
using System;
using System.Configuration;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using ICCloudStorage.OmniStor.Responses;

namespace ICCloudStorage.OmniStor
{
    internal class OmniStorService
    {
        private const int ChunkSize = 64 * 1024;
        private const string TransactionFolderName = ".transactions";

        internal static string Setting(string key, string defaultValue)
        {
            string value = Environment.GetEnvironmentVariable(key.Replace('.', '_').ToUpperInvariant());
            if (string.IsNullOrEmpty(value))
            {
                value = ConfigurationManager.AppSettings[key];
            }
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }

        private static string PasswordOf(string username)
        {
            foreach (string account in Setting("OmniStor.Accounts", "").Split(';'))
            {
                int separator = account.IndexOf(':');
                if (separator > 0 && account.Substring(0, separator).Trim() == username)
                {
                    return account.Substring(separator + 1);
                }
            }
            return null;
        }

        private static string Signature(string username, string password)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(password)))
            {
                return BitConverter.ToString(hmac.ComputeHash(Encoding.UTF8.GetBytes(username))).Replace("-", "");
            }
        }

        internal CloudAPIResult Login(LoginCredentials credentials, out string token)
        {
            token = null;
            if (credentials == null || string.IsNullOrEmpty(credentials.Username) || string.IsNullOrEmpty(credentials.Password))
            {
                return new CloudAPIResult(OmniStorAPIStatus.INVALID_PARAMETERS, "Please enter a username and a password.");
            }
            string password = PasswordOf(credentials.Username);
            if (password == null || password != credentials.Password)
            {
                return new CloudAPIResult(OmniStorAPIStatus.INVALID_CREDENTIALS, "The username or password is incorrect.");
            }
            token = Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials.Username)) + "." + Signature(credentials.Username, password);
            return new CloudAPIResult(OmniStorAPIStatus.SUCCESS, "Signed in.");
        }

        // the account a token was handed out to, null when the token is not (or no longer) valid
        internal string UserOfToken(string token)
        {
            try
            {
                string[] parts = token.Split('.');
                string username = Encoding.UTF8.GetString(Convert.FromBase64String(parts[0]));
                string password = PasswordOf(username);
                return (parts.Length == 2 && password != null && parts[1] == Signature(username, password)) ? username : null;
            }
            catch (Exception)
            {
                return null;
            }
        }

        internal CloudAPIResult Upload(string token, string filePath, string fileName, string transactionID,
            Action<string, long, long> progress, CancellationToken cancellation)
        {
            if (string.IsNullOrEmpty(token))
            {
                return new CloudAPIResult(OmniStorAPIStatus.NotLoggedIn, "Not signed in.");
            }
            string username = UserOfToken(token);
            if (username == null)
            {
                return new CloudAPIResult(OmniStorAPIStatus.AuthenticationFailed, "The sign-in is no longer valid. Please sign in again.");
            }
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
            {
                return new CloudAPIResult(OmniStorAPIStatus.INVALID_PARAMETERS, "The file to upload does not exist.");
            }
            try
            {
                string userFolder = Path.Combine(Setting("OmniStor.StorageFolder",
                    Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "DORMETRO", "OmniStor")), username);
                string target = Path.Combine(userFolder, Path.GetFileName(fileName));
                if (File.Exists(target))
                {
                    return new CloudAPIResult(OmniStorAPIStatus.AlreadyExists, "A file with this name already exists.");
                }
                string transactionFolder = Path.Combine(userFolder, TransactionFolderName);
                Directory.CreateDirectory(transactionFolder);
                if (string.IsNullOrEmpty(transactionID) || transactionID.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
                    || !File.Exists(Path.Combine(transactionFolder, transactionID)))
                {
                    transactionID = Guid.NewGuid().ToString("N");
                }
                string partPath = Path.Combine(transactionFolder, transactionID);
                using (FileStream source = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (FileStream part = new FileStream(partPath, FileMode.OpenOrCreate, FileAccess.Write))
                {
                    long totalBytes = source.Length;
                    long bytesSent = Math.Min(part.Length, totalBytes);
                    part.SetLength(bytesSent);
                    part.Position = bytesSent;
                    source.Position = bytesSent;
                    progress?.Invoke(transactionID, bytesSent, totalBytes);

                    byte[] buffer = new byte[ChunkSize];
                    while (bytesSent < totalBytes)
                    {
                        if (cancellation.IsCancellationRequested)
                        {
                            return new CloudAPIResult(OmniStorAPIStatus.UploadCanceled, "The upload was canceled.");
                        }
                        int read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, totalBytes - bytesSent));
                        if (read <= 0)
                        {
                            break;
                        }
                        part.Write(buffer, 0, read);
                        bytesSent += read;
                        progress?.Invoke(transactionID, bytesSent, totalBytes);
                    }
                }
                if (File.Exists(target))
                {
                    return new CloudAPIResult(OmniStorAPIStatus.AlreadyExists, "A file with this name already exists.");
                }
                File.Move(partPath, target);
                return new CloudAPIResult(OmniStorAPIStatus.APIStatusOK, "Uploaded.");
            }
            catch (Exception ex)
            {
                return new CloudAPIResult(OmniStorAPIStatus.INVALID_PARAMETERS, ex.Message);
            }
        }
    }
}
