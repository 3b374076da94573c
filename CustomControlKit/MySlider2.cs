using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Zoom slider of ZoomTuningUI.
    /// </summary>
    public class MySlider2 : Slider
    {
    }
}
