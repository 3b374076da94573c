/*
 * Backs a stop-motion export dialog that offers a frame-rate choice and a bitrate choice. The
 * owner receives the button choice through func_click as "quit" or "export". The owner then reads
 * the selections with getFPSSetting and getStopmotionBitrateOption. Each arrange pass resizes the
 * control to the natural width of its content panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace DalriRia {
    /// <summary>
    /// ExportStopMotionDialog.xaml 的互動邏輯
    /// </summary>
    public sealed partial class ExportStopMotionDialog : UserControl {
        public ExportStopMotionDialog() {
            InitializeComponent();
        }

        /// <summary>
        /// get the fps setting
        /// </summary>
        /// <returns>return 0 if fail</returns>
        public int getFPSSetting() {
            int result;
            try {
                // A missing selection, or content that is not an integer, throws here and falls
                // back to 0.
                result = int.Parse((exportFPS.SelectedItem as ComboBoxItem).Content.ToString());
            }catch(Exception) {
                result = 0;
            }
            return result;
        }

        public dele_func_click func_click;
        public delegate void dele_func_click(string funcName);
        private void quitBtn_Click(object sender, RoutedEventArgs e) {
            // The dialog is collapsed before the callback runs, so the handler already sees it
            // hidden.
            this.Visibility = Visibility.Collapsed;
            func_click("quit");
        }

        private void exportBtn_Click(object sender, RoutedEventArgs e) {
            this.Visibility = Visibility.Collapsed;
            func_click("export");
        }

        public void setText(string text) {
            finishText.Text = text;
        }

        protected override Size ArrangeOverride(Size finalSize) {
            // Measuring with unbounded space yields the panel's unconstrained width, which then
            // becomes the control's Width.
            Size measureSize = new Size(double.PositiveInfinity, double.PositiveInfinity);
            this.contentPanel.Measure(measureSize);
            double width = contentPanel.DesiredSize.Width;
            this.Width = width;
            return base.ArrangeOverride(finalSize);
        }

        public string getStopmotionBitrateOption() {
            // Returns the item's Tag rather than its displayed content.
            return (stopmotionBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
        }
    }
}
