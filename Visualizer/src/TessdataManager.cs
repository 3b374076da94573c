/*
 * Keeps Tesseract language data in a per-user folder and picks the OCR language: the default comes
 * from the current UI culture and falls back to "eng". An English data file bundled next to the
 * assembly is copied into that folder when the folder lacks one. When a requested language file is
 * missing, SetOCRLanguage records the language and the caller type, then starts DownloadTessdata.
 * That fetches "<lang>.zip" into the temp folder on a worker thread and reports progress through
 * DownloadProgressDelegateFunction. ExtractZip then unpacks it, sets OCRLanguage and calls
 * OcrActionDelegateFunction, while failures go to PostMessageDelegateFunction.
 */
using com.dormetro.windows.Visualizer.Properties;
using System;
using System.Collections;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;

namespace com.dormetro.windows.Visualizer
{
    class TessdataManager
    {
        public enum TessdataControlType
        {
            FunctionMode = 0,
            TextToSpeechWindow
        }
        /// <summary>
        /// Chooses the SaveIndex suffix for the temp zip name, so downloads started from the two
        /// caller types use different temp files.
        /// </summary>
        private TessdataControlType controlType;
        public delegate void PostMessageDelegate(string message);
        public delegate void DownloadProgressDelegate(int progressPercentage);
        public delegate void OcrAction();
        public PostMessageDelegate PostMessageDelegateFunction;
        public DownloadProgressDelegate DownloadProgressDelegateFunction;
        /// <summary>
        /// Read after each chunk is written and again in ExtractZip; SetOCRLanguage resets it to
        /// false before every download.
        /// </summary>
        public bool IsCancelDownload = false;

        private string ocrLanguage = string.Empty;
        /// <summary>
        /// Highest percentage already reported in the current download, so progress callbacks only
        /// ever move forward.
        /// </summary>
        double lastProgress;

        /// <summary>
        /// Invoked only after a download that was not cancelled has been extracted without error,
        /// on the download's worker thread.
        /// </summary>
        public OcrAction OcrActionDelegateFunction;

        /// <summary>
        /// Read each time it is used, so it always follows the current user's local application
        /// data folder.
        /// </summary>
        public static string TessdataPath
        {
            get {
                return System.IO.Path.Combine(Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), "DORMETRO.OCR\\tessdata");
            }
        }

        public string OCRLanguage
        {
            // Resolved lazily and cached: an empty value is re-derived on the next read, and any
            // other set value is returned as is.
            get
            {
                if (string.IsNullOrEmpty(ocrLanguage))
                {
                    // Runs first so that the "eng" fallback below has a file behind it whenever a
                    // bundled copy exists.
                    CoypEnglishTessdata();
                    com.dormetro.windows.StringConversionKit.ICLanguageFormatConversion.LanguageFormat(System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName, com.dormetro.windows.StringConversionKit.ICLanguageFormatConversion.LanguageFormatType.Tesseract, out string tessdataLanguage);
                    bool isValid;
                    CheckTessdataValid(tessdataLanguage, out isValid);
                    ocrLanguage = isValid ? tessdataLanguage : "eng";
                }
                return ocrLanguage;
            }
            set
            {
                ocrLanguage = value;
            }
        }

