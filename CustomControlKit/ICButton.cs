using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Text button of the program's dialogs and setting pages.
    /// </summary>
    public class ICButton : Button
    {
    }
}
