using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// LedIntensityUserControl.xaml 的互動邏輯: the LED level slider of the light menu
    /// </summary>
    public partial class LedIntensityUserControl : UserControl
    {
        public delegate void delelightAction(int ledLevel);
        public delelightAction lightAction;

        private bool isSettingRange = false;

        public LedIntensityUserControl()
        {
            InitializeComponent();
        }

        public void setMaxMinCur(short max, short min, short cur)
        {
            // lightAction stays quiet while this runs. Value is set after the new range so that
            // cur is coerced into the new limits, not the old ones. Note the argument order: max,
            // min, cur.
            isSettingRange = true;
            ledIntensitySlider.Minimum = min;
            ledIntensitySlider.Maximum = max;
            ledIntensitySlider.Value = cur;
            isSettingRange = false;
        }

        private void ledIntensitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (lightAction != null && !isSettingRange)
            {
                // Only user moves reach here; the level is truncated to int.
                lightAction((int)ledIntensitySlider.Value);
            }
        }
    }
}
