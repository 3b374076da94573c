/*
 * Login dialog that sends a username and password to UploadManager.Shared.AuthorizeBRIVERIA. While
 * the request is pending, it disables the inputs and shows a progress indicator. When the
 * completion callback runs, the result goes first to the owner's m_AuthorizationCallback. The
 * callback then queues UI work on the window's dispatcher to re-enable controls and show or hide
 * the error label. Cancel calls the owner's m_DelegateOnCancel, and the sign-up and
 * forgot-password buttons open fixed URLs.
 */
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.CustomControlKit;
using System.Diagnostics;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// BriveriaCloudLoginWindow.xaml 的互動邏輯
    /// </summary>
    public partial class BriveriaCloudLoginWindow : CustomWindow
    {
        public delegate void DelegateOnCancel();
        /// <summary>
        /// CancelButton_Click calls this without a null check, so the owner must assign it before
        /// Cancel can be clicked.
        /// </summary>
        public DelegateOnCancel m_DelegateOnCancel;
        /// <summary>
        /// Optional, and called directly inside the completion callback before any UI update is
        /// queued.
        /// </summary>
        public ICCloudStorage.AuthorizationCallback m_AuthorizationCallback;

        public BriveriaCloudLoginWindow()
        {
            InitializeComponent();
            // The label starts hidden and is shown only by UpdateAlertLabel when a result is not
            // SUCCESS.
            alertsLabel.Visibility = System.Windows.Visibility.Hidden;
        }

        private void SignInButton_Click(object sender, RoutedEventArgs e)
        {
            string username = usernameTextField.Text;
            string password = passwordTextField.Password;
            // If either field is empty, the method returns silently with no request and no alert.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(password))
            {
                return;
            }
            // Disabling the button first stops a second click from starting another authorization
            // while one is pending.
            SetControlsEnabled(false);
            UploadManager.Shared.AuthorizeBRIVERIA(new ICCloudStorage.OmniStor.LoginCredentials(username, password), (result) =>
            {
                if (m_AuthorizationCallback != null)
                {
                    m_AuthorizationCallback(result);
                }
                // Controls may only be touched on their dispatcher thread, so the re-enable and
                // label update are marshalled there.
                this.Dispatcher.InvokeAsync(() =>
                {
                    SetControlsEnabled(true);
                    UpdateAlertLabel(result);
                });
            });

        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            m_DelegateOnCancel();
        }

        private void SetControlsEnabled(bool isEnabled)
        {
            // Null entries are skipped, so a control that was not created does not stop the others
            // being toggled.
            foreach (Control control in new Control[] {signUpButton, usernameTextField, passwordTextField, authorizeButton, cancelButton, forgotPasswordButton })
            {
                if (control == null)
                {
                    continue;
                }
                control.IsEnabled = isEnabled;
            }
            if (isEnabled)
            {
                progressIndicator.Visibility = Visibility.Collapsed;
            }
            else
            {
                progressIndicator.Visibility = Visibility.Visible;
            }
        }



        private void UpdateAlertLabel(ICCloudStorage.CloudAPIResult result)
        {
            // The generic status is cast to the OmniStor enum. SUCCESS hides the label, and every
            // other value, listed or not, shows result.Message.
            ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus resultStatus = (ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus)result.Status;
            switch (resultStatus)
            {
                case ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus.SUCCESS:
                    // don't have an error
                    alertsLabel.Visibility = Visibility.Hidden;
                    return;
                case ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus.INVALID_CREDENTIALS:
                case ICCloudStorage.OmniStor.Responses.OmniStorAPIStatus.INVALID_PARAMETERS:
                default:
                    // make an error appear
                    alertsLabel.Visibility = Visibility.Visible;
                    alertsLabel.Text = result.Message;
                    break;
            }
        }

        private void signUpButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ICCloudStorage.OmniStor.OmniStorManagerExtensions.SignupURL);
        }

        private void forgotPasswordButton_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ICCloudStorage.OmniStor.OmniStorManagerExtensions.ForgotPasswordURL);
        }
    }
}
