/*
 * Scales a bound size down to a quarter, for a picture-in-picture view; one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
namespace com.dormetro.windows.Visualizer.CustomControls
{
    public class VIPIPScreenSizeConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // For example, 1920 becomes 480.0; a null value converts to 0.
            return System.Convert.ToDouble(value) * 0.25;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }

        #endregion
    }
}
