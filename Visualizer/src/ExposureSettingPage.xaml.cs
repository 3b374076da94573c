/*
 * Drives an exposure (EV) slider and an exposure-lock checkbox, passing each change to the
 * exposureChange and exposureLock delegates that the owner assigns. The repeat buttons,
 * setEvSlider and applySetting all move the slider, and each move goes through ValueChanged, which
 * forwards the value and refreshes the label. User clicks, toogleEV_Lock, setEvLock and
 * applySetting change the checkbox, which raises Checked or Unchecked to forward the lock state.
 * Call setEvSliderRange before setting values, since the slider clamps values outside its range
 * and setEvSlider ignores them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// ExposureSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class ExposureSettingPage : BaseSettingWindow
    {

        public delegate void deleExposureChange(int evValue);
        /// <summary>
        /// Receives the slider value, truncated to an int, every time the slider value changes.
        /// </summary>
        public deleExposureChange exposureChange;

        public delegate void deleExposureLock(bool isLock);
        /// <summary>
        /// Receives the checkbox state whenever it turns checked or unchecked.
        /// </summary>
        public deleExposureLock exposureLock;
        public ExposureSettingPage()
        {
            InitializeComponent();
        }

        private void ExposureSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The owner is told before the label changes; truncation means that with a step of 0.5
            // a value of 1.5 is sent as 1.
            exposureChange((int)evSlider.Value);
            // Only positive values get an explicit sign, since negatives carry their own minus: 2
            // shows "+2", 0 shows "0" and -1 shows "-1".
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
            // Steps by SmallChange, which setEvSliderRange sets; the slider clamps at Minimum, and
            // the change raises ValueChanged, which notifies the owner.
            this.evSlider.Value -= this.evSlider.SmallChange;
        }

        public void IncreaseRepeatButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.evSlider.Value += this.evSlider.SmallChange;
        }

        #region 嘗試使用CheckBox
        private void LockExposureCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.exposureLock(isEvLock.IsChecked.Value);//呼叫windows
        }

        private void LockExposureCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.exposureLock(isEvLock.IsChecked.Value);//呼叫windows
        }

        public void toogleEV_Lock()
        {
            // Flipping IsChecked raises Checked or Unchecked, so the owner gets the new lock state
            // through exposureLock.
            isEvLock.IsChecked = !isEvLock.IsChecked;
        }
        #endregion

        /// <summary>
        /// 設定exposure slider
        /// </summary>
        /// <param name="curr"></param>
        public void setEvSlider(int curr)
        {
            // Out-of-range values are dropped rather than clamped, so the slider stays where it
            // was; with range -3..3, setEvSlider(5) does nothing.
            if (curr >= this.evSlider.Minimum && curr <= this.evSlider.Maximum)
            {
                this.evSlider.Value = curr;
            }
        }

        /// <summary>
        /// 取得曝光值
        /// </summary>
        /// <returns></returns>
        public int getEvValue()
        {
            return (int)this.evSlider.Value;
        }

        /// <summary>
        /// 取得曝光鎖定值
        /// </summary>
        /// <returns></returns>
        public bool getIsEvLock()
        {
            return this.isEvLock.IsChecked.Value;
        }

        /// <summary>
        /// 裝置上次設置設定紀錄
        /// </summary>
        /// <param name="cameraConfig"></param>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try
            {
                // A missing "exposure" key or non-integer text throws into the empty catch, which
                // skips every later step, including the lock flag.
                this.evSlider.Value = int.Parse(cameraConfig["exposure"]);

                // ValueChanged fires only when the value really changes, so this call, together
                // with the label update below, still runs when the saved value equals the current
                // one.
                exposureChange((int)this.evSlider.Value);

                if (evSlider.Value > 0)
                {
                    ExposureLabel.Content = "+" + evSlider.Value.ToString();
                }
                else
                {
                    ExposureLabel.Content = evSlider.Value.ToString();
                }

                // Only the exact text "True" locks; any other text, including "true", unlocks.
                // IsChecked raises Checked or Unchecked only when the state changes.
                if (cameraConfig["exposure_lock"] == "True")
                {
                    this.isEvLock.IsChecked = true;
                }
                else
                {
                    this.isEvLock.IsChecked = false;
                }
            }
            catch(Exception)
            {
                
            }
        }

        /// <summary>
        /// 設定EvSlider範圍
        /// </summary>
        /// <param name="min"></param>
        /// <param name="max"></param>
        public void setEvSliderRange(int min, int max, int step)
        {
            this.evSlider.Minimum = min;
            this.evSlider.Maximum = max;
            // A single step sets both the tick spacing and how far the repeat buttons move; min
            // -6, max 6, step 2 gives ticks and steps of 2.
            this.evSlider.TickFrequency = this.evSlider.SmallChange = step;
        }

        /// <summary>
        /// 是否曝光鎖定
        /// </summary>
        /// <param name="isLock"></param>
        public void setEvLock(bool isLock)
        {
            this.isEvLock.IsChecked = isLock;
        }
    }

}
