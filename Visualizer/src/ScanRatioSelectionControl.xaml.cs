using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// ScanRatioSelectionControl.xaml 的互動邏輯: how a scanned document is saved: one page, or split in two pages
    /// ("split_left_first" / "split_right_first", MainWindow.refreshScanDocRegion draws the split line).
    /// </summary>
    public partial class ScanRatioSelectionControl : UserControl
    {
        public delegate void deleChangeRatio(string ratio);
        public deleChangeRatio changeRatio;

        public ScanRatioSelectionControl()
        {
            InitializeComponent();
            // Runs after InitializeComponent, since only then does ratioStackPanel hold its radio
            // buttons.
            MISC.unifyGroupChildName(ratioStackPanel);
        }

        private void RatioRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (changeRatio != null)
            {
                changeRatio((sender as RadioButton).Tag.ToString());
            }
        }

        /// <summary>
        /// Every child of ratioStackPanel must be a RadioButton or the loop's cast throws; the
        /// first checked button's Tag is returned.
        /// </summary>
        public string getRatio()
        {
            foreach (RadioButton radioButton in ratioStackPanel.Children)
            {
                if (radioButton.IsChecked == true)
                {
                    return radioButton.Tag.ToString();
                }
            }
            // With no button checked, the one-page value is returned.
            return "single";
        }
    }
}
