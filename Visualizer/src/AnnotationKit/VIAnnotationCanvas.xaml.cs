/*
 * Lets the user draw freehand strokes by rendering mouse positions into a GDI+ bitmap and showing
 * it in DrawingImage after each update. Pen size, pen color, eraser size, the window type and
 * whether annotation is allowed all come from delegates the host assigns, with built-in defaults
 * where a delegate is unset. Mouse moves with the left button held feed drawingPointList, and
 * DrawingWorking draws the pending points as a curve. The list is then cut down to its last point
 * so the next segment joins the previous one. Releasing the button ends the stroke, and
 * ClearCanvans discards the bitmap and everything drawn on it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Timers;
using com.dormetro.windows.CustomControlKit;
using System.Windows.Annotations.Storage;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.ImageKit;
using System.Windows.Media.Effects;
using Form = System.Windows.Forms;
using SWF = System.Windows.Forms;
using static com.dormetro.windows.Visualizer.MainCenterControl;
using TextBox = System.Windows.Controls.TextBox;

namespace com.dormetro.windows.Visualizer.AnnotationKit
{
    /// <summary>
    /// Interaction logic for VIAnnotationCanvas.xaml
    /// </summary>
    public partial class VIAnnotationCanvas : UserControl
    {
        /// <summary>
        /// Set true by the first pressed mouse move of a stroke and reset by ClearDrawingPointList,
        /// so it reports whether a stroke is in progress.
        /// </summary>
        private Boolean isDrawing = false;
        private Bitmap drawingBitmap = null;
        private System.Drawing.Graphics graphics = null;
        private System.Drawing.Pen pen = null;

       
        /// <summary>
        /// Dash pattern of 2 units on and 2 units off with offset 1, used for the outline of the
        /// eraser cursor.
        /// </summary>
        private System.Windows.Media.DashStyle cursorPenDashStyle = new System.Windows.Media.DashStyle(new System.Collections.Generic.List<double>() { 2, 2 }, 1);
        private DrawingAttributes penAttributes = new DrawingAttributes();

        public VIAnnotationCanvas()
        {
            InitializeComponent();
        }

        public delegate WindowType MainWindowTypeDelegate();
        public MainWindowTypeDelegate MainWindowTypeDelegateFunction;
        /// <summary>
        /// Returns whatever the host's delegate returns, so MainWindowTypeDelegateFunction must be
        /// assigned before this is read or the call throws.
        /// </summary>
        public WindowType MainWindowType
        {
            get
            {
                return MainWindowTypeDelegateFunction();
            }
        }

        public delegate bool IsSupportedAnnotationDelegate();
        public IsSupportedAnnotationDelegate IsSupportedAnnotationDelegateFunction;
        /// <summary>
        /// False when no delegate is assigned, which makes MoveBrush ignore all mouse input.
        /// </summary>
        private bool IsSupportedAnnotation
        {
            get
            {
                bool isSupported = false;
                if (IsSupportedAnnotationDelegateFunction != null)
                {
                    isSupported = IsSupportedAnnotationDelegateFunction();
                }
                return isSupported;
            }
        }

        public Boolean IsDrawing()
        {
            return isDrawing;
        }

        /// <summary>
        /// True only while a bitmap and its Graphics exist and at least one DrawingWorking pass has
        /// drawn since the last ClearCanvans.
        /// </summary>
        public Boolean IsAnnotating()
        {
            return (drawingBitmap != null && graphics != null && isWithStroke == true);
        }

        public Bitmap AnnotationBitmap()
        {
            return drawingBitmap;
        }

        public delegate double AnnotationSizeDelegate();
        public AnnotationSizeDelegate PenSizeDelegateFunction;
        public AnnotationSizeDelegate EraserSizeDelegateFunction;
        /// <summary>
        /// Falls back to 3 when the host supplies no size; EraserSize likewise falls back to 15.
        /// </summary>
        private double PenSize
        {
            get
            {
                double penSize = 3;
                if (PenSizeDelegateFunction != null)
                {
                    penSize = PenSizeDelegateFunction();
                }
                return penSize;
            }
        }
        private double EraserSize
        {
            get
            {
                double eraserSize = 15;
                if (EraserSizeDelegateFunction != null)
                {
                    eraserSize = EraserSizeDelegateFunction();
                }
                return eraserSize;
            }
        }

        private enum AnnotationModeType
        {
            Pen,
            Eraser
        }

        public delegate AnnotationColorType PenColorDelegate();
        public PenColorDelegate PenColorDelegateFunction;
        /// <summary>
        /// If no delegate is set, or the returned value has no case below, the default is kept,
        /// which equals the Red entry.
        /// </summary>
        private System.Drawing.Color PenColor
        {
            get
            {
                System.Drawing.Color penColor = ColorTranslator.FromHtml("#FFE1171C");
                if (PenColorDelegateFunction != null)
                {
                    switch (PenColorDelegateFunction())
                    {
                        case AnnotationColorType.Black:
                            penColor = ColorTranslator.FromHtml("#FF000000");
                            break;
                        case AnnotationColorType.Gray:
                            penColor = ColorTranslator.FromHtml("#FFB3B3B3");
                            break;
                        case AnnotationColorType.White:
                            penColor = ColorTranslator.FromHtml("#FFFFFFFF");
                            break;
                        case AnnotationColorType.Red:
                            penColor = ColorTranslator.FromHtml("#FFE1171C");
                            break;
                        case AnnotationColorType.Yellow:
                            penColor = ColorTranslator.FromHtml("#FFFCEE21");
                            break;
                        case AnnotationColorType.Blue:
                            penColor = ColorTranslator.FromHtml("#FF0071BC");
                            break;
                    }
                }
                return penColor;
            }
        }
        //->Eraser
        private const double cursorThickness = 2;
        private System.Windows.Input.Cursor eraserCursor = null;
        /// <summary>
        /// size is a diameter, so the cursor ellipse gets half of it on each axis: 15 gives radii
        /// of 7.5. The new cursor takes effect at once.
        /// </summary>
        public void RefreshEraserSize(double size)
        {
            eraserCursor = com.dormetro.windows.CustomControlKit.ICCustomCursor.EllipseCursor(size / 2, size / 2, System.Windows.Media.Brushes.Transparent, System.Windows.Media.Brushes.White, System.Windows.Media.Brushes.Black, cursorThickness, cursorPenDashStyle);
            this.Cursor = eraserCursor;
        }

        private System.Timers.Timer mouseDownTimer = null;

        private void UserControl_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
        }

        public delegate void PostDrawingStartPointEventDelegate();
        public PostDrawingStartPointEventDelegate PostDrawingStartPointEventDelegateFunction;
        private void PostDrawingStartPointEvent()
        {
            if (PostDrawingStartPointEventDelegateFunction != null)
            {
                PostDrawingStartPointEventDelegateFunction();
            }
        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread, so the start-point dot is drawn
        /// through the image's Dispatcher. A dot is drawn only if no mouse move has cleared
        /// isDrawingStartPoint first. The timer is then stopped, disposed and dropped so it fires
        /// once.
        /// </summary>
        private void MouseDownTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (isDrawingStartPoint == true && drawingPointList.Count > 0)
            {
                PostDrawingStartPointEvent();
                this.DrawingImage.Dispatcher.Invoke(() =>
                {
                    DrawingWorking(); //Draw single point of start point.
                });
            }

            if (mouseDownTimer != null)
            {
                mouseDownTimer.Stop();
                mouseDownTimer.Dispose();
                mouseDownTimer = null;
            }
            isDrawingStartPoint = false;
        }

        private void UserControl_MouseMove(object sender, MouseEventArgs e)
        {
            MoveBrush(e);
        }
        public void MoveBrush(MouseEventArgs e)
        {
            // Input is ignored unless the host allows annotation and the left button is held.
            if (IsSupportedAnnotation && e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                // A move means the press is a stroke rather than a single dot, so any pending
                // start-point dot is cancelled.
                isDrawingStartPoint = false;
                isDrawing = true;
                // Positions are truncated to whole pixels, so 12.7 becomes 12.
                drawingPointList.Add(new System.Drawing.Point((int)e.GetPosition(this).X, (int)e.GetPosition(this).Y));
                if (drawingPointList.Count > 0)
                {
                    DrawingWorking();
                    if (isWithStroke == true)
                    {
                        // Keeps only the last tempCount points, so [A, B] becomes [B]. The next
                        // move then draws a curve from B to the new point, and the segments join
                        // without redrawing earlier ones.
                        if (drawingPointList.Count > 1)
                        {
                            drawingPointListTemp.Clear();
                            for (int i = (drawingPointList.Count - tempCount); i < drawingPointList.Count; i++)
                            {
                                drawingPointListTemp.Add(drawingPointList[i]);
                            }
                            for (int j = 0; j < drawingPointListTemp.Count; j++)
                            {
                                drawingPointList.Clear();
                                drawingPointList.Add(drawingPointListTemp[j]);
                            }
                        }
                    }
                    else
                    {
                        // Nothing was drawn because no bitmap exists, so the points are dropped
                        // instead of piling up.
                        if (drawingPointList.Count > 0)
                        {
                            drawingPointList?.Clear();
                        }
                        if (drawingPointListTemp.Count > 0)
                        {
                            drawingPointListTemp?.Clear();
                        }
                    }
                }
            }
        }
        
        private bool isDrawingStartPoint = false;
        private const int tempCount = 1;
        /// <summary>
        /// Draws nothing unless the points, the bitmap and its Graphics all exist. Setting
        /// isWithStroke marks the canvas as holding content, which IsAnnotating and MoveBrush's
        /// trimming both rely on.
        /// </summary>
        private void DrawingWorking()
        {
            if (drawingPointList.Count > 0 && drawingBitmap != null && graphics != null)
            {
                isWithStroke = true; // Draw upon canvas.
                // A lone start point has no curve, so it becomes a one-pixel diagonal line: (10,
                // 20) is drawn from (9.5, 19.5) to (10.5, 20.5). The list is then emptied.
                if ((drawingPointList.Count == 1) && isDrawingStartPoint == true)
                {
                    graphics.DrawLine(pen, new PointF(drawingPointList[0].X - 0.5f, drawingPointList[0].Y - 0.5f), new PointF(drawingPointList[0].X + 0.5f, drawingPointList[0].Y + 0.5f));
                    drawingPointList.Clear();
                }
                else if (drawingPointList.Count > 1)
                {
                    // Two or more points are joined by a cardinal spline through all of them.
                    graphics.DrawCurve(pen, drawingPointList.ToArray());
                }
                // The whole bitmap is converted and reassigned after each draw so the WPF image
                // shows the change.
                graphics.Flush();
                DrawingImage.Source = ICImageConversion.BitmapToBitmapSource(drawingBitmap);
            }
        }

        private bool isWithStroke = false;
        private System.Collections.Generic.List<System.Drawing.Point> drawingPointList = new System.Collections.Generic.List<System.Drawing.Point>();
        private System.Collections.Generic.List<System.Drawing.Point> drawingPointListTemp = new System.Collections.Generic.List<System.Drawing.Point>();
        /// <summary>
        /// Ends a stroke; dropping the pending points keeps the next press from joining this
        /// stroke's last point.
        /// </summary>
        public void ClearDrawingPointList()
        {
            if (isDrawingStartPoint == true)
            {
                isDrawingStartPoint = false;
            }
            if (drawingPointList.Count > 0)
            {
                drawingPointList?.Clear();
            }
            isDrawing = false;
        }
        /// <summary>
        /// Disposes the bitmap and Graphics and nulls them. After that, DrawingWorking draws
        /// nothing and IsAnnotating stays false until both exist again.
        /// </summary>
        public void ClearCanvans()
        {
            drawingBitmap?.Dispose();
            drawingBitmap = null;
            graphics?.Dispose();
            graphics = null;
            DrawingImage.Source = null;
            isWithStroke = false;
        }

        private void UserControl_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ClearDrawingPointList();
        }

        /// <summary>
        /// Strokes are discarded only when the control is hidden at the moment its size changes; a
        /// visible control keeps its bitmap.
        /// </summary>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (this.Visibility == Visibility.Hidden)
            {
                if (isWithStroke == true)
                {
                    ClearCanvans();
                }
            }
        }
    }
}
