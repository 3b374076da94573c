using System.Windows;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The eraser options in a window of their own: DalriRia's EraserSetting.
    /// </summary>
    public class VIEraserOptionWindow : Window
    {
        public VIEraserOptionWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new DalriRia.EraserSetting();
        }
    }
}
