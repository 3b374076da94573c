using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// ExposureSettingControl.xaml 的互動邏輯 (split-screen twin of ExposureSettingPage)
    /// </summary>
    public partial class ExposureSettingControl : UserControl
    {
        public delegate void deleExposureChange(int evValue);
        public deleExposureChange exposureChange;

        public delegate void deleExposureLock(bool isLock);
        public deleExposureLock exposureLock;

        public ExposureSettingControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Every change of Value reaches exposureChange, whether it comes from the user, the repeat
        /// buttons, setEvSlider or applySetting. Positive values get an explicit "+". Zero and
        /// negative values show as ToString gives them.
        /// </summary>
        private void ExposureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            exposureChange((int)evSlider.Value);
            if (evSlider.Value > 0)
            {
                ExposureLabel.Content = "+" + evSlider.Value.ToString();
            }
            else
            {
                ExposureLabel.Content = evSlider.Value.ToString();
            }
        }

        public void ReduceRepeatButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The slider coerces Value into Minimum..Maximum, so held repeat buttons stop at
            // either end.
            this.evSlider.Value -= this.evSlider.SmallChange;
        }

        public void IncreaseRepeatButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.evSlider.Value += this.evSlider.SmallChange;
        }

        private void LockExposureCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.exposureLock(isEvLock.IsChecked.Value);
        }

        private void LockExposureCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.exposureLock(isEvLock.IsChecked.Value);
        }

        /// <summary>
        /// Values outside the current range are ignored, not clamped, so call setEvSliderRange
        /// first.
        /// </summary>
        public void setEvSlider(int curr)
        {
            if (curr >= this.evSlider.Minimum && curr <= this.evSlider.Maximum)
            {
                this.evSlider.Value = curr;
            }
        }

        /// <summary>
        /// A missing key or an unparsable number ends the method silently, and whatever was applied
        /// before stays. For example, if "exposure" parses but "exposure_lock" is absent, the
        /// slider moves and the lock box is left as it was.
        /// </summary>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try
            {
                this.evSlider.Value = int.Parse(cameraConfig["exposure"]);

                // This is sent even when the parsed value equals the current one, because
                // ValueChanged fires only on an actual change.
                exposureChange((int)this.evSlider.Value);

                if (evSlider.Value > 0)
                {
                    ExposureLabel.Content = "+" + evSlider.Value.ToString();
                }
                else
                {
                    ExposureLabel.Content = evSlider.Value.ToString();
                }

                // Only the exact string "True" locks; "true" or any other text unlocks.
                if (cameraConfig["exposure_lock"] == "True")
                {
                    this.isEvLock.IsChecked = true;
                }
                else
                {
                    this.isEvLock.IsChecked = false;
                }
            }
            catch (Exception)
            {
            }
        }

        public void setEvSliderRange(int min, int max, int step)
        {
            this.evSlider.Minimum = min;
            this.evSlider.Maximum = max;
            // Both take step, so one repeat-button click moves exactly one tick.
            this.evSlider.TickFrequency = this.evSlider.SmallChange = step;
        }

        public void setEvLock(bool isLock)
        {
            this.isEvLock.IsChecked = isLock;
        }
    }
}
