using System.Windows.Controls;
using System.Windows.Media;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// FocusStatusRect.xaml 的互動邏輯: the frame shown while the camera focuses
    /// </summary>
    public partial class FocusStatusRect : UserControl
    {
        public FocusStatusRect()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 0 focus begin, 1 focus end
        /// </summary>
        public void setStatus(int focusStatus)
        {
            // Any value other than 0 counts as focus end and turns the frame green.
            statusRect.Stroke = focusStatus == 0 ? Brushes.White : Brushes.LimeGreen;
        }
    }
}
