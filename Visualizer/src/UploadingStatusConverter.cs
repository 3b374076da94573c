/*
 * One-way WPF converter that turns an upload item's Status into display text from the
 * application's resources; Started and InProgress share the uploading text, while Cancelled,
 * Completed and Failed each have their own resource.
 */
using System;
using System.Windows.Data;

namespace com.dormetro.windows.Visualizer
{
    public class UploadingStatusConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast throws when value is null or not this enum, so the binding must
            // supply the status itself; any other enum value gets fixed fallback text.
            var status = (UploadTaskItem.Status)value;
            switch (status)
            {
                case UploadTaskItem.Status.Started:
                case UploadTaskItem.Status.InProgress:
                    return System.Windows.Application.Current.Resources["lang_BRIVERIA_Uploading"].ToString();

                case UploadTaskItem.Status.Cancelled:
                    return System.Windows.Application.Current.Resources["lang_Cancel"].ToString();

                case UploadTaskItem.Status.Completed:
                    return System.Windows.Application.Current.Resources["lang_BRIVERIA_Completed"].ToString();

                case UploadTaskItem.Status.Failed:
                    return System.Windows.Application.Current.Resources["lang_BRIVERIA_Failed"].ToString();

                default:
                    return "Unknow";
            }
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Throws, so bindings that use this converter must be one-way.
            throw new NotImplementedException();
        }
    }

    
}
