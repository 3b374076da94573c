/*
 * Turns user input on a manual-focus check box, a focus-distance slider and two autofocus radio
 * buttons (AFS and AFC) into calls on the changeFocusLock, changeFocusType and changeFocusDistance
 * delegates. The set methods push device state into the same controls. They set changeByDevice
 * around their updates so the resulting Checked and ValueChanged events are not sent back out.
 * Focus types travel as 0 for AFS and 1 for AFC, and getFocusType reports them as "afs" and "afc".
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// FocusSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class FocusSettingControl : UserControl
    {

        public delegate void deleChangeFocusLock(bool isLock);
        public delegate void deleChangeFocusType(int focusType);
        public delegate void deleChangeFocusDistance(int focusDistance);

        public deleChangeFocusLock changeFocusLock;
        public deleChangeFocusType changeFocusType;
        public deleChangeFocusDistance changeFocusDistance;

        /// <summary>
        /// Starts true, so slider and radio events, including any raised while InitializeComponent
        /// loads the XAML, are ignored until setFocusMode or setFocusDistance has run once and
        /// cleared it.
        /// </summary>
        private bool changeByDevice = true;
        



        public FocusSettingControl()
        {
            InitializeComponent();
            string groupName = Guid.NewGuid().ToString();
            // A unique group name per instance keeps AFS and AFC mutually exclusive within this
            // control only.
            this.AFC.GroupName = "afsafcGrp_"+ groupName;
            this.AFS.GroupName = "afsafcGrp_"+ groupName;

        }

        public void setFocusLock(bool isLock)
        {
            // Setting IsChecked in code does not raise Click, so this does not call
            // changeFocusLock back.
            this.manualFocusCheck.IsChecked = isLock;
        }

        /// <summary>
        /// step becomes SmallChange, the amount the near and far buttons move the slider.
        /// </summary>
        public void setFocusSliderRange(int min, int max, int step) {
            this.focusSlider.Minimum = min;
            this.focusSlider.Maximum = max;
            this.focusSlider.SmallChange = step;
        }



        /// <summary>
        /// 0 checks AFS and 1 checks AFC; any other value leaves the radio buttons unchanged.
        /// </summary>
        public void setFocusMode(int focusMode)
        {
            this.changeByDevice = true;

            if (focusMode == 0)
            {
                this.AFS.IsChecked = true;
            }
            else if (focusMode == 1)
            {
                this.AFC.IsChecked = true;
            }

            this.changeByDevice = false;
        }



        private void ManualFocusCheckBox_Click(object sender, RoutedEventArgs e)
        {

            if (this.changeFocusLock != null)
            {

                this.changeFocusLock((bool)manualFocusCheck.IsChecked);
            }
        }


        private void AutoFocusContinuousRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (this.changeByDevice)
            {
                return;
            }

            this.sendFocusType();
        }

        private void AutoFocusSingleRadioButton_Checked(object sender, RoutedEventArgs e)
        {

            if (this.changeByDevice)
            {
                return;
            }

            this.sendFocusType();
        }

        /// <summary>
        /// Reads whichever button is now checked and sends 0 for AFS or 1 for AFC. If neither is
        /// checked, nothing is sent.
        /// </summary>
        private void sendFocusType()
        {
            if (this.changeFocusType != null)
            {
                if (AFS.IsChecked == true)
                {
                    this.changeFocusType(0);
                }
                else if (AFC.IsChecked == true)
                {
                    this.changeFocusType(1);
                }
            }

        }


        /// <summary>
        /// A slider move made by the user switches the check box to manual focus and sends the
        /// value truncated to an int, so 12.7 is sent as 12.
        /// </summary>
        private void ManualFocusSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {

            if (this.changeByDevice)
            {

                return;
            }

            // IsChecked set in code raises no Click, so changeFocusLock is not called here and
            // only the distance goes out.
            this.manualFocusCheck.IsChecked = true;

            if (this.changeFocusDistance != null)
            {
                this.changeFocusDistance((int)focusSlider.Value);
            }

        }




        public void NearFocusRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            // The slider keeps Value within Minimum and Maximum. The resulting ValueChanged sends
            // the new distance unless changeByDevice is set.
            this.focusSlider.Value = this.focusSlider.Value + this.focusSlider.SmallChange;
        }

        public void FarFocusRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            this.focusSlider.Value = this.focusSlider.Value - this.focusSlider.SmallChange;
        }


        public void setEnable_AFSAFC(bool isEnable) {

            this.AFC.IsEnabled = isEnable;
            this.AFS.IsEnabled = isEnable;

        }

        public void setFocusDistance(int focusDistance) {

            this.changeByDevice = true;

            // Out-of-range distances are dropped, leaving the slider where it was.
            if (focusDistance >= focusSlider.Minimum && focusDistance <= focusSlider.Maximum)
            {
                focusSlider.Value = focusDistance;
            }

            this.changeByDevice = false;
        }
        public int getFocusValue() {
            return (int)this.focusSlider.Value;
        }
        public bool getFocusLock() {
            return (bool)this.manualFocusCheck.IsChecked;
        }

        public string getFocusType() {
            if (this.AFS.IsChecked == true)
            {
                return "afs";
            }
            else if (this.AFC.IsChecked == true)
            {
                return "afc";
            }

            return "";

        }
    }
}
