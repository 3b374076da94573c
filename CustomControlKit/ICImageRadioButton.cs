using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Radio button that shows an image above its content; TypeTag holds the camera type it stands for.
    /// </summary>
    public class ICImageRadioButton : RadioButton
    {
        public static readonly DependencyProperty ImageProperty =
            DependencyProperty.Register("Image", typeof(ImageSource), typeof(ICImageRadioButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty TypeTagProperty =
            DependencyProperty.Register("TypeTag", typeof(object), typeof(ICImageRadioButton), new FrameworkPropertyMetadata(null));

        static ICImageRadioButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ICImageRadioButton), new FrameworkPropertyMetadata(typeof(ICImageRadioButton)));
        }

        public ImageSource Image
        {
            get { return (ImageSource)GetValue(ImageProperty); }
            set { SetValue(ImageProperty, value); }
        }

        public object TypeTag
        {
            get { return GetValue(TypeTagProperty); }
            set { SetValue(TypeTagProperty, value); }
        }
    }
}
