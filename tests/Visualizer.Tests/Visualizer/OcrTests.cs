// OCR of the text-to-speech window: TessdataManager provides the language data, then the calls of
// TextToSpeechWindow.OCRAction (a Window, which mono can't make) read a picture with English text through the
// Tesseract stand-in (Debian's libtesseract5 and tesseract-ocr-eng).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using com.dormetro.windows.Visualizer;
using Tesseract;
using Xunit;

namespace Visualizer.Tests
{
    public class OcrTests : IDisposable
    {
        private readonly string folder = Path.Combine(Path.GetTempPath(), "OcrTests-" + Guid.NewGuid().ToString("N"));

        public OcrTests()
        {
            Directory.CreateDirectory(folder);
        }

        public void Dispose()
        {
            Directory.Delete(folder, true);
            ProgramFolders.Clean(Environment.SpecialFolder.LocalApplicationData);
        }

        [Fact]
        public void RenderedEnglishTextIsReadBack()
        {
            Type tessdataManagerType = typeof(AppSettings).Assembly.GetType("com.dormetro.windows.Visualizer.TessdataManager");
            // The getter is patched before the manager is made, so the data folder falls under
            // ProgramFolders.Root; Dispose removes it.
            ProgramFolders.Redirect(tessdataManagerType.GetProperty("TessdataPath").GetGetMethod());
            object tessdataManager = Activator.CreateInstance(tessdataManagerType, true);
            string tessdataPath = (string)tessdataManagerType.GetProperty("TessdataPath").GetValue(null);

            // English comes with the program (<exe>/tessdata); another language would have to be downloaded first
            object[] english = { "eng", null };
            object[] french = { "fra", null };
            tessdataManagerType.GetMethod("CheckTessdataValid").Invoke(tessdataManager, english);
            tessdataManagerType.GetMethod("CheckTessdataValid").Invoke(tessdataManager, french);
            Assert.True((bool)english[1]);
            Assert.False((bool)french[1]);

            string picture = Path.Combine(folder, "page.png");
            using (Bitmap bitmap = new Bitmap(640, 120))
            using (Graphics g = Graphics.FromImage(bitmap))
            using (Font font = new Font(FontFamily.GenericSansSerif, 36, FontStyle.Bold, GraphicsUnit.Pixel))
            {
                g.Clear(Color.White);
                g.DrawString("HELLO VISUALIZER", font, Brushes.Black, 20, 35);
                bitmap.Save(picture, ImageFormat.Png);
            }

            // as OCRAction: the engine on the data folder, auto page segmentation with orientation, then the text
            using (TesseractEngine engine = new TesseractEngine(tessdataPath, "eng", EngineMode.Default))
            using (Pix pix = Pix.LoadFromFile(picture))
            {
                engine.DefaultPageSegMode = PageSegMode.AutoOsd;
                using (Page page = engine.Process(pix))
                {
                    // The orientation is not asserted; the call is kept because OCRAction makes it
                    // before reading the text.
                    page.DetectBestOrientation(out Orientation orientation, out float confidence);
                    // Contains rather than Equal, as GetText puts line ends around the recognised
                    // line.
                    Assert.Contains("HELLO VISUALIZER", page.GetText());
                }
            }
        }
    }
}
