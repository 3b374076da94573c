/*
 * Shows the user agreement in a window whose title combines the running assembly's file version
 * with a localized title resource. Declining closes the window and ends the whole process, while
 * agreeing only hides the window and runs the host's agreeAction callback. The link opens a mail
 * address through the system's mailto handler.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Web;
using System.Diagnostics;
using System.Reflection;

namespace com.dormetro.windows.Visualizer.MainWindowController
{
    /// <summary>
    /// Interaction logic for UserAgreementWindow.xaml
    /// </summary>
    public partial class UserAgreementWindow : Window
    {
        public delegate void delegateAgreeAction();
        public delegateAgreeAction agreeAction = null;

        public UserAgreementWindow()
        {
            InitializeComponent();
            this.Title = string.Format("Visualizer({0}) {1}", FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion
                                                            , App.Current.Resources["lang_EULATitle"].ToString());
        }

        private void DeclineButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            Environment.Exit(0);
        }

        private void AgreeButton_Click(object sender, RoutedEventArgs e)
        {
            // The window is hidden rather than closed, so the window object stays usable after the
            // user agrees.
            Hide();

            if (agreeAction != null)
            {
                agreeAction();
            }
        }

        private void HyperLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start("mailto:cs@vendor.example");
        }
    }
}
