using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// The SnapCapture OCR promotion that SnapCapturePromoEngine slides in and out.
    /// </summary>
    public partial class SnapCapturePromoView : UserControl
    {
        /// <summary>
        /// true when the user chose learn more, false when the promotion was closed.
        /// </summary>
        public delegate void OnDismissDelegate(bool shouldLearnMore);
        /// <summary>
        /// Left null, both buttons do nothing.
        /// </summary>
        public OnDismissDelegate m_OnDismissDelegate;

        public SnapCapturePromoView()
        {
            InitializeComponent();
        }

        private void learnMoreButton_Click(object sender, RoutedEventArgs e)
        {
            m_OnDismissDelegate?.Invoke(true);
        }

        private void closeButton_Click(object sender, RoutedEventArgs e)
        {
            m_OnDismissDelegate?.Invoke(false);
        }
    }
}
