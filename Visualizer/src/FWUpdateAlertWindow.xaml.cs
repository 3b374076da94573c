using System.Windows;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// FWUpdateAlertWindow.xaml 的互動邏輯: tells that the camera's firmware can be updated (DeviceSettingPage)
    /// </summary>
    public partial class FWUpdateAlertWindow : Window
    {
        public FWUpdateAlertWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// OK only closes the window; no result is passed back.
        /// </summary>
        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
