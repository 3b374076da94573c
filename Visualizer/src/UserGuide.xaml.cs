/*
 * Guide overlay that hides itself when confirmBtn_Click runs, collapsing the control so it takes
 * no layout space until it is made visible again.
 */
using System.Windows;
using System.Windows.Controls;


namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// UserGuide.xaml 的互動邏輯
    /// </summary>
    public partial class UserGuide : UserControl
    {
        public UserGuide()
        {
            InitializeComponent();
        }

        private void confirmBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Visibility = Visibility.Collapsed;
        }
    }
}
