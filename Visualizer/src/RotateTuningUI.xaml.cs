using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// RotateTuningUI.xaml 的互動邏輯 (the rotate part of RotateMirrorSettingPage as a UserControl; mirroring is in QuickMenu)
    /// </summary>
    public partial class RotateTuningUI : UserControl
    {
        public delegate void delegateRotateChange(double rotateAngle);
        public delegateRotateChange rotateChange;

        private bool rotatePressed = false;
        private double tap_x = 0.0;
        private double tap_y = 0.0;
        private double currAngle = 0.0;

        public delegate void dele_autoRotateTry();
        public dele_autoRotateTry autoRotateTry;

        public RotateTuningUI()
        {
            InitializeComponent();
        }

        private void Rotation180Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Click reuses the PreviewMouseDown handlers with a null e, which they test for before
            // setting Handled.
            Rotation180Button_PreviewMouseDown(null, null);
        }

        private void Rotation0Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Rotation0Button_PreviewMouseDown(null, null);
        }

        private void Rotation270Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Rotation270Button_PreviewMouseDown(null, null);
        }

        private void Rotation90Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Rotation90Button_PreviewMouseDown(null, null);
        }

        public void resetBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            reset();
        }

        public void reset()
        {
            Rotation0Button_Click(null, null);
        }

        /// <summary>
        /// 從xaml的label取rotate的角度
        /// </summary>
        public int getRotate_UI_angle()
        {
            return int.Parse(RotateLabel.Content.ToString());
        }

        private void RotateThumb_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rotatePressed = true;
        }

        private void RotateThumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (rotatePressed)
            {
                tap_x = e.GetPosition(RotateGrid).X;
                tap_y = e.GetPosition(RotateGrid).Y;
                refreshRotate();
            }
        }

        private void RotateThumb_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rotatePressed = false;
        }

        private void RotateThumb_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            rotatePressed = false;
        }

        /// <summary>
        /// according the tap point , to set Rotate's Angle
        /// </summary>
        private void refreshRotate()
        {
            // Centre is (100,100) with 0° at (200,100), and angle is used as unsigned. Points
            // below centre (tap_y > 100, screen y grows down) become 360 − angle, so the label
            // reads 0–359 counter-clockwise, truncated by the int cast.
            double angle = RotateMirrorSettingPage.angle_from_3_Point(new System.Windows.Point(tap_x, tap_y), new System.Windows.Point(100, 100), new System.Windows.Point(200, 100));

            int degree_angle = 0;

            if (tap_y > 100)
            {
                degree_angle = (int)(360 - angle);
            }
            else
            {
                degree_angle = (int)angle;
            }
            RotateLabel.Content = degree_angle.ToString();
            renderAngle.Angle = (360 - degree_angle);

            // currAngle = 360 − label, matching renderAngle. The 0 button leaves it at 360, so
            // readers use % 360 and rotateChange gets 0.
            currAngle = (360 - degree_angle);
            rotateChange(currAngle % 360);
        }

        /// <summary>
        /// set a target angle to Rotate: turns the label's angle by it from where it stands (the point on RotateGrid's circle)
        /// </summary>
        public void setMoreAngle(double targetAngle)
        {
            double r = 100;

            // 360 − currAngle is the label angle, so the new label is label + targetAngle,
            // wrapped. Example: label 90 with target 30 gives 480 % 360 = 120 and currAngle 240.
            // The +360 keeps % non-negative for sums down to −360, since C#'s % keeps the
            // dividend's sign.
            int degree_angle = (int)(360 - this.currAngle + targetAngle) + 360;
            degree_angle = degree_angle % 360;

            double angle = degree_angle;

            // Point on the radius-100 circle at that angle, with y subtracted for screen
            // coordinates, so tap_x/tap_y agree with the label.
            tap_x = r + r * Math.Cos(Math.PI * angle / 180);
            tap_y = r - r * Math.Sin(Math.PI * angle / 180);

            RotateLabel.Content = degree_angle.ToString();
            renderAngle.Angle = (360 - degree_angle);

            this.currAngle = (360 - degree_angle + 360);
            this.currAngle = this.currAngle % 360;

            rotateChange(this.currAngle);
        }

        /// <summary>
        /// 套用裝置上次設定的值
        /// </summary>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            try
            {
                double r = 100;
                // The stored value is taken as a label angle and goes through refreshRotate, so it
                // comes back truncated to a whole degree. A missing or unparsable value changes
                // nothing.
                double angle = double.Parse(cameraConfig["rotate"]);

                tap_x = r + r * Math.Cos(Math.PI * angle / 180);
                tap_y = r - r * Math.Sin(Math.PI * angle / 180);

                this.refreshRotate();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// the device's rotate button: 0 -> 90 -> 180 -> 270 -> 0
        /// </summary>
        public void hardwareRotate_click_90()
        {
            // The label cycles 0 → 90 → 180 → 270 → 0 while currAngle goes 0 → 270 → 180 → 90. Any
            // other angle, such as one left by a drag, returns to 0.
            if (currAngle % 360 == 0)
            {
                Rotation90Button_PreviewMouseDown(null, null);
            }
            else if (currAngle % 360 == 270)
            {
                Rotation180Button_PreviewMouseDown(null, null);
            }
            else if (currAngle % 360 == 180)
            {
                Rotation270Button_PreviewMouseDown(null, null);
            }
            else
            {
                Rotation0Button_PreviewMouseDown(null, null);
            }
        }

        /// <summary>
        /// the device's rotate button on a camera that turns by half turns: 0 -> 180 -> 0
        /// </summary>
        public void hardwareRotate_click_180()
        {
            if (currAngle % 360 == 0)
            {
                Rotation180Button_PreviewMouseDown(null, null);
            }
            else
            {
                Rotation0Button_PreviewMouseDown(null, null);
            }
        }

        private void Rotation180Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.tap_x = 0;
            this.tap_y = 100;
            this.refreshRotate();

            if (e != null)
            {
                // Handling the preview press keeps the button from seeing it, so Click does not
                // follow and apply the angle a second time.
                e.Handled = true;
            }
        }

        private void Rotation90Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.tap_x = 100;
            this.tap_y = 0;
            this.refreshRotate();

            if (e != null)
            {
                e.Handled = true;
            }
        }

        private void Rotation0Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.tap_x = 200;
            this.tap_y = 100;
            this.refreshRotate();

            if (e != null)
            {
                e.Handled = true;
            }
        }

        private void Rotation270Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.tap_x = 100;
            this.tap_y = 200;
            this.refreshRotate();

            if (e != null)
            {
                e.Handled = true;
            }
        }

        private void autoRotateImg_MouseDown(object sender, System.Windows.RoutedEventArgs e)
        {
            if (autoRotateTry != null)
            {
                autoRotateTry();
            }
        }
    }
}
