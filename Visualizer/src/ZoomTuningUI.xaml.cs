/*
 * Drives a zoom level through a single slider: every button handler and setter changes the slider
 * value, and each value change is passed to the zoomChange callback when one is assigned. Fine
 * buttons step by the slider's SmallChange, while coarse buttons step by one and clamp to the
 * slider's range.
 */
using com.dormetro.windows.CustomControlKit;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Interaction logic for ZoomTuningUI.xaml
    /// </summary>
    public partial class ZoomTuningUI : UserControl
    {
        public delegate void delegateZoomChange(double zoomVal);
        public delegateZoomChange zoomChange;
        public ZoomTuningUI()
        {
            InitializeComponent();
        }


        public void zoomOut_Click(System.Object sender, RoutedEventArgs e)
        {
            // Rounding to one decimal keeps repeated steps from drifting, so with SmallChange 0.1,
            // the value 2.3 becomes 2.2 rather than 2.1999….
            zoomSlider.Value = Math.Round(zoomSlider.Value - zoomSlider.SmallChange, 1);
        }

        public void zoomIn_Click(System.Object sender, RoutedEventArgs e)
        {

            zoomSlider.Value = Math.Round(zoomSlider.Value + zoomSlider.SmallChange, 1);
        }

        private void ZoomSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Programmatic sets also reach this handler, and the null check skips notifying while
            // no listener is assigned.
            if (zoomChange != null)
            {
                zoomChange(zoomSlider.Value);
            }
        }
        public void setSlider_value(Double val)
        {
            zoomSlider.Value = val;
        }

        public void hardBtnZoomOut_Click(System.Object sender, RoutedEventArgs e)
        {
            Double old_value = Math.Round(zoomSlider.Value, 2);
            // With value 1.5 and Minimum 1, subtracting gives 0.5, which is below range, so the
            // value snaps to Minimum instead.
            if ((old_value - 1 >= zoomSlider.Minimum))
            {
                zoomSlider.Value = Math.Round(old_value - 1, 2);
            }
            else {
                zoomSlider.Value = zoomSlider.Minimum;
            }
        }

        public void hardBtnZoomIn_Click(System.Object sender, RoutedEventArgs e)
        {
            Double old_value = Math.Round(zoomSlider.Value, 2);
            if (old_value + 1 <= zoomSlider.Maximum)
            {
                zoomSlider.Value = Math.Round(old_value + 1, 2);
            }
            else {
                    zoomSlider.Value = zoomSlider.Maximum;
            }
        }

        public void setMinMax(Int32 min, Int32 max) {
            zoomSlider.Minimum = min;
            zoomSlider.Maximum = max;
        }

        public Double getZoomVal() {
            return zoomSlider.Value;
        }

        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try {
                // A missing "zoom" key or unparsable text throws and is swallowed, leaving the
                // current zoom unchanged.
                Double zoom = Double.Parse(cameraConfig["zoom"]);
                zoomSlider.Value = zoom;
            } catch (Exception ) { }  
        }
    }
}
