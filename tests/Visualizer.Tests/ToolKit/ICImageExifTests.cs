using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using com.dormetro.windows.ImageKit;
using Xunit;

namespace Visualizer.Tests.ToolKit
{
    public class ICImageExifTests
    {
        private static string Text(Image image, int id)
        {
            // EXIF ASCII values end in NUL, which is trimmed off before comparing.
            return Encoding.UTF8.GetString(image.GetPropertyItem(id).Value).TrimEnd('\0');
        }

        [Fact]
        public void WriteExifStoresMakeModelAndDateTimeInTheJpeg()
        {
            string path = Path.Combine(Path.GetTempPath(), "ICImageExif." + Guid.NewGuid() + ".jpg");
            try
            {
                using (Bitmap bitmap = new Bitmap(40, 30))
                {
                    using (Graphics g = Graphics.FromImage(bitmap))
                    {
                        g.Clear(Color.Blue);
                    }

                    bitmap.Save(path, ImageFormat.Jpeg);
                }

                ICImageExif.WriteExif(path, "DORMETRO", "VZ-R", new DateTime(2024, 1, 2, 3, 4, 5));
                // The second write must replace the first, not add to it.
                ICImageExif.WriteExif(path, "DORMETRO", "VZ-X", new DateTime(2025, 12, 31, 23, 59, 58));

                using (Bitmap image = new Bitmap(path))
                {
                    Assert.Equal(new Size(40, 30), image.Size);
                    // The picture itself survives the EXIF rewrite.
                    Assert.True(image.GetPixel(20, 15).B > 200);
                    // 0x010F is Make, 0x0110 Model and 0x0132 DateTime.
                    Assert.Equal("DORMETRO", Text(image, 0x010F));
                    Assert.Equal("VZ-X", Text(image, 0x0110));

                    // EXIF DateTime is "YYYY:MM:DD HH:MM:SS".
                    Assert.Equal("2025:12:31 23:59:58", Text(image, 0x0132));
                }
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
