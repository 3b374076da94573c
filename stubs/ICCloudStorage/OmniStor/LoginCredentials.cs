// Stand-in for ICCloudStorage.OmniStor.LoginCredentials (DORMETRO's cloud client library, not in the tree).
namespace ICCloudStorage.OmniStor
{
    public class LoginCredentials
    {
        public string Username { get; }
        public string Password { get; }

        public LoginCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
    }
}
