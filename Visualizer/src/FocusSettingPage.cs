/*
 * Mirrors a device's focus settings in a WPF page and reports the user's changes back through
 * three public delegate fields: lock state, auto-focus type (0 single, 1 continuous) and manual
 * focus distance. The device side pushes values in with the set methods, which raise the
 * changeByDevice flag so the radio and slider handlers skip echoing those values back. The get
 * methods read the current control state directly.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    public partial class FocusSettingPage : BaseSettingWindow
    {
        public delegate void deleChangeFocusLock(bool isLock);
        public delegate void deleChangeFocusType(int focusType);
        public delegate void deleChangeFocusDistance(int focusDistance);

        public deleChangeFocusLock changeFocusLock;
        public deleChangeFocusType changeFocusType;
        public deleChangeFocusDistance changeFocusDistance;

        /// <summary>
        /// Starts true, so radio and slider handlers send nothing until setFocusMode or
        /// setFocusDistance has run once and cleared it.
        /// </summary>
        bool changeByDevice = true;

        public FocusSettingPage()
        {
            InitializeComponent();
        }

        public void setFocusLock(bool isLock)
        {
            manualFocusCheck.IsChecked = isLock;
        }

        public void setFocusSliderRange(int min, int max, int step)
        {
            focusSlider.Minimum = min;
            focusSlider.Maximum = max;
            focusSlider.SmallChange = step;
        }

        /// <summary>
        /// Any value other than 0 or 1 leaves the current radio selection unchanged.
        /// </summary>
        public void setFocusMode(int focusMode)
        {
            changeByDevice = true;
            if (focusMode == 0)
            {
                AFS.IsChecked = true;
            }
            else if (focusMode == 1)
            {
                AFC.IsChecked = true;
            }
            changeByDevice = false;
        }

        private void ManualFocusCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (changeFocusLock != null)
            {
                // IsChecked is a nullable bool; .Value assumes the box is not in the indeterminate
                // state.
                changeFocusLock.Invoke(manualFocusCheck.IsChecked.Value);
            }
        }

        private void AutoFocusContinuousRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (changeByDevice)
            {
                return;
            }
            sendFocusType();
        }

        private void AutoFocusSingleRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (changeByDevice)
            {
                return;
            }
            sendFocusType();
        }

        /// <summary>
        /// Invoked from both radio handlers; when neither button is checked nothing is sent.
        /// </summary>
        private void sendFocusType()
        {
            if (changeFocusType != null)
            {
                if (AFS.IsChecked == true)
                {
                    changeFocusType.Invoke(0);
                }
                else if (AFC.IsChecked == true)
                {
                    changeFocusType.Invoke(1);
                }
            }
        }

        private void ManualFocusSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changeByDevice)
            {
                return;
            }
            // Moving the slider by hand implies manual focus, so the lock box is ticked before the
            // distance is reported.
            manualFocusCheck.IsChecked = true;
            if (changeFocusDistance != null)
            {
                // The double slider value is truncated, e.g. 12.7 is sent as 12.
                changeFocusDistance.Invoke((int)focusSlider.Value);
            }
        }

        /// <summary>
        /// Near raises the slider value by one SmallChange step, and Far lowers it; each change
        /// then flows through ManualFocusSlider_ValueChanged.
        /// </summary>
        public void NearFocusRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            focusSlider.Value += focusSlider.SmallChange;
        }

        public void FarFocusRepeatButton_Click(object sender, RoutedEventArgs e)
        {
            focusSlider.Value -= focusSlider.SmallChange;
        }

        public void setEnable_AFSAFC(bool isEnable)
        {
            AFC.IsEnabled = isEnable;
            AFS.IsEnabled = isEnable;
        }

        public void setFocusDistance(int focusDistance)
        {
            changeByDevice = true;
            // Out-of-range distances are ignored, e.g. with range 0–100 a value of 150 leaves the
            // slider where it is.
            if (focusDistance >= focusSlider.Minimum && focusDistance <= focusSlider.Maximum)
            {
                focusSlider.Value = focusDistance;
            }
            changeByDevice = false;
        }

        public int getFocusValue()
        {
            return (int)focusSlider.Value;
        }

        public bool getFocusLock()
        {
            return manualFocusCheck.IsChecked.Value;
        }

        public string getFocusType()
        {
            if (AFS.IsChecked == true) return "afs";
            else if (AFC.IsChecked == true) return "afc";

            // Returned when neither auto-focus button is checked.
            return "";
        }
    }
}
