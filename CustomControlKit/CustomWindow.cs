using System.Windows;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Base of the program's own dialog windows.
    /// </summary>
    public class CustomWindow : Window
    {
    }
}
