/*
 * A WPF control that shows a horizontally scrolling strip of function buttons with left and right
 * arrows and a row of page bars. A page is one viewport wide: the control's Width minus two arrow
 * widths. refreshPager builds one bar per page, hooks scroll changes, and lights the bar for the
 * current page. A button click passes the button's Tag to the changeFunc callback.
 */
using com.dormetro.windows.CustomControlKit;
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    public partial class FunctionListUI : UserControl
    {
        public FunctionListUI()
        {
            InitializeComponent();
        }

        public void refreshPager()
        {
            this.pager.Children.Clear();
            // Truncates and adds one. For example, 1000 units of buttons in a 460-wide control
            // gives a 400 viewport: 1000/400 = 2.5, truncated to 2, plus 1 gives 3 bars.
            int pageAmount = (int)(funcBtns.ActualWidth / (this.Width - 2 * arrowWidth)) + 1;
            for (int i = 0; i < pageAmount; i++)
            {
                System.Windows.Shapes.Rectangle rectangle = new System.Windows.Shapes.Rectangle();
                rectangle.Width = 14;
                rectangle.Height = 2;
                rectangle.Margin = new Thickness(2, 0, 2, 4);
                rectangle.Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                this.pager.Children.Add(rectangle);
            }
            scrollViewer.ScrollChanged += ScrollViewer_ScrollChanged;
            // Sets the highlight at once; the handler never reads its arguments, so nulls are
            // fine.
            ScrollViewer_ScrollChanged(null, null);
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Adding half a viewport before dividing rounds to the nearest page. With offset 250
            // and viewport 400, (250+200)/400 = 1.125 gives page 1.
            int currentPage = (int)((scrollViewer.HorizontalOffset + (this.Width - 2 * arrowWidth) / 2) / (this.Width - 2 * arrowWidth));
            for (int i = 0; i < this.pager.Children.Count; i++)
            {
                if (i == currentPage)
                {
                    (this.pager.Children[i] as System.Windows.Shapes.Rectangle).Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                }
                else
                {
                    (this.pager.Children[i] as System.Windows.Shapes.Rectangle).Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(255 * 6 / 10, 255, 255, 255));
                }
            }
        }

        /// <summary>
        /// Space reserved for each arrow. It is subtracted twice wherever the viewport width is
        /// needed.
        /// </summary>
        private int arrowWidth = 30;

        private void tryScrollLeft_Click(object sender, RoutedEventArgs e)
        {
            double offset = scrollViewer.HorizontalOffset;
            // Moves back one viewport, clamping at zero.
            if (offset - (this.Width - 2 * arrowWidth) > 0)
            {
                scrollViewer.ScrollToHorizontalOffset(offset - (this.Width - 2 * arrowWidth));
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(0);
            }
        }

        private void tryScrollRight_Click(object sender, RoutedEventArgs e)
        {
            double offset = scrollViewer.HorizontalOffset;
            // Clamps so the last page lines up with the buttons' right edge.
            if (offset + (this.Width - 2 * arrowWidth) >= funcBtns.ActualWidth)
            {
                scrollViewer.ScrollToHorizontalOffset(funcBtns.ActualWidth - (this.Width - 2 * arrowWidth));
            }
            else
            {
                scrollViewer.ScrollToHorizontalOffset(offset + (this.Width - 2 * arrowWidth));
            }
        }

        public delechangeFunc changeFunc;
        public delegate void delechangeFunc(string funcName);
        private void funcButton_Click(object sender, RoutedEventArgs e)
        {
            if (changeFunc != null)
            {
                // The button's Tag, as a string, names the function. Nothing happens when no
                // callback is set.
                changeFunc(((ICImageButton)sender).Tag.ToString());
            }
        }
    }
}
