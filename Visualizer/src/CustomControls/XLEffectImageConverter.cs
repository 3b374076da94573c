/*
 * Returns the pen-colour image path for either pen state and null for every other function icon
 * type. It builds the pack URI the same way as the other icon converters in this folder and is
 * one-way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using com.dormetro.windows.CustomControlKit;
namespace com.dormetro.windows.Visualizer.CustomControls
{
    public class XLEffectImageConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var folderPath = "/Visualizer;component/Assets/Impaired/";
            // Case-insensitive parse, so an unknown name throws ArgumentException and a null value
            // throws on ToString.
            ICFunctionIconMode.FunctionIconType type = (ICFunctionIconMode.FunctionIconType)Enum.Parse(typeof(ICFunctionIconMode.FunctionIconType), value.ToString(), true);
            switch (type)
            {
                case ICFunctionIconMode.FunctionIconType.PEN:
                case ICFunctionIconMode.FunctionIconType.PEN_ON:
                    // Both pen states resolve to
                    // "/Visualizer;component/Assets/Impaired/pen_color.png".
                    folderPath += string.Format("{0}.png", "pen_color");
                    break;
                default:
                    // Null leaves the effect image unset for any type other than the pen states.
                    return null;
            }
            return folderPath;
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("Two way conversion is not supported.");
        }
        #endregion IValueConverter Members
    }
}
