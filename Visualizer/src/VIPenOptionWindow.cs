using System.Windows;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The pen options in a window of their own: DalriRia's PenSetting.
    /// </summary>
    public class VIPenOptionWindow : Window
    {
        public VIPenOptionWindow()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            SizeToContent = SizeToContent.WidthAndHeight;
            Content = new DalriRia.PenSetting();
        }
    }
}
