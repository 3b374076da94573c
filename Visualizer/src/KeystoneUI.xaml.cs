using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// KeystoneUI.xaml 的互動邏輯 (the tilt part of DeviceSettingPage as a UserControl)
    /// </summary>
    public partial class KeystoneUI : UserControl
    {
        public delegate void delegateTilt_adjust(int topTilt, int leftTilt);
        public delegateTilt_adjust tilt_adjust;

        /// <summary>
        /// This is true while setSliderUI_Only writes the sliders, so those changes are not sent
        /// through tilt_adjust.
        /// </summary>
        private bool isSettingUI_Only = false;

        public KeystoneUI()
        {
            InitializeComponent();
        }

        private void tiltSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (tilt_adjust != null && !isSettingUI_Only)
            {
                // Either slider moving sends both values: vertical as topTilt and horizontal as
                // leftTilt.
                tilt_adjust((int)verticalTiltSlider.Value, (int)horizontalTiltSlider.Value);
            }
        }

        /// <summary>
        /// shows the camera's tilt without sending it back to the camera
        /// </summary>
        public void setSliderUI_Only(int horizontalTilt, int verticalTilt)
        {
            // The parameter order is horizontal then vertical, the reverse of tilt_adjust.
            isSettingUI_Only = true;
            horizontalTiltSlider.Value = horizontalTilt;
            verticalTiltSlider.Value = verticalTilt;
            isSettingUI_Only = false;
        }
    }
}
