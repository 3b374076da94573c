/*
 * Keeps a white-balance slider and a lock check box in step with a device. User changes are
 * reported through two delegates: changeWB gets the slider value as an int, and wb_Lock gets the
 * lock state. The changeByDevice flag is raised around programmatic slider updates so that
 * WhitebalanceSlider_ValueChanged ignores them and does not send device values back. applySetting
 * restores both controls from a string dictionary, then reports them.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.ToolKit;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// WhitebalanceSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class WhitebalanceSettingPage : BaseSettingWindow
    {
        public deleWB_Change changeWB;
        public delegate void deleWB_Change(int evValue);
        public deleWB_Lock wb_Lock;
        public delegate void deleWB_Lock(bool isLock);

        /// <summary>
        /// True only while a device-side setter runs; WhitebalanceSlider_ValueChanged returns early
        /// while it is set.
        /// </summary>
        private bool changeByDevice = false;

        public WhitebalanceSettingPage()
        {
            InitializeComponent();
        }

        public void setWBSliderRange(int min, int max, int step)
        {
            // Changing Minimum or Maximum can coerce the current value and raise ValueChanged,
            // which this flag suppresses.
            changeByDevice = true;
            this.wbSlider.Minimum = min;
            this.wbSlider.Maximum = max;
            this.wbSlider.SmallChange = step;
            changeByDevice = false;
        }


        public void ReduceRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            wbSlider.Value -= wbSlider.SmallChange;
        }

        public void IncreaseRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            wbSlider.Value += wbSlider.SmallChange;
        }

        private void WhitebalanceSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changeByDevice)
                return;
            // A manual slider move always checks the lock box before the value is reported.
            isWBLock.IsChecked = true;
            if (changeWB != null)
            {
                changeWB((int)wbSlider.Value);
            }
        }

        private void LockWhitebalanceCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (wb_Lock != null)
            {
                wb_Lock((bool)isWBLock.IsChecked);
            }
        }

        public void setWBLock(bool isLock)
        {
            changeByDevice = true;
            // The callback runs only when the state really changes. Assigning IsChecked in code
            // does not raise the check box Click handler, so wb_Lock is called here directly.
            if (isWBLock.IsChecked != isLock)
            {
                isWBLock.IsChecked = isLock;
                wb_Lock((bool)isWBLock.IsChecked);
            }
            changeByDevice = false;

        }

        public void setWBSlider(int curr)
        {
            changeByDevice = true;
            wbSlider.Value = curr;
            changeByDevice = false;
        }

        public int getWbValue()
        {
            return (int)wbSlider.Value;
        }

        public bool getIsWbLock()
        {
            return (bool)isWBLock.IsChecked;
        }

        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            // Any failure, such as a missing key or an unparsable value, is swallowed. Controls
            // updated before the failure keep their new state.
            try
            {
                if (cameraConfig["whitebalance_lock"] == "True")
                {
                    isWBLock.IsChecked = true;
                    wbSlider.Value = int.Parse(cameraConfig["whitebalance_value"]);
                }
                else
                {
                    isWBLock.IsChecked = false;
                }


                if (wb_Lock != null)
                {
                    wb_Lock((bool)isWBLock.IsChecked);
                }
                if ((bool)this.isWBLock.IsChecked == true && changeWB != null)
                {
                    changeWB((int)wbSlider.Value);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
