using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Button that shows an image above its content (menu and function buttons).
    /// </summary>
    public class ICImageButton : Button
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ICImageButton), new FrameworkPropertyMetadata(null));

        static ICImageButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ICImageButton), new FrameworkPropertyMetadata(typeof(ICImageButton)));
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }
    }
}
