/*
 * A pen picker where buttons step a slider that sets thickness, and clicking a colour ellipse
 * makes its fill the current colour and outlines it. Either change calls the changeColor callback,
 * if one is set, with the colour and the thickness cut to a whole number.
 */
using com.dormetro.windows.CustomControlKit;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace DalriRia
{
    /// <summary>
    /// PenSetting.xaml 的互動邏輯
    /// </summary>
    public sealed partial class PenSetting : UserControl
    {
        public delegate void dele_changeColor(Color color, int thickness);

        /// <summary>
        /// Starting colour until an ellipse is clicked; slider changes report it too.
        /// </summary>
        private Color curColor = Color.FromArgb(255, 225, 23, 28);
        public dele_changeColor changeColor;
        private SolidColorBrush usingBrushColor = new SolidColorBrush(Color.FromArgb(255, 94, 94, 94));
        private SolidColorBrush transparentBrushColor = new SolidColorBrush(Colors.Transparent);

        public PenSetting()
        {
            InitializeComponent();
        }

        private void penSizeSmallBtn_Click(object sender, RoutedEventArgs e)
        {
            // Truncates before stepping, so 3.7 becomes 2; the slider clamps results to its range.
            penSizeSlider.Value = (int)penSizeSlider.Value - 1;
        }

        private void penSizeBigBtn_Click(object sender, RoutedEventArgs e)
        {
            penSizeSlider.Value = (int)penSizeSlider.Value + 1;
        }

        private void penSizeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (changeColor != null)
            {
                changeColor((Color)curColor, (int)penSizeSlider.Value);
            }
        }

        /// <summary>
        /// Returns the raw double, unlike the truncated value passed to changeColor.
        /// </summary>
        public double getPenSize()
        {
            return penSizeSlider.Value;
        }

        public Color getPenColor()
        {
            return curColor;
        }

        private void Ellipse_PointerPressed(object sender, MouseButtonEventArgs e)
        {
            // The clicked ellipse's Fill must be a SolidColorBrush or this cast throws.
            SolidColorBrush colorB = (SolidColorBrush)((Ellipse)sender).Fill;
            curColor = (Color)colorB.Color;
            // Clears every outline first so only the clicked ellipse stays highlighted; each child
            // must be an Ellipse.
            foreach (UIElement item in allColorContainer.Children)
            {
                (item as Ellipse).Stroke = transparentBrushColor;
            }
            (sender as Ellipse).Stroke = (Brush)usingBrushColor;

            if (changeColor != null)
            {
                changeColor((Color)curColor, (int)penSizeSlider.Value);
            }
        }
    }
}
