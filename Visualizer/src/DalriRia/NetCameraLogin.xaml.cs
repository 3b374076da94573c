using com.dormetro.windows.CameraKit;
using System.Windows;
using System.Windows.Controls;

namespace DalriRia
{
    /// <summary>
    /// NetCameraLogin.xaml 的互動邏輯: asks for a network camera's account and password when it refuses the log-in
    /// (WIFILOGIN_MANAGER), then has the caller open the camera again.
    /// </summary>
    public sealed partial class NetCameraLogin : UserControl
    {
        public delegate void dele_relogin_netCamera();
        public dele_relogin_netCamera relogin_netCamera;

        public object parentCaller;
        public ICCamera cameraRef;

        public NetCameraLogin()
        {
            InitializeComponent();
        }

        /// <summary>
        /// cameraRef must be set before this, or the account box is left empty. The password is
        /// always cleared.
        /// </summary>
        public void setDeviceName(string name)
        {
            deviceName.Text = name;
            ICCameraWireless netCamera = cameraRef as ICCameraWireless;
            accountTextBox.Text = netCamera != null ? netCamera.NetDeviceAccount : string.Empty;
            passwordBox.Password = string.Empty;
        }

        private void loginBtn_Click(object sender, RoutedEventArgs e)
        {
            ICCameraWireless netCamera = cameraRef as ICCameraWireless;
            if (netCamera != null)
            {
                // The credentials are stored on the camera before relogin_netCamera runs. For a
                // camera that isn't wireless, only the hide and the callback happen.
                netCamera.NetDeviceAccount = accountTextBox.Text;
                netCamera.NetDevicePassword = passwordBox.Password;
                netCamera.isLoginStatus = true;
            }
            Visibility = Visibility.Collapsed;
            if (relogin_netCamera != null)
            {
                relogin_netCamera();
            }
        }

        private void cancelBtn_Click(object sender, RoutedEventArgs e)
        {
            // Cancel only hides the control: no relogin, and the camera's credentials are
            // unchanged.
            Visibility = Visibility.Collapsed;
        }
    }
}
