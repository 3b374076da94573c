using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Slider of the setting pages.
    /// </summary>
    public class ICSlider : Slider
    {
    }
}
