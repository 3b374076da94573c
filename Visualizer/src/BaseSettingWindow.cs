using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Base of the setting pages: a tool window owned by the MainWindow that creates it; closing it only hides it
    /// (the pages are shown and hidden again and again).
    /// </summary>
    public class BaseSettingWindow : Window
    {
        public BaseSettingWindow()
        {
            ShowInTaskbar = false;
            WindowStyle = WindowStyle.ToolWindow;
            SizeToContent = SizeToContent.WidthAndHeight;

            // The pages are created in MainWindow's constructor, so the newest MainWindow is theirs.
            // WPF takes an Owner only once it has a window handle: set it when that MainWindow gets one.
            MainWindow mainWindow = Application.Current?.Windows.OfType<MainWindow>().LastOrDefault();
            if (mainWindow != null)
            {
                // A source already exists once the MainWindow has its handle, so Owner can be set
                // right away.
                if (PresentationSource.FromVisual(mainWindow) != null)
                {
                    Owner = mainWindow;
                }
                else
                {
                    mainWindow.SourceInitialized += (sender, e) => Owner = mainWindow;
                }
            }
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            // Cancel is set after base.OnClosing, so a Closing handler cannot let the page really
            // close. The same window object is shown again later.
            e.Cancel = true;
            Hide();
        }
    }
}
