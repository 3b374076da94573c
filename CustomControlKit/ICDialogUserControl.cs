using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Base of the program's dialog panels; it has no look of its own, the derived XAML gives the content.
    /// </summary>
    public class ICDialogUserControl : UserControl
    {
    }
}
