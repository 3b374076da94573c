/*
 * Backs an eraser settings panel and hands its actions to the owner through two delegate fields.
 * The clear button calls clearAll, and every slider change passes a whole-number thickness to
 * changeSize. The small and big buttons only move the slider, so they reach changeSize through the
 * same ValueChanged handler. getPenSize reads the slider's raw, possibly fractional value.
 */
using com.dormetro.windows.CustomControlKit;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace DalriRia {
    /// <summary>
    /// EraserSetting.xaml 的互動邏輯
    /// </summary>
    public sealed partial class EraserSetting : UserControl {
        public EraserSetting() {
            InitializeComponent();
        }

        public dele_clearAll clearAll;

        private void clearAllBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            clearAll?.Invoke();
        }

        public double getPenSize() {
            return this.penSizeSlider.Value;
        }





        public dele_changeSize changeSize;

        private void penSizeSmallBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            // The cast drops the fraction before the step, so 4.7 becomes 3. Setting Value raises
            // PenSizeSlider_ValueChanged, which reports the new size.
            this.penSizeSlider.Value = (int)this.penSizeSlider.Value - 1;
        }

        private void penSizeBigBtn_Click(object sender, System.Windows.RoutedEventArgs e) {
            this.penSizeSlider.Value = (int)this.penSizeSlider.Value + 1;
        }

        private void PenSizeSlider_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e) {
            // The fraction is truncated, so 5.9 is reported as 5. Having no subscriber is allowed.
            changeSize?.Invoke((int)penSizeSlider.Value);
        }


        public delegate void dele_changeSize(int thickness);
        public delegate void dele_clearAll();
    }


}
