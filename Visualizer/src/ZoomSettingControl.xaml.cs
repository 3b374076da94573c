/*
 * Wraps a zoom slider with fine step buttons and whole-unit hardware buttons, and forwards every
 * slider value change to the zoomChange delegate. No flag separates user changes from programmatic
 * ones, so setSlider_value and range changes that move the value also raise zoomChange.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using com.dormetro.windows.ToolKit;
namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// ZoomSettingControl.xaml 的互動邏輯
    /// </summary>
    public partial class ZoomSettingControl : UserControl
    {

        public delegate void delegateZoomChange(double zoomVal);
        public delegateZoomChange zoomChange;

        public ZoomSettingControl()
        {
            InitializeComponent();
        }


        public void zoomOut_Click(object sender, RoutedEventArgs e)
        {
            // Rounding to one decimal keeps repeated SmallChange steps on values like 1.1 and 1.2
            // instead of accumulating floating-point error. The Slider clamps the result to its
            // range.
            zoomSlider.Value = Math.Round(zoomSlider.Value - zoomSlider.SmallChange, 1);
        }

        public void zoomIn_Click(object sender, RoutedEventArgs e)
        {
            zoomSlider.Value = Math.Round(zoomSlider.Value + zoomSlider.SmallChange, 1);
        }

        void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (zoomChange != null)
            {
                zoomChange(zoomSlider.Value);
            }
        }

        public void setSlider_value(double val)
        {
            zoomSlider.Value = val;
        }

        public void hardBtnZoomOut_Click(object sender, RoutedEventArgs e)
        {
            double val = Math.Round(zoomSlider.Value, 2);
            // Steps down by exactly 1, or clamps. With value 1.456 and Minimum 1, val is 1.46, and
            // 0.46 is below 1, so the value becomes 1.
            if ((double)(val - 1) >= zoomSlider.Minimum)
            {
                zoomSlider.Value = Math.Round((double)(val - 1), 2);
            }
            else
            {
                zoomSlider.Value = zoomSlider.Minimum;
            }
        }

        public void hardBtnZoomIn_Click(object sender, RoutedEventArgs e)
        {
            double val = Math.Round(zoomSlider.Value, 2);
            // Mirrors the zoom-out step but clamps to Maximum: for example, 3.5 with Maximum 4
            // becomes 4.
            if ((double)(val + 1) <= zoomSlider.Maximum)
            {
                zoomSlider.Value = Math.Round((double)(val + 1), 2);
            }
            else
            {
                zoomSlider.Value = zoomSlider.Maximum;
            }
        }

        public void setMinMax(int min, int max)
        {
            zoomSlider.Minimum = min;
            zoomSlider.Maximum = max;
        }






    }
}
