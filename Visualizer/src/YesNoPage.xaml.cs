/*
 * A yes/no dialog that reports the pressed button by passing "yes" or "no" to btnAction, then
 * hides itself rather than closing, so the same window can be shown again.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// YesNoPage.xaml 的互動邏輯
    /// </summary>
    public partial class YesNoPage : BaseSettingWindow
    {
        /// <summary>
        /// Receives the literal answer string; if left null, the buttons only hide the dialog.
        /// </summary>
        public delegate void deleBtnAction(string btnAns);
        public deleBtnAction btnAction;
        public YesNoPage()
        {
            InitializeComponent();
        }

        public void setTitle(string titleStr) {
            dialogTitle.Text = titleStr;
        }

        private void noBtn_Click(object sender, RoutedEventArgs e)
        {
            if (btnAction != null) {
                btnAction("no");
            }
            this.Hide();
        }

        private void yesBtn_Click(object sender, RoutedEventArgs e)
        {
            if (btnAction != null) {
                btnAction("yes");
            }
            this.Hide();
        }
    }
}
