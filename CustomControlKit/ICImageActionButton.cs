using System.Windows;

namespace com.dormetro.windows.CustomControlKit
{
    /// <summary>
    /// Image button with an "on" state (IsAction) for functions that stay switched on.
    /// </summary>
    public class ICImageActionButton : ICImageButton
    {
        public static readonly DependencyProperty IsActionProperty =
            DependencyProperty.Register("IsAction", typeof(bool), typeof(ICImageActionButton), new FrameworkPropertyMetadata(false));

        static ICImageActionButton()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(ICImageActionButton), new FrameworkPropertyMetadata(typeof(ICImageActionButton)));
        }

        public bool IsAction
        {
            get { return (bool)GetValue(IsActionProperty); }
            set { SetValue(IsActionProperty, value); }
        }
    }
}