        private void CoypEnglishTessdata()
        {
            try
            {
                // Copies only when the per-user file is missing and the bundled file exists, so an
                // existing per-user copy is never overwritten.
                if (!File.Exists(System.IO.Path.Combine(TessdataPath, "eng.traineddata")) && File.Exists(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "tessdata", "eng.traineddata")))
                {
                    if (!Directory.Exists(TessdataPath))
                    {
                        Directory.CreateDirectory(TessdataPath);
                    }
                    File.Copy(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "tessdata", "eng.traineddata"), System.IO.Path.Combine(TessdataPath, "eng.traineddata"), true);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged, as thread id under key "0" and exception text under "1",
                // and only when logging is supported; the caller sees no exception.
                if (com.dormetro.windows.LogKit.ICLog.IsSupportedLog == true)
                {
                    System.Collections.Hashtable inputData = new System.Collections.Hashtable() { { "0", System.Threading.Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } };
                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("Logger", this, inputData);
                }
            }
        }

        /// <summary>
        /// When the file is missing, isValid stays false and the download runs asynchronously,
        /// because DownloadTessdata is async void and returns at its first await. The outcome
        /// arrives later through the delegates.
        /// </summary>
        public void SetOCRLanguage(string ocrLanguage, TessdataControlType type, out bool isValid)
        {
            CheckTessdataValid(ocrLanguage, out isValid);
            if (isValid)
            {
                this.OCRLanguage = ocrLanguage;
            }
            else
            {
                IsCancelDownload = false;
                lastProgress = 0;
                controlType = type;
                // Set before DownloadTessdata because DownloadURL, SaveIndex and ExtractZip all
                // read these fields.
                downloadOCRLanguage = ocrLanguage;
                DownloadTessdata();
            }
        }

        private string downloadOCRLanguage = string.Empty;
        // where <lang>.zip is downloaded from: the OCRDataURL setting of the program's .config, else this machine
        public static string OCRDataURL => System.Configuration.ConfigurationManager.AppSettings["OCRDataURL"] ?? "http://127.0.0.1/software/downloads/ocr/";
        /// <summary>
        /// Plain concatenation, so OCRDataURL must end with '/'; for "fra" the result is OCRDataURL
        /// + "fra.zip".
        /// </summary>
        private string DownloadURL
        {
            get
            {
                return OCRDataURL + downloadOCRLanguage + ".zip";
            }
        }

        /// <summary>
        /// Any exception leaves isValid false; for "eng" the bundled copy is tried first so English
        /// is found even before it has been installed.
        /// </summary>
        public void CheckTessdataValid(string language, out bool isValid)
        {
            isValid = false;
            try
            {
                if (language == "eng")
                {
                    CoypEnglishTessdata();
                }
                isValid = File.Exists(System.IO.Path.Combine(TessdataPath, language + ".traineddata"));
            }
            catch (Exception ex)
            {
                if (com.dormetro.windows.LogKit.ICLog.IsSupportedLog == true)
                {
                    System.Collections.Hashtable inputData = new System.Collections.Hashtable() { { "0", System.Threading.Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } };
                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("Logger", this, inputData);
                }
            }
        }

        /// <summary>
        /// Any other control type yields an empty string, and DownloadTessdata then posts Failed
        /// without downloading.
        /// </summary>
        private string SaveIndex
        {
            get
            {
                string result = string.Empty;
                switch (controlType)
                {
                    case TessdataControlType.FunctionMode:
                        result = "0."; break;
                    case TessdataControlType.TextToSpeechWindow:
                        result = "1."; break;
                }
                return result;
            }
        }

        public async void DownloadTessdata()
        {
            // CheckURLExist sends its probe synchronously on the caller's thread and can block for
            // up to its 15 second timeout.
            if (CheckURLExist(DownloadURL) && !string.IsNullOrEmpty(SaveIndex))
            {
                // For a URL ending in "fra.zip" with FunctionMode, these steps give "fra0.zip" in
                // the temp folder; ExtractZip recomputes the same name and must stay in step.
                string filePath = DownloadURL.Split('/').Last();
                filePath = filePath.Split('.').First() + SaveIndex + filePath.Split('.').Last();
                string savePath = System.IO.Path.GetTempPath() + filePath;

                try
                {
                    DirectoryInfo dir = Directory.GetParent(savePath);
                    if (!dir.Exists)
                    {
                        dir.Create();
                    }
                }
                catch
                {
                    PostMessageDelegateFunction?.Invoke(com.dormetro.windows.Visualizer.Properties.Resources.Failed);
                    return;
                }
                try
                {
                    lastProgress = 0;
                    // All progress and completion callbacks below run on this worker thread, so UI
                    // handlers have to marshal to their own thread.
                    await Task.Run(() =>
                    {
                        var httpReq = (HttpWebRequest)WebRequest.Create(DownloadURL);
                        var httpRes = (HttpWebResponse)httpReq.GetResponse();

                        // Any other status ends the task without extracting and without posting a
                        // message.
                        if (httpRes.StatusCode == HttpStatusCode.OK)
                        {
                            double fileSize = (int)(httpRes.ContentLength);
                            double bytesProcessed = 0;
                            Stream readStream = httpRes.GetResponseStream();
                            byte[] bytes = new byte[8192];

                            FileStream writeStream = new FileStream(savePath, FileMode.Create, FileAccess.Write);

                            int bytesRead = 0;
                            do {
                                bytesRead = readStream.Read(bytes, 0, bytes.Length);

                                bytesProcessed += bytesRead;
                                // For example, 8192 of 81920 bytes gives 10; the final zero-byte
                                // read repeats the last value, which PostProgressValue ignores.
                                double progressPercentage = bytesProcessed / fileSize * 100;
                                PostProgressValue(progressPercentage);

                                if (bytesRead > 0)
                                {
                                    writeStream.Write(bytes, 0, bytesRead);
                                }
                            } while (bytesRead > 0 && IsCancelDownload == false);

                            // The file is closed before ExtractZip so the archive can be opened
                            // and then deleted.
                            writeStream.Close();
                            writeStream?.Dispose();
                            writeStream = null;

                            httpRes.Close();

                            // Called even after cancellation; ExtractZip then only deletes the
                            // partial file.
                            ExtractZip();
                        }
                    });
                }
                catch (Exception)
                {
                    PostMessageDelegateFunction?.Invoke(com.dormetro.windows.Visualizer.Properties.Resources.Failed);
                }
            }
            else
            {
                PostMessageDelegateFunction?.Invoke(com.dormetro.windows.Visualizer.Properties.Resources.Failed);
            }
        }

        /// <summary>
        /// Sends a request with the default method and closes the response unread. Any exception,
        /// including timeouts and error statuses, counts as not existing, and so does a null or
        /// empty url.
        /// </summary>
        private static bool CheckURLExist(string url)
        {
            if (!string.IsNullOrEmpty(url))
            {
                var request = WebRequest.Create(url);
                request.Timeout = 15000;
                try
                {
                    request.GetResponse().Close();
                }
                catch (Exception)
                {
                    return false;
                }
                return true;
            }
            return false;
        }

        private void PostProgressValue(double value)
        {
            // Forwards only increases, truncated to int, so 10.7 is reported as 10; the zero check
            // lets the first report through.
            if (lastProgress == 0 || lastProgress < value)
            {
                DownloadProgressDelegateFunction?.Invoke((int)value);
                lastProgress = value;
            }
        }

        private void ExtractZip()
        {
            string filePath = DownloadURL.Split('/').Last();
            filePath = filePath.Split('.').First() + SaveIndex + filePath.Split('.').Last();
            string savePath = System.IO.Path.GetTempPath() + filePath;
            try
            {
                if (!IsCancelDownload)
                {
                    if (!Directory.Exists(TessdataPath))
                    {
                        Directory.CreateDirectory(TessdataPath);
                    }
                    // Extraction is skipped when the language file already exists, because
                    // extracting over existing files would throw.
                    if (!File.Exists(System.IO.Path.Combine(TessdataPath, downloadOCRLanguage + ".traineddata")))
                    {
                        ZipFile.ExtractToDirectory(savePath, TessdataPath);
                    }
                    OCRLanguage = downloadOCRLanguage;
                    OcrActionDelegateFunction?.Invoke();
                }

                // Deletes the temp zip on both the cancelled path and the success path.
                File.Delete(savePath);
            }
            catch (Exception ex)
            {
                if (com.dormetro.windows.LogKit.ICLog.IsSupportedLog == true)
                {
                    System.Collections.Hashtable inputData = new System.Collections.Hashtable() { { "0", System.Threading.Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } };
                    com.dormetro.windows.ToolKit.NSNotificationCenter.defaultCenter.postNotification("Logger", this, inputData);
                }
                PostMessageDelegateFunction?.Invoke(com.dormetro.windows.Visualizer.Properties.Resources.Failed);
            }
        }
    }
}
