using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Radio button of the setting pages.
    /// </summary>
    public class ICRadioButton : RadioButton
    {
    }
}
