/*
 * Hosts a white-balance slider and a lock checkbox, and passes user edits out through the changeWB
 * and wb_Lock delegates. Host code pushes device state in through setWBSliderRange, setWBSlider
 * and setWBLock. These raise changeByDevice around their updates so the slider's change handler
 * does not send those values back out. Moving the slider by hand or with the step buttons ticks
 * the lock box and reports the value. applySetting restores both controls from a saved string
 * dictionary and then notifies the host.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows;
using System;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// WhitebalanceSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class WhitebalanceSettingControl : UserControl
    {
        public delegate void deleWB_Change(int evValue);
        public delegate void deleWB_Lock(bool isLock);
        public deleWB_Change changeWB;
        public deleWB_Lock wb_Lock;
        /// <summary>
        /// True only while host code is writing to the controls; the slider handler returns early
        /// while it is set.
        /// </summary>
        private bool changeByDevice = false;
        public WhitebalanceSettingControl()
        {
            this.InitializeComponent();
        }
        public void setWBSliderRange(int min, int max, int step) {
            changeByDevice = true;
            wbSlider.Minimum = min;
            wbSlider.Maximum = max;
            wbSlider.SmallChange = step;
            changeByDevice = false;
        }
        /// <summary>
        /// Steps down by SmallChange; the slider keeps the result within its range, and the
        /// value-change handler then reports it.
        /// </summary>
        public void ReduceRepeatButton_Click(object sender, RoutedEventArgs e) {
            wbSlider.Value -= wbSlider.SmallChange;
        }
        public void IncreaseRepeatButton_Click(object sender, RoutedEventArgs e){
            wbSlider.Value += wbSlider.SmallChange;
        }
        private void WhitebalanceSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changeByDevice) {
                return;
            }
            // A manual change ticks the lock box before the value goes out; the cast truncates, so
            // a slider value of 4500.7 is sent as 4500.
            isWBLock.IsChecked =true;
            if (changeWB != null) {
                changeWB((int)wbSlider.Value);
            }
        }
        private void LockWhitebalanceCheckBox_Click(object sender, RoutedEventArgs e) {
            if (wb_Lock != null) {
                wb_Lock(isWBLock.IsChecked.Value);
            }
        }
        public void setWBLock(bool isLock) {
            changeByDevice = true;
            isWBLock.IsChecked = isLock;
            changeByDevice = false;
        }
        public void setWBSlider(int curr) {
            changeByDevice = true;
            wbSlider.Value = curr;
            changeByDevice = false;
        }
        public int getWbValue(){
            return (int)wbSlider.Value;
        }
        public bool getIsWbLock() {
            return isWBLock.IsChecked.Value;
        }
        /// <summary>
        /// Expects the keys whitebalance_lock and whitebalance_value; a missing key or unparsable
        /// number throws, and the empty catch keeps the steps already applied and skips the rest.
        /// </summary>
        public void applySetting(Dictionary<string, string> cameraConfig) {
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
                    wb_Lock(isWBLock.IsChecked.Value);
                }
                if (isWBLock.IsChecked == true && changeWB != null)
                {
                    changeWB((int)wbSlider.Value);
                }
            }
            catch (Exception) { }
        }
    }
}
