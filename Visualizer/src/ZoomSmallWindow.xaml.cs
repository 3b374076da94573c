/*
 * Acts as a minimap: a thumbnail area 160 units wide with a movable rectangle sized to the
 * thumbnail divided by the zoom scale. Resizing, dragging and clicking reposition the rectangle,
 * keep it inside the thumbnail, and report its left, top, width and height in thumbnail units
 * through showRegion. setZoomText only stores the scale, so it must come before
 * setVisibleWidthHeight for a new scale to change the rectangle size. setZoomRegionCenter moves
 * the rectangle without clamping or notifying.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// ZoomSmallWindow.xaml 的互動邏輯
    /// </summary>
    public partial class ZoomSmallWindow : UserControl
    {
        public delegate void dele_showRegion(double leftPos, double topPos, double regionWidth, double regionHeight);
        public dele_showRegion showRegion;
        /// <summary>
        /// At 1 the rectangle fills the thumbnail; at 2 each side is halved.
        /// </summary>
        private double m_scaleVal = 1;
        public ZoomSmallWindow()
        {
            InitializeComponent();
        }
        public double getTotalW() { return totalImageRegion.Width; }
        public double getTotalH() { return totalImageRegion.Height; }
        public void setZoomText(double scaleVal)
        {
            m_scaleVal = scaleVal;

        }
        public void setVisibleWidthHeight(double visibleW, double visibleH)
        {
            // Avoids dividing by zero in the height ratio.
            if (visibleW == 0 || visibleH == 0) return;
            totalImageRegion.Width = 160;
            // Example: a visible area of 800x600 gives a 160x120 thumbnail and a control height of
            // 145.
            totalImageRegion.Height = visibleH / visibleW * 160;
            this.Width = totalImageRegion.Width;
            this.Height = totalImageRegion.Height + 25;
            // The old center is kept so a size change scales the rectangle around it.
            double centerRegionLeft = Canvas.GetLeft(zoomRegion) + zoomRegion.Width / 2;
            double centerRegionTop = Canvas.GetTop(zoomRegion) + zoomRegion.Height / 2;
            // Example: scale 2 on a 160x120 thumbnail gives 80x60.
            zoomRegion.Width = totalImageRegion.Width / m_scaleVal;
            zoomRegion.Height = totalImageRegion.Height / m_scaleVal;
            Canvas.SetLeft(zoomRegion, centerRegionLeft - zoomRegion.Width / 2);
            Canvas.SetTop(zoomRegion, centerRegionTop - zoomRegion.Height / 2);
            // The left and top clamps run before the right and bottom ones, so a rectangle wider
            // than the thumbnail (scale below 1) ends with a negative left; scale 0.5 gives width
            // 320 and left -160.
            if (Canvas.GetLeft(zoomRegion) < 0)
            {
                Canvas.SetLeft(zoomRegion, 0);
            }
            if (Canvas.GetTop(zoomRegion) < 0)
            {
                Canvas.SetTop(zoomRegion, 0);
            }
            if (Canvas.GetLeft(zoomRegion) + zoomRegion.Width > totalImageRegion.Width)
            {
                Canvas.SetLeft(zoomRegion, totalImageRegion.Width - zoomRegion.Width);
            }
            if (Canvas.GetTop(zoomRegion) + zoomRegion.Height > totalImageRegion.Height)
            {
                Canvas.SetTop(zoomRegion, totalImageRegion.Height - zoomRegion.Height);
            }
            if (showRegion != null)
                showRegion(Canvas.GetLeft(zoomRegion), Canvas.GetTop(zoomRegion), zoomRegion.Width, zoomRegion.Height);
        }


        /// <summary>
        /// The whole move is dropped if either axis would leave the thumbnail. Example: at left 2,
        /// a step of -5 horizontally and +10 vertically is ignored entirely.
        /// </summary>
        private void zoomRegion_DragDelta(object sender, DragDeltaEventArgs e)
        {
            UIElement ele = sender as UIElement;
            if (Canvas.GetLeft(ele) + e.HorizontalChange < 0 ||
                Canvas.GetLeft(ele) + e.HorizontalChange > totalImageRegion.Width - zoomRegion.Width ||
                Canvas.GetTop(ele) + e.VerticalChange < 0 ||
                Canvas.GetTop(ele) + e.VerticalChange > totalImageRegion.Height - zoomRegion.Height)
                return;
            Canvas.SetLeft(ele, Canvas.GetLeft(ele) + e.HorizontalChange);
            Canvas.SetTop(ele, Canvas.GetTop(ele) + e.VerticalChange);
            if (showRegion != null)
                showRegion(Canvas.GetLeft(ele), Canvas.GetTop(ele), zoomRegion.Width, zoomRegion.Height);
        }
        public Rect getZoomRegion()
        {
            // Given in thumbnail units, the same as showRegion.
            return new Rect(Canvas.GetLeft(zoomRegion), Canvas.GetTop(zoomRegion), zoomRegion.Width, zoomRegion.Height);
        }
        public void setZoomRegionCenter(double newCenterX, double newCenterY)
        {
            // No clamping and no showRegion call here, so the caller must keep the center in range
            // and notify as needed.
            Canvas.SetLeft(this.zoomRegion, newCenterX - this.zoomRegion.Width / 2);
            Canvas.SetTop(this.zoomRegion, newCenterY - this.zoomRegion.Height/2);
        }

        private void ZoomSmallWindows_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Point mousePos = e.GetPosition(totalImageRegion);
            // Centers the rectangle on the click and then clamps it. Example: thumbnail width 160,
            // rectangle 80, click at x 150 gives 110, which is clamped to 80.
            double x = mousePos.X - zoomRegion.Width / 2;
            if (x < 0)
            {
                x = 0;
            }
            else if (x > totalImageRegion.Width - zoomRegion.Width)
            {
                x = totalImageRegion.Width - zoomRegion.Width;
            }
            double y = mousePos.Y - zoomRegion.Height / 2;
            if (y < 0)
            {
                y = 0;
            }
            else if (y > totalImageRegion.Height - zoomRegion.Height)
            {
                y = totalImageRegion.Height - zoomRegion.Height;
            }
            Canvas.SetLeft(zoomRegion, x);
            Canvas.SetTop(zoomRegion, y);
            if (showRegion != null)
                showRegion(x, y, zoomRegion.Width, zoomRegion.Height);
        }
    }
}
