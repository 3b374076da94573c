/*
 * Guide overlay that collapses itself when confirmBtn_Click runs, so it stops taking layout space
 * until something sets it visible again.
 */
using System.Windows;
using System.Windows.Controls;


namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// UserGuide2.xaml 的互動邏輯
    /// </summary>
    public partial class UserGuide2 : UserControl
    {
        public UserGuide2()
        {
            InitializeComponent();
        }

        private void confirmBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
