namespace com.dormetro.windows.ImageKit
{
    using System;
    using ExifLibrary;

    /// <summary>
    /// Image修改Exif.
    /// </summary>
    public class ICImageExif
    {
        /// <summary>
        /// Writes the exif.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <param name="manufacturer">The manufacturer.</param>
        /// <param name="deviceName">Name of the device.</param>
        /// <param name="time">The time.</param>
        public static void WriteExif(string filePath, string manufacturer, string deviceName, DateTime time)
        {
            // Reads the file and then saves back to the same path, so the original tags are
            // overwritten in place.
            ImageFile file = ImageFile.FromFile(filePath);
            file.Properties.Set(ExifTag.Make, manufacturer);
            file.Properties.Set(ExifTag.Model, deviceName);
            // EXIF DateTime uses colons in the date part and a 24-hour clock, for example
            // "yyyy:MM:dd HH:mm:ss".
            file.Properties.Set(ExifTag.DateTime, time.ToString("yyyy:MM:dd HH:mm:ss"));
            file.Save(filePath);
        }
    }
}
