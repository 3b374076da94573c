/*
 * Lets the user pick an image rotation and mirroring, and reports each change to whoever is
 * subscribed to the public delegates. Mirror state lives as "on"/"off" strings in the Tag of
 * horizontalImg and verticalImg, and getMirrorType packs the two into a code from 0 to 3. Rotation
 * always funnels through a tap point in a 200x200 RotateGrid centred at (100,100). Drags, the four
 * presets, hardwareRotate_click and applySetting each set tap_x/tap_y and call refreshRotate,
 * which turns the point into an angle, updates RotateLabel and renderAngle, stores currAngle and
 * calls rotateChange. setMoreAngle and angle_add instead compute the angle directly and apply it
 * the same way.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// RotateMirrorSettingPage.xaml 的互動邏輯
    /// </summary>
    public partial class RotateMirrorSettingPage : BaseSettingWindow
    {
        /// <summary>
        /// Receives currAngle, which is the clockwise angle 360 minus the label value.
        /// refreshRotate and setMoreAngle reduce it to 0..359, but angle_add passes it unreduced as
        /// 1..360.
        /// </summary>
        public delegate void delegateRotateChange(double rotateAngle);
        public delegateRotateChange rotateChange;

        /// <summary>
        /// Receives the getMirrorType code: 0 none, 1 vertical only, 2 horizontal only, 3 both.
        /// </summary>
        public delegate void delegateMirrorChange(int mirrorType);
        public delegateMirrorChange mirrorChange;

        /// <summary>
        /// True between a mouse-down on the thumb and the next mouse-up or mouse-leave; only while
        /// it is set do moves change the angle.
        /// </summary>
        private bool rotatePressed = false;
        /// <summary>
        /// Last tap point in RotateGrid coordinates, with y growing downward; refreshRotate reads
        /// these two fields rather than taking parameters.
        /// </summary>
        private double tap_x = 0.0;
        private double tap_y = 0.0;
        /// <summary>
        /// Clockwise angle kept as 360 minus the label value; it starts at 0, and the setMoreAngle
        /// and hardwareRotate_click branches depend on its exact value.
        /// </summary>
        private double currAngle = 0.0;

        /// <summary>
        /// Invoked only when autoRotateImg receives a mouse-down, and only if something has been
        /// assigned to it.
        /// </summary>
        public delegate void dele_autoRotateTry();
        public dele_autoRotateTry autoRotateTry;
        public RotateMirrorSettingPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each Click handler runs the matching preset with null arguments, so clicking and the
        /// preview mouse-down give the same angle.
        /// </summary>
        private void Rotation180Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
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

        /// <summary>
        /// toogleHorizontal already calls mirrorChange, so this second call hands subscribers the
        /// same code again.
        /// </summary>
        public void HorizontalButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            toogleHorizontal();

            if (mirrorChange != null)
            {
                mirrorChange(getMirrorType());
            }

        }

        public void VerticalButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            toogleVertical();

            if (mirrorChange != null)
            {
                mirrorChange(getMirrorType());
            }
        }

        /// <summary>
        /// Tag strings map to codes as follows: horizontal off and vertical off gives 0, vertical
        /// only gives 1, horizontal only gives 2, both give 3.
        /// </summary>
        public int getMirrorType()
        {
            if (horizontalImg.Tag.ToString() == "off" && verticalImg.Tag.ToString() == "off")
            {
                return 0;
            }
            else if (horizontalImg.Tag.ToString() == "off" && verticalImg.Tag.ToString() == "on")
            {
                return 1;
            }
            else if (horizontalImg.Tag.ToString() == "on" && verticalImg.Tag.ToString() == "off")
            {
                return 2;
            }
            else if (horizontalImg.Tag.ToString() == "on" && verticalImg.Tag.ToString() == "on")
            {
                return 3;
            }
            // Reached when either Tag holds something other than "on" or "off", which is treated
            // as no mirroring.
            return 0;
        }

        /// <summary>
        /// Flips the Tag string and IsAction together so the stored state and the visual stay in
        /// step; a Tag that is neither value is left as it is, yet the callback still fires.
        /// </summary>
        public void toogleVertical()
        {
            if (verticalImg.Tag.ToString() == "off")
            {
                verticalImg.Tag = "on";
                verticalImg.IsAction = true;

            }
            else if (verticalImg.Tag.ToString() == "on")
            {
                verticalImg.Tag = "off";
                verticalImg.IsAction = false;
            }
            if (mirrorChange != null)
            {
                mirrorChange(getMirrorType());
            }
        }
        public void toogleHorizontal()
        {
            if (horizontalImg.Tag.ToString() == "off")
            {
                horizontalImg.Tag = "on";
                horizontalImg.IsAction = true;
            }
            else if (horizontalImg.Tag.ToString() == "on")
            {
                horizontalImg.Tag = "off";
                horizontalImg.IsAction = false;
            }

            if (mirrorChange != null)
            {
                mirrorChange(getMirrorType());
            }
        }


        /// <summary>
        /// Clears both mirrors and notifies mirrorChange with code 0, then applies the 0° preset,
        /// which also raises rotateChange(0).
        /// </summary>
        public void resetBtn_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            horizontalImg.Tag = "off";
            horizontalImg.IsAction = false;
            verticalImg.Tag = "off";
            verticalImg.IsAction = false;
            
            if (mirrorChange != null)
            {
                mirrorChange(getMirrorType());
            }
            Rotation0Button_Click(null, null);
        }

        /// <summary>
        /// 從xaml的label取rotate的角度
        /// </summary>
        /// <returns></returns>
        public int getRotate_UI_angle()
        {
            // The label holds the counterclockwise angle as integer text; int.Parse throws if it
            // holds anything else.
            return int.Parse(RotateLabel.Content.ToString());
        }

        /// <summary>
        /// 計算夾角
        /// </summary>
        /// <param name="pt1">tap point</param>
        /// <param name="pt2">tap point</param>
        /// <param name="pt3">center point of control</param>
        /// <returns></returns>
        public static double angle_from_3_Point(System.Windows.Point pt1, System.Windows.Point pt2, System.Windows.Point pt3)
        {
            // Law of cosines for the angle at pt2, converted to degrees and falling within 0..180.
            // For example, pt1 (100,0), pt2 (100,100) and pt3 (200,100) give sides 100, 100 and
            // 141.4, so (10000+10000-20000)/20000 = 0 and acos(0) = 90°.
            return Math.Acos((Math.Pow(point_distance(pt2, pt3), 2.0) + Math.Pow(point_distance(pt1, pt2), 2.0) - Math.Pow(point_distance(pt1, pt3), 2.0)) / (2.0 * point_distance(pt2, pt3) * point_distance(pt1, pt2))) * (180.0 / Math.PI);
        }
        public static double point_distance(System.Windows.Point p1, System.Windows.Point p2)
        {
            return point_distance(p1.X, p1.Y, p2.X, p2.Y);
        }
        public static double point_distance(double X1, double Y1, double X2, double Y2)
        {
            // Euclidean distance between the two points.
            return Math.Sqrt((Math.Pow(X1 - X2, 2.0)) + (Math.Pow(Y1 - Y2, 2.0)));
        }
        /// <summary>
        /// mouse down as a rotate trigger
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void RotateThumb_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            rotatePressed = true;
        }

        private void RotateThumb_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (rotatePressed == true)
            {
                // Position relative to RotateGrid, whose centre refreshRotate assumes is
                // (100,100).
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
            // Leaving the thumb ends the drag, so later moves do nothing until the next
            // mouse-down.
            rotatePressed = false;
        }

        /// <summary>
        /// according the tap point , to set Rotate's Angle
        /// </summary>
        private void refreshRotate()
        {
            // Measures the angle at the centre (100,100) between the tap and the reference point
            // (200,100), which lies on the 0° ray to the right.
            double angle = RotateMirrorSettingPage.angle_from_3_Point(new System.Windows.Point(tap_x, tap_y), new System.Windows.Point(100, 100), new System.Windows.Point(200, 100));

            int degree_angle = 0;

            // acos alone cannot tell above from below, so a point below the centre (y over 100) is
            // reflected to 360 minus the angle. For example, a tap at (100,200) gives 90 and
            // becomes 270, giving a full counterclockwise range.
            if (tap_y > 100)
            {
                degree_angle = (int)(360 - angle);
            }
            else
            {
                degree_angle = (int)angle;
            }
            RotateLabel.Content = degree_angle.ToString();
            // The render transform turns clockwise, so it gets the complement of the label; a
            // label of 90 gives 270.
            renderAngle.Angle = (360 - degree_angle);

            currAngle = (360 - degree_angle);
            // The 0° preset leaves currAngle at 360; the modulo reports it as 0.
            rotateChange(currAngle % 360);
        }

        /// <summary>
        /// set a target angle to Rotate
        /// </summary>
        /// <param name="targetAngle"></param>
        public void setMoreAngle(double targetAngle)
        {
            double r = 100;
            double angle = targetAngle;


            // currAngle is exactly 0 only at start-up or after setMoreAngle lands on 0, when the
            // label reads 0, so treating targetAngle as absolute here equals adding it to the
            // label.
            if (this.currAngle == 0)
            {
                tap_x = r + r * Math.Cos((double)(Math.PI * angle) / 180);
                tap_y = r - r * Math.Sin((double)(Math.PI * angle) / 180);

                refreshRotate();
                return;
            }
            // Adds targetAngle to the current label value (360 minus currAngle). For example,
            // currAngle 270 (label 90) with a target of 45 gives (90+45)+360 = 495, and 495 % 360
            // = 135; fractions are truncated.
            int degree_angle = (int)(360 - this.currAngle + targetAngle) + 360;
            degree_angle = degree_angle % 360;

            angle = degree_angle;

            // Keeps the tap point on the radius-100 circle at the new angle, with the sine
            // subtracted because screen y grows downward, so a later refreshRotate starts from it.
            tap_x = r + r * Math.Cos((double)(Math.PI * angle) / 180);
            tap_y = r - r * Math.Sin((double)(Math.PI * angle) / 180);

            RotateLabel.Content = degree_angle.ToString();
            renderAngle.Angle = (360 - degree_angle);

            // Adding 360 before the modulo maps a label of 0 to 0 rather than 360, so the next
            // setMoreAngle call takes the absolute branch.
            this.currAngle = (360 - degree_angle + 360);
            this.currAngle = this.currAngle % 360;

            rotateChange(this.currAngle);
        }

        /// <summary>
        /// 加減RotateControl的角度
        /// </summary>
        /// <param name="angleCount"></param>
        public void angle_add(int angleCount)
        {
            // Works from the displayed label, not currAngle, so it steps the counterclockwise
            // value.
            int degree_angle = this.getRotate_UI_angle();

            degree_angle = degree_angle + angleCount;

            // Adding 360 once wraps small negative steps: a label of 10 with -30 gives -20+360 =
            // 340. The result stays within 0..359 only when the label plus angleCount is at least
            // -360, because % keeps the sign.
            degree_angle += 360;
            degree_angle = degree_angle % 360;

            RotateLabel.Content = degree_angle.ToString();
            renderAngle.Angle = (360 - degree_angle);


            this.currAngle = (360 - degree_angle);
            // No modulo here, so a label of 0 reports 360 rather than 0.
            rotateChange(this.currAngle);
        }

        /// <summary>
        /// 套用裝置上次設定的值
        /// </summary>
        /// <param name="cameraConfig"></param>
        public void applySetting(Dictionary<string, string> cameraConfig)
        {
            // A missing key or unparsable value throws into the empty catch, leaving whatever was
            // already applied in place; if "rotate" fails, the mirror state is set but
            // mirrorChange is not called.
            try
            {
                // mirror
                if (cameraConfig["mirror_type"] == "0")
                {
                    this.horizontalImg.IsAction = false;
                    this.verticalImg.IsAction = false;
                    this.horizontalImg.Tag = "off";
                    this.verticalImg.Tag = "off";
                }
                else if (cameraConfig["mirror_type"] == "2")
                {
                    this.horizontalImg.IsAction = true;
                    this.verticalImg.IsAction = false;
                    this.horizontalImg.Tag = "on";
                    this.verticalImg.Tag = "off";
                }
                else if (cameraConfig["mirror_type"] == "1")
                {
                    this.horizontalImg.IsAction = false;
                    this.verticalImg.IsAction = true;
                    this.horizontalImg.Tag = "off";
                    this.verticalImg.Tag = "on";
                }
                else if (cameraConfig["mirror_type"] == "3")
                {
                    this.horizontalImg.IsAction = true;
                    this.verticalImg.IsAction = true;
                    this.horizontalImg.Tag = "on";
                    this.verticalImg.Tag = "on";
                }


                // rotate
                double r = 100;
                // The stored "rotate" value is the counterclockwise label angle; it becomes a
                // point on the radius-100 circle, and refreshRotate turns it back into an angle,
                // truncating fractions.
                double angle = double.Parse(cameraConfig["rotate"]);

                tap_x = r + r * Math.Cos((double)(Math.PI * angle) / 180);
                tap_y = r - r * Math.Sin((double)(Math.PI * angle) / 180);

                this.refreshRotate();

                if (mirrorChange != null)
                {
                    mirrorChange(this.getMirrorType());
                }
            }
            catch(Exception)
            {
            }
        }
        /// <summary>
        /// call from ptzpage
        /// </summary>
        public void hardwareRotate_click()
        {
            // Steps the label 0 to 90 to 180 to 270 and back to 0: currAngle 0/360, 270, 180 and
            // 90 select the next quarter turn, and any other angle snaps to 0.
            if (currAngle % 360 == 0)
            {
                Rotation90Button_PreviewMouseDown(null, null);
            }
            else if (currAngle%360 == 270)
            {
                Rotation180Button_PreviewMouseDown(null, null);
            }
            else if (currAngle%360 == 180)
            {
                Rotation270Button_PreviewMouseDown(null, null);
            }
            else
            {
                Rotation0Button_PreviewMouseDown(null, null);
            }

        }

        private void Rotation180Button_PreviewMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Preset tap points lie on the circle: (0,100) gives 180, (100,0) gives 90, (200,100)
            // gives 0 and (100,200) gives 270.
            this.tap_x = 0;
            this.tap_y = 100;
            this.refreshRotate();

            // e is null when called from the Click handlers or from code; for a real press,
            // marking it handled stops the routed mouse-down from reaching later handlers.
            if (e != null)
            {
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
            // Only forwards the request; nothing here changes the angle or the mirror state.
            if (autoRotateTry != null)
            {
                autoRotateTry();
            }
        }
    }

}
