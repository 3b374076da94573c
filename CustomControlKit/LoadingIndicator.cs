using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Indeterminate busy spinner; shown while a request runs.
    /// </summary>
    public class LoadingIndicator : Control
    {
        static LoadingIndicator()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LoadingIndicator), new FrameworkPropertyMetadata(typeof(LoadingIndicator)));
        }
    }
}
