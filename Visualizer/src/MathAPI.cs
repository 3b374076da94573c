using System.Drawing;
using System.Windows;
using com.dormetro.windows.ImageKit;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The biggest upright rectangle left visible in a rectangle turned by an angle. ToolKit's ICImageRotate.GetViewRectangle
    /// does this job; MathAPI hands on to it in the Rect form its callers use.
    /// </summary>
    public static class MathAPI
    {
        public static Rect BiggestInnerRectAfterRotate_method2_f(Rect rect, double angle)
        {
            // Rect's doubles are narrowed to float for RectangleF and widened back, so precision
            // beyond float is lost; angle passes through unchanged.
            RectangleF viewRect = ICImageRotate.GetViewRectangle(new RectangleF((float)rect.X, (float)rect.Y, (float)rect.Width, (float)rect.Height), angle);
            return new Rect(viewRect.X, viewRect.Y, viewRect.Width, viewRect.Height);
        }
    }
}
