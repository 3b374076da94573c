using System.Windows.Controls.Primitives;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Repeating step button beside the setting sliders (- / +).
    /// </summary>
    public class ICImageRepeatButton : RepeatButton
    {
    }
}
