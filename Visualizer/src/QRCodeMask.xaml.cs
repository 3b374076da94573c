/*
 * Sizes the mask control to the given width and height, makes its centre cell square, then places
 * the text block relative to that cell.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.dormetro.windows.Visualizer
{
    public sealed partial class QRCodeMask : UserControl
    {
        public QRCodeMask()
        {
            InitializeComponent();
        }

        public void maskRefresh(double ww, double hh)
        {
            this.Width = ww;
            this.Height = hh;

            // The centre cell's side is a third of the shorter dimension. For example, 600 by 900
            // gives 200.
            if (this.Width < this.Height)
            {
                centerHeight.Height = centerWidth.Width = new GridLength(this.Width / 3);
            }
            else
            {
                centerHeight.Height = centerWidth.Width = new GridLength(this.Height / 3);
            }

            // The bottom margin is the centre width plus 50, so a 200 centre gives 250.
            textBlock.Margin = new Thickness(20, 0, 20, centerWidth.Width.Value+50);//因digital zoom不會有變化,我只會是判斷框在中間,所以width取一定值就可以了
        }
    }
}
