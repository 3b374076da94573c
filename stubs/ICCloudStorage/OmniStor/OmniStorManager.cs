// Stand-in for ICCloudStorage.OmniStor.OmniStorManager and OmniStorManagerExtensions (DORMETRO's cloud client
// library, not in the tree), with the members the Visualizer calls. The service it talks to is OmniStorService.
// Callbacks run on a worker thread, as a network client's would; the callers dispatch them themselves.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace ICCloudStorage.OmniStor
{
    public class OmniStorManager
    {
        private readonly OmniStorService service = new OmniStorService();

        public string UserToken { get; set; }

        // signed in = holding a token; the service checks it on each upload
        public bool IsAuthorized
        {
            get { return !string.IsNullOrEmpty(UserToken); }
        }

        public void Authorize(LoginCredentials credentials, AuthorizationCallback callback)
        {
            Task.Run(() =>
            {
                string token;
                CloudAPIResult result = service.Login(credentials, out token);
                if (token != null)
                {
                    UserToken = token;
                }
                callback?.Invoke(result);
            });
        }

        public void ClearAuthorization()
        {
            UserToken = null;
        }

        // Uploads a file into the signed-in user's default folder. The first progress call carries the transaction id;
        // passing it back as transactionID resumes that upload. Cancelling the returned source ends it with UploadCanceled.
        public CancellationTokenSource UploadToDefaultFolder(string filePath, string fileName, Action<CloudAPIResult> completion,
            Action<string, long, long> progress, string transactionID)
        {
            CancellationTokenSource cancellation = new CancellationTokenSource();
            string token = UserToken;
            Task.Run(() => completion?.Invoke(service.Upload(token, filePath, fileName, transactionID, progress, cancellation.Token)));
            return cancellation;
        }
    }

    public static class OmniStorManagerExtensions
    {
        private static readonly OmniStorManager shared = new OmniStorManager();

        public static OmniStorManager Shared
        {
            get { return shared; }
        }

        // the service's web pages, under the OmniStor.BaseURL setting (this machine by default)
        public static string SignupURL
        {
            get { return BaseURL + "signup"; }
        }

        public static string ForgotPasswordURL
        {
            get { return BaseURL + "forgot-password"; }
        }

        private static string BaseURL
        {
            get
            {
                string baseURL = OmniStorService.Setting("OmniStor.BaseURL", "http://127.0.0.1/");
                return baseURL.EndsWith("/") ? baseURL : baseURL + "/";
            }
        }
    }
}
