/*
 * Lets the user pick an image and a language, runs Tesseract OCR on it in a background thread,
 * shows the recognized text in a rich text box, and reads that text aloud with System.Speech while
 * highlighting each spoken word. Import and language changes go through PrepareOCR, which starts a
 * thread that calls OCRAction and CheckParagraph and then hands the text back to the UI thread for
 * PrintOCRResult. Play and pause go through SetSpeechOCRStatus, which normalizes the caret and
 * lets SetSpeakWordRange speak from the word at the caret. The startSpeakIndex field is shared
 * between SetSpeakWordRange and SpeechSynthesizer_SpeakProgress so that progress offsets can be
 * mapped back into the document. lastMoveCount carries the scroll state across AutoMoveScrollBar
 * calls. The text can also be exported to a WAV file with the same voice and rate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Timers;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Interop;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Speech.Synthesis;
using System.Speech.Recognition;
using System.Resources;

using com.dormetro.windows.ToolKit;
using com.dormetro.windows.ImageKit;
using com.dormetro.windows.StringConversionKit;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.LogKit;

namespace com.dormetro.windows.Visualizer
{
    public partial class TextToSpeechWindow : System.Windows.Window
    {
        /// <summary>
        /// Created on the first language selection; its three delegates call back into
        /// ReceiveOCRDataControllerMessage, ReceiveOCRDownloadProgress and OcrAction on this
        /// window.
        /// </summary>
        private TessdataManager tessdataManager = null;
        /// <summary>
        /// Worker thread that runs OCRAction_2 for one OCR job; a new thread is built for each
        /// PrepareOCR call.
        /// </summary>
        private System.Threading.Thread ocrThread;
        /// <summary>
        /// Synthesizer used for playback. The rate slider sets its Rate and CheckVoiceSupported
        /// sets its voice, and SaveWaveFile copies both when exporting.
        /// </summary>
        private SpeechSynthesizer speechSynthesizer = new SpeechSynthesizer();
        /// <summary>
        /// Separate synthesizer built for each export so writing a file does not redirect the
        /// playback output.
        /// </summary>
        private SpeechSynthesizer saveAudio;
        /// <summary>
        /// Character offset in the full document text where the current SpeakAsync string begins.
        /// SpeakProgress adds it to e.CharacterPosition: speaking from offset 6, a word reported at
        /// position 0 is highlighted from character 6.
        /// </summary>
        private int startSpeakIndex;
        /// <summary>
        /// Number of 3-line steps the text box is scrolled down; the vertical offset is
        /// lastMoveCount * 3 * LineHeight. It is reset to 0 whenever the view scrolls home.
        /// </summary>
        private int lastMoveCount;
        /// <summary>
        /// Read by AutoMoveScrollBar to decide whether the first scroll step is computed from the
        /// caret line rather than added one at a time.
        /// </summary>
        private bool isManualSetPoint = false;
        /// <summary>
        /// Last image passed to PrepareOCR, kept so that a language change or the manager's
        /// OcrAction callback can rerun OCR on it.
        /// </summary>
        private string sourceImagePath = string.Empty;
        /// <summary>
        /// Range of the word highlighted for the latest SpeakProgress event.
        /// </summary>
        private TextRange heighlightTextRange;
        public TextToSpeechWindow()
        {
            InitializeComponent();
        }
        void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // Opens the link's absolute URI through the shell; marking the event handled keeps WPF
            // from also navigating.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }
        void SpeechRateSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider value is truncated to an int and used directly as the synthesizer rate,
            // so 0 is the normal speed.
            speechSynthesizer.Rate = (int)e.NewValue;
            // Each rate button is shown as active when the rate lies on its side of zero.
            IncreaseRateButton.IsAction = (e.NewValue > 0) ? true : false;
            ReduceRateButton.IsAction = (e.NewValue < 0) ? true : false;
            // While speaking, the Play handler toggles playback off, which cancels the current
            // speech; the new rate applies when Play is pressed again.
            if (speechSynthesizer.State == SynthesizerState.Speaking)
            {
                PlayButton_Click(null, null);
            }
        }
        void ReduceRateButton_Click(object sender,RoutedEventArgs e)
        {
            // One handler serves both buttons: it moves the slider by one tick, and the slider's
            // ValueChanged then updates the synthesizer.
            if (sender == ReduceRateButton)
            {
                SpeechRateSlider.Value -= SpeechRateSlider.TickFrequency;
            }
            else if (sender == IncreaseRateButton)
            {
                SpeechRateSlider.Value += SpeechRateSlider.TickFrequency;
            }
        }
        void MinimizeButton_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }
        void LanguageComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Acts only when an item was actually selected, not when the selection was cleared.
            if (e.AddedItems != null && e.AddedItems.Count > 0)
            {
                if (tessdataManager == null)
                {
                    // The manager is created lazily and reused for every later language change.
                    tessdataManager = new TessdataManager()
                    {
                        PostMessageDelegateFunction = new TessdataManager.PostMessageDelegate(ReceiveOCRDataControllerMessage),
                        DownloadProgressDelegateFunction = new TessdataManager.DownloadProgressDelegate(this.ReceiveOCRDownloadProgress),
                        OcrActionDelegateFunction = new TessdataManager.OcrAction(this.OcrAction)
                    };
                }
                string language = string.Empty;
                // The item's Tag holds the language code, such as "eng" or "chi_tra", that the
                // rest of the window compares against.
                language = (LanguageComboBox.SelectedItem as ComboBoxItem).Tag.ToString();
                bool downloadChangeLanguage;
                // The manager reports through the out flag whether this change needs OCR to run
                // again.
                tessdataManager.SetOCRLanguage(language, TessdataManager.TessdataControlType.TextToSpeechWindow, out downloadChangeLanguage);
                // OCR is rerun only if the flag is set and an image has been imported before.
                if (downloadChangeLanguage && !string.IsNullOrEmpty(sourceImagePath))
                {
                    PrepareOCR((LanguageComboBox.SelectedItem as ComboBoxItem).Tag.ToString(), sourceImagePath);
                }
                // Voice selection runs for every language change, even when no image is loaded.
                CheckVoiceSupported((LanguageComboBox.SelectedItem as ComboBoxItem).Tag.ToString());
            }
        }
        public void PrepareOCR(string language, string imagePath)
        {
            // ContentGrid is disabled while an OCR job runs and is re-enabled in OCRAction_2, so a
            // call made during a running job is ignored.
            if (!string.IsNullOrEmpty(language) && !string.IsNullOrEmpty(imagePath) && ContentGrid.IsEnabled)
            {
                sourceImagePath = imagePath;
                // Setting a different SelectedIndex raises LanguageComboBox_SelectionChanged,
                // which also updates the voice for this language.
                RefreshLanguageSelection(language);
                // The Bitmap is disposed right after conversion, so the preview uses the converted
                // BitmapSource and not the GDI+ bitmap.
                using (Bitmap decodeBitmap = new Bitmap(imagePath)) DecodeImage.Source = ICImageConversion.BitmapToBitmapSource(decodeBitmap);

                LoadingAnimationGrid.Visibility = Visibility.Visible;
                // Because the overlay was just made visible, this disables the content grid until
                // the worker finishes.
                ContentGrid.IsEnabled = (LoadingAnimationGrid.Visibility == Visibility.Visible) ? false : true;
                
                ParameterizedThreadStart ocrThreadStart = new ParameterizedThreadStart(OCRAction_2);
                ocrThread = new System.Threading.Thread(ocrThreadStart);

                // A background thread does not keep the process alive if the window closes while
                // OCR is still running.
                ocrThread.IsBackground = true;
                string convertLanguage = string.Empty;
                string ocrlanguageStr = language;
                convertLanguage = ocrlanguageStr;
                // ParameterizedThreadStart passes a single object, so the path and language travel
                // in a Hashtable under the "Path" and "Language" keys that OCRAction_2 reads.
                Hashtable hashtable = new Hashtable()
                {
                    {"Path",imagePath},
                    {"Language",convertLanguage}
                };
                if (!ocrThread.IsAlive) ocrThread.Start(hashtable);
                    
            }
        }
        public void RefreshLanguageSelection(string language)
        {
            // Selects the first item whose Tag matches the code; if none matches, the current
            // selection stays.
            for (int i = 0; i < LanguageComboBox.Items.Count; i++)
            {
                if ((LanguageComboBox.Items[i] as ComboBoxItem).Tag.ToString() == language)
                {
                    LanguageComboBox.SelectedIndex = i;
                    break;
                }
            }
        }
        void CheckVoiceSupported(string language)
        {
            bool voiceSupported = false;
            string langBCP47 = string.Empty;

            // Converts the window's language code into the form that is compared below with the
            // language part of each voice's culture name.
            ICLanguageFormatConversion.LanguageFormat(language, ICLanguageFormatConversion.LanguageFormatType.ISO639_2, out langBCP47);
            InstalledVoice installVoice = null;

            if (speechSynthesizer.GetInstalledVoices().Count > 0)
            {
                for (int x = 0; x < speechSynthesizer.GetInstalledVoices().Count; x++)
                {
                    // A voice matches when the part of its culture name before the first '-'
                    // equals the converted code, so "en-US" and "en-GB" both match "en". The first
                    // match wins.
                    if (speechSynthesizer.GetInstalledVoices()[x].VoiceInfo.Culture.ToString().Split('-').First() == langBCP47)
                    {
                        installVoice = speechSynthesizer.GetInstalledVoices()[x];
                        voiceSupported = true;
                        break;
                    }
                    else if (speechSynthesizer.GetInstalledVoices()[x].VoiceInfo.Culture.ToString().Split('-').First() == "zh" && speechSynthesizer.GetInstalledVoices()[x].VoiceInfo.Culture.ToString() == langBCP47)
                    {
                        installVoice = speechSynthesizer.GetInstalledVoices()[x];
                        voiceSupported = true;
                        break;
                    }
                }
            }

            List<VoiceInfo> femaleVoiceInfos = new List<VoiceInfo>();
            List<VoiceInfo> maleVoiceInfos = new List<VoiceInfo>();
            if (voiceSupported && installVoice != null)
            {
                // With only one voice for the culture, that voice is selected directly in the else
                // branch below.
                if(speechSynthesizer.GetInstalledVoices(installVoice.VoiceInfo.Culture).Count > 1)
                {
                    // Collects every installed voice with exactly the same culture name, split by
                    // gender; voices of neutral gender are left out of both lists.
                    foreach(InstalledVoice voice in speechSynthesizer.GetInstalledVoices())
                    {
                        
                        if(voice.VoiceInfo.Culture.ToString() == installVoice.VoiceInfo.Culture.ToString())
                        {
                            if(voice.VoiceInfo.Gender == VoiceGender.Female)
                            {
                                femaleVoiceInfos.Add(voice.VoiceInfo);
                            }
                            else if(voice.VoiceInfo.Gender == VoiceGender.Male)
                            {
                                maleVoiceInfos.Add(voice.VoiceInfo);
                            }
                        }
                    }

                    // Female voices are preferred. For "eng", a voice whose Id contains the given
                    // token is chosen first, and otherwise the first female voice in the list. If
                    // no voice is female or male, the previous voice stays selected.
                    if(femaleVoiceInfos.Count > 0)
                    {
                        bool isSetDavid = false;
                        if(language == "eng")
                        {
                            foreach(VoiceInfo info in femaleVoiceInfos)
                            {
                                if(info.Id.Contains("TTS_MS_EN-US_ZIRA"))
                                {
                                    isSetDavid = true;
                                    speechSynthesizer.SelectVoice(info.Name);
                                    break;
                                }
                            }
                            if(!isSetDavid)
                            {
                                speechSynthesizer.SelectVoice(femaleVoiceInfos[0].Name);
                            }
                        }
                        else
                        {
                            speechSynthesizer.SelectVoice(femaleVoiceInfos[0].Name);
                        }
                    }
                    else if(maleVoiceInfos.Count > 0)
                    {
                        bool isSetDavid = false;
                        if(language == "eng")
                        {
                            foreach(VoiceInfo info in maleVoiceInfos)
                            {
                                if(info.Id.Contains("TTS_MS_EN-US_DAVID"))
                                {
                                    isSetDavid = true;
                                    speechSynthesizer.SelectVoice(info.Name);
                                    break;
                                }
                            }
                            if(!isSetDavid)
                            {
                                speechSynthesizer.SelectVoice(maleVoiceInfos[0].Name);
                            }
                        }
                        else
                        {
                            speechSynthesizer.SelectVoice(maleVoiceInfos[0].Name);
                        }
                    }
                   
                }
                else
                {
                    speechSynthesizer.SelectVoice(installVoice.VoiceInfo.Name);
                }
                // Removing the handlers before adding them keeps one subscription each, however
                // often the language changes.
                speechSynthesizer.SpeakProgress -= new EventHandler<SpeakProgressEventArgs>(SpeechSynthesizer_SpeakProgress);
                speechSynthesizer.SpeakCompleted -= new EventHandler<SpeakCompletedEventArgs>(SpeechSynthesizer_SpeakCompleted);
                speechSynthesizer.SpeakProgress += new EventHandler<SpeakProgressEventArgs>(SpeechSynthesizer_SpeakProgress);
                speechSynthesizer.SpeakCompleted += new EventHandler<SpeakCompletedEventArgs>(SpeechSynthesizer_SpeakCompleted);
            }
            SpeechRateStackPanel.Visibility = Visibility.Visible;
            // The tip is shown when no installed voice matches the language; the rate panel is
            // shown either way.
            VoiceTip.Visibility = voiceSupported ? Visibility.Collapsed : Visibility.Visible;
        }
        void ReceiveOCRDataControllerMessage(string message)
        {

        }
        private void ReceiveOCRDownloadProgress(int progress)
        {
            
        }
        private void OcrAction()
        {
            // The manager may call this from another thread, so OCR is restarted through the
            // dispatcher with the current selection and the stored image.
            this.Dispatcher.InvokeAsync(() => PrepareOCR((LanguageComboBox.SelectedItem as ComboBoxItem).Tag.ToString(), sourceImagePath));
        }
        void ImportButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog imageFileDialog = new System.Windows.Forms.OpenFileDialog();
            imageFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            // Only JPG and PNG files are offered; on OK, OCR runs with the language currently
            // selected in the combo box.
            imageFileDialog.Filter = "Image Files(*.JPG;*.PNG)|*.JPG;*.PNG";
            if (imageFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = imageFileDialog.FileName;
                PrepareOCR((LanguageComboBox.SelectedItem as ComboBoxItem).Tag.ToString(), filePath);
            }
        }
         void ExprotButton_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog wavFileDialog = new System.Windows.Forms.SaveFileDialog();
            wavFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
            wavFileDialog.AddExtension = true;
            wavFileDialog.Filter = "WAV files(*.wav)|*.wav";
            if (wavFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string filePath = wavFileDialog.FileName;
                // The chosen path is passed to SaveWaveFile, which writes the whole text as
                // speech.
                SaveWaveFile(filePath);
            }
        }
        private void SaveWaveFile(string path)
        {
            try
            {
                // A new synthesizer is used for each export, with the playback rate copied over so
                // both sound the same.
                saveAudio = new SpeechSynthesizer();
                saveAudio.SetOutputToWaveFile(path);
                saveAudio.Rate = speechSynthesizer.Rate;
                PromptBuilder promptBulder = new PromptBuilder();
                // The voice is applied through the prompt rather than SelectVoice, by name, so the
                // file uses the voice currently selected for playback.
                promptBulder.StartVoice(speechSynthesizer.Voice.Name);
                // The whole document is exported, from start to end, whatever the caret position.
                TextRange curText = new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd);
                promptBulder.AppendText(curText.Text);
                promptBulder.EndVoice();
                // Speak is synchronous, so the UI thread waits until the file is fully written.
                // Disposing the synthesizer afterwards releases the wave file.
                saveAudio.Speak(new Prompt(promptBulder));
                saveAudio.Dispose();
            }
            catch (Exception ex)
            {
                // Failures are only reported as a "Logger" notification holding the thread id and
                // the exception text, and only when logging is supported.
                if (ICLog.IsSupportedLog)
                {
                    Hashtable hashtable = new Hashtable() { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", ex.ToString() } };
                    NSNotificationCenter.defaultCenter.postNotification("Logger", this, hashtable);
                }
            }
        }
         private void OCRAction_2(Object data)
         {
             if(data != null)
             {
                 string ocrResult = string.Empty;
                 // OCR runs here on the worker thread; ocrResult stays empty when nothing usable
                 // was recognized.
                 OCRAction(((Hashtable)data)["Path"].ToString(), TessdataManager.TessdataPath, ((Hashtable)data)["Language"].ToString(), out ocrResult);

                 // Control updates must happen on the UI thread, so the result is handed back
                 // through the dispatcher.
                 this.ContentGrid.Dispatcher.InvokeAsync(() =>
                     {
                         // Hebrew text is laid out right to left. An empty result shows the
                         // left-to-right tip text instead.
                         OCRResultRichTextBox.FlowDirection = (((Hashtable)data)["Language"].ToString() == "heb" && !string.IsNullOrEmpty(ocrResult)) ? System.Windows.FlowDirection.RightToLeft : System.Windows.FlowDirection.LeftToRight;

                         LoadingAnimationGrid.Visibility = Visibility.Collapsed;
                         ContentGrid.IsEnabled = (LoadingAnimationGrid.Visibility == Visibility.Visible) ? false : true;
                         // The font-size buttons are enabled once the first result has arrived.
                         ReduceFontSizeButton.IsEnabled = EnlargeFontSizeButton.IsEnabled = true;
                         
                         PrintOCRResult(ocrResult);
                     });

             }
             
         }
        void PrintOCRResult(string data)
        {
            string valueStr = data;
            // An empty result is replaced by the localized "not recognized" text shown in red;
            // real text is shown in black.
            if(string.IsNullOrEmpty(valueStr))
            {
                valueStr = Application.Current.Resources["lang_TextNotRecognizedTip"].ToString();
                OCRResultRichTextBox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FFFF0000"));
                
            }
            else
            {
                OCRResultRichTextBox.Foreground = (SolidColorBrush)(new BrushConverter().ConvertFrom("#FF000000"));
            }

            // All earlier content is replaced by one paragraph holding a single run.
            OCRResultRichTextBox.Document.Blocks.Clear();
            OCRResultRichTextBox.Document.Blocks.Add(new Paragraph(new Run(valueStr)));
            OCRResultRichTextBox.CaretPosition = OCRResultRichTextBox.Document.ContentStart.DocumentStart;

            // \w matches one word character, and the loop stops after the first match. Only the
            // first letter or digit of the text is handled.
            Regex r = new Regex(@"\w",RegexOptions.Compiled | RegexOptions.IgnoreCase);
            TextRange trTarget = new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd);

            foreach(Match m in r.Matches(trTarget.Text))
            {
                // These are symbol offsets from ContentStart, which count element boundaries as
                // well as characters.
                TextPointer start = trTarget.Start.GetPositionAtOffset(m.Index, LogicalDirection.Forward);
                TextPointer end = trTarget.Start.GetPositionAtOffset(m.Index + 1, LogicalDirection.Backward);

                // Places the caret at the first word character so that Play starts speaking from
                // there.
                OCRResultRichTextBox.CaretPosition = end.GetNextContextPosition(LogicalDirection.Backward);

                TextRange tr = new TextRange(start, end);
                tr.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Yellow));
                break;
            }
           
        }
        void PlayButton_Click(object sender, RoutedEventArgs e)
        {
            SetSpeechOCRStatus();
        }
        void SetSpeechOCRStatus()
        {
            // The button's IsAction state is the playing flag: true while speaking, false while
            // paused or stopped.
            PlayButton.IsAction = !PlayButton.IsAction;
            if(PlayButton.IsAction)
            {
                PlayButton.ToolTip = Application.Current.Resources["lang_Pause"].ToString();
            }
            else
            {
                PlayButton.ToolTip = Application.Current.Resources["lang_Start"].ToString();
            }
            // Any speech in progress is cancelled on both play and pause; playing restarts from
            // the caret, not from an internal resume point.
            speechSynthesizer.SpeakAsyncCancelAll();
            if (PlayButton.IsAction)
            {
                // The caret is first normalized so that SetSpeakWordRange starts from an insertion
                // position.
                ReloadText();
                TextPointer curPosition = OCRResultRichTextBox.CaretPosition;
                SetSpeakWordRange(curPosition);
            }
        }
        void SetSpeakWordRange(TextPointer position)
        {
            // A caret whose next symbol is an element end, such as the end of the text, has
            // nothing left to speak. Playback is reset, and the view returns to the top.
            if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.ElementEnd)
            {
                PlayButton.IsAction = false;
                if (PlayButton.IsAction)
                {
                    PlayButton.ToolTip = Application.Current.Resources["lang_Pause"].ToString();
                }
                else
                {
                    PlayButton.ToolTip = Application.Current.Resources["lang_Start"].ToString();
                }
                OCRResultRichTextBox.ScrollToHome();
                lastMoveCount = 0;
                return;
            }

            // Walks backward one insertion position at a time until a position directly followed
            // by text is found that still has a word after it.
            while (position != null)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    TextRange trAll = new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd);
                    TextRange trPre = new TextRange(OCRResultRichTextBox.Document.ContentStart, position);
                    TextRange trPost = new TextRange(position, OCRResultRichTextBox.Document.ContentEnd);

                    // A token is a word with an inner apostrophe such as "don't", a plain word, or
                    // a single backslash or underscore.
                    Regex r = new Regex(@"\w+\'\w+|\w+|[\\_]", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                    Match m = r.Match(trPost.Text);

                    while (m.Success)
                    {
                        // Both lengths come from TextRange.Text, so they are counted the same way.
                        // With the text "Hello world" and the caret just after "Hello", trPre has
                        // 5 characters and the match in " world" is at index 1, so speech starts
                        // at 6 with "world".
                        startSpeakIndex = trPre.Text.Length + m.Index;
                        speechSynthesizer.SpeakAsync(trAll.Text.Substring(startSpeakIndex));
                        return;
                    }
                }

                position = position.GetNextInsertionPosition(LogicalDirection.Backward);
            }
        }
        void AutoMoveScrollBar(int moveDirection)
        {
            int moveDistance = Int32.MaxValue;
            int curLine;
            // Moving back by Int32.MaxValue lines stops at the first line and reports a negative
            // count of lines moved. Negating it gives the number of lines above the caret's line.
            OCRResultRichTextBox.Selection.Start.GetLineStartPosition(-moveDistance,out curLine);
            curLine = -curLine;
            // Number of whole lines that fit in the box, for example 10 when ActualHeight is 200
            // and LineHeight is 20.
            int viewLine = (int)(this.OCRResultRichTextBox.ActualHeight / OCRResultRichTextBox.Document.LineHeight);
            // A caret on the first screen scrolls the view home and resets the step count. The
            // test below still runs afterwards.
            if(curLine <= OCRResultRichTextBox.ActualHeight / OCRResultRichTextBox.Document.LineHeight)
            {
                OCRResultRichTextBox.ScrollToHome();
                lastMoveCount = 0;
            }
            //當光標移到第二屏時或是importImage直接是第二屏OK的情況
            if ((curLine - lastMoveCount * moveDirection * 3) * OCRResultRichTextBox.Document.LineHeight > OCRResultRichTextBox.ActualHeight - OCRResultRichTextBox.Document.LineHeight * 3)
            {
                if (lastMoveCount == 0 && isManualSetPoint == true)
                {
                    // Jumps straight to a step count from the caret line. For curLine 20 and
                    // viewLine 10, the integer result is (21 - 10 - 3) / 3 + 3 = 5, which scrolls
                    // 15 lines.
                    lastMoveCount = ((curLine + 1) - viewLine - 3) / 3 + 3;
                }
                else
                {
                    lastMoveCount += moveDirection;
                }
                OCRResultRichTextBox.ScrollToVerticalOffset((lastMoveCount) * 3 * OCRResultRichTextBox.Document.LineHeight);
            }
        }
        void Thumb_DragDelta(object sender, System.Windows.Controls.Primitives.DragDeltaEventArgs e)
        {
            double zrotation = e.HorizontalChange;
            double zrotation2 = e.VerticalChange;
            // The drag deltas of the thumb move the borderless window by the same amount.
            this.Left += zrotation;
            this.Top += zrotation2;
        }
        void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Speech is cancelled before closing so the synthesizer does not keep speaking after
            // the window is gone.
            if (speechSynthesizer.State == SynthesizerState.Speaking)
            {
                speechSynthesizer.SpeakAsyncCancelAll();
            }
            this.Close();
        }
        void FullScreenButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles between maximized and normal; any other state, such as minimized, becomes
            // maximized.
            if (this.WindowState == System.Windows.WindowState.Maximized)
            {
                this.WindowState = System.Windows.WindowState.Normal;
                return;
            }
            this.WindowState = System.Windows.WindowState.Maximized;
        }
        void EnlargeFontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Grows by 3 while below 100, so the size can end slightly above 100, for example 99
            // becoming 102.
            if (OCRResultRichTextBox.FontSize < 100)
            {
                OCRResultRichTextBox.FontSize += 3;
            }
        }
        void ReduceFontSizeButton_Click(object sender, RoutedEventArgs e)
        {
            // Shrinks by 3 while above 4, so the size can end below 4, for example 5 becoming 2.
            if (OCRResultRichTextBox.FontSize > 4)
            {
                OCRResultRichTextBox.FontSize -= 3;
            }
        }
        
        void ReloadText()
        {            
            // Converts the caret to a count of insertion steps from the document start and back
            // again. The caret then sits on the same-numbered insertion position, which
            // SetSpeakWordRange can walk from.
            int intPosition = GetIntPosition(this.OCRResultRichTextBox.CaretPosition);
            SetIntPosition(intPosition);
        }
        int GetIntPosition(TextPointer pointerPosition)
        {
            int intPosition = 0;
            // Counting starts at the document's ContentStart.
            TextPointer position = OCRResultRichTextBox.Document.ContentStart ??
                new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd).Start.GetPositionAtOffset(0, LogicalDirection.Forward);

            // The pointer must be one of the insertion positions reached by stepping forward from
            // the start, or the loop does not stop at it.
            while (position.CompareTo(pointerPosition) != 0)
            {
                intPosition++;

                position = position.GetNextInsertionPosition(LogicalDirection.Forward);
                
            }

            return intPosition;
        }
        void SetIntPosition(int intPosition)
        {
            TextPointer position = this.OCRResultRichTextBox.Document.ContentStart;

            // Steps forward intPosition times, so 0 leaves the caret at ContentStart.
            for (int i = 1; i <= intPosition; i++)
            {
                position = position.GetNextInsertionPosition(LogicalDirection.Forward);
            }

            OCRResultRichTextBox.CaretPosition = position;
        }
        /// <summary>
        /// the position a count of text characters after start: a highlight splits the run, and GetPositionAtOffset counts the run edges too
        /// </summary>
        TextPointer GetPositionAtCharacterOffset(TextPointer start, int characterOffset, LogicalDirection direction)
        {
            // Walks the document one context position at a time and counts only characters inside
            // text runs, skipping the element edges that GetPositionAtOffset would count.
            TextPointer position = start;
            while (position.GetPointerContext(LogicalDirection.Forward) != TextPointerContext.None)
            {
                if (position.GetPointerContext(LogicalDirection.Forward) == TextPointerContext.Text)
                {
                    // Example: with runs "Hello " and "world" and an offset of 7, the first run
                    // has 6 characters. The offset drops to 1, and the result is one character
                    // into "world".
                    int runLength = position.GetTextRunLength(LogicalDirection.Forward);
                    // An offset equal to the run length returns the end of that run; the direction
                    // chooses which side of the boundary the pointer leans to.
                    if (characterOffset <= runLength)
                    {
                        return position.GetPositionAtOffset(characterOffset, direction);
                    }
                    characterOffset -= runLength;
                }
                position = position.GetNextContextPosition(LogicalDirection.Forward);
            }
            // An offset past all text returns the position where nothing follows, the end of the
            // content.
            return position;
        }
        void SpeechSynthesizer_SpeakProgress(object sender, SpeakProgressEventArgs e)
        {
            // The handler touches controls, so its work is queued on the text box's dispatcher.
            this.OCRResultRichTextBox.Dispatcher.InvokeAsync(() =>
                {
                    // Progress that arrives after pausing is ignored, so no highlight reappears.
                    if (PlayButton.IsAction)
                    {
                        TextRange trAll = new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd);
                        // Clears the previous word's highlight before the next one is applied.
                        trAll.ApplyPropertyValue(TextElement.BackgroundProperty, null);
                        // The word's place in the document is the speaking start offset plus the
                        // offset within the spoken string. For startSpeakIndex 6,
                        // CharacterPosition 0 and "world", characters 6 to 11 are highlighted.
                        TextPointer start = GetPositionAtCharacterOffset(trAll.Start, e.CharacterPosition + startSpeakIndex, LogicalDirection.Forward);
                        TextPointer end = GetPositionAtCharacterOffset(trAll.Start, e.CharacterPosition + startSpeakIndex + e.Text.Length, LogicalDirection.Backward);
                        heighlightTextRange = new TextRange(start, end);
                        heighlightTextRange.ApplyPropertyValue(TextElement.BackgroundProperty, new SolidColorBrush(Colors.Yellow));
                        // Moving the caret to the spoken word lets a later pause and play resume
                        // from there, and lets AutoMoveScrollBar keep it in view.
                        OCRResultRichTextBox.CaretPosition = heighlightTextRange.End.GetNextInsertionPosition(LogicalDirection.Backward);
                        AutoMoveScrollBar(1);
                    }
                    
                });
            
        }
        void SpeechSynthesizer_SpeakCompleted(object sender, SpeakCompletedEventArgs e)
        {
            // While still marked as playing, reaching the end resets the highlight, caret,
            // controls and scroll position.
            if(PlayButton.IsAction)
            {
                TextRange trAll = new TextRange(OCRResultRichTextBox.Document.ContentStart, OCRResultRichTextBox.Document.ContentEnd);
                trAll.ApplyPropertyValue(TextElement.BackgroundProperty, null);
                OCRResultRichTextBox.CaretPosition = OCRResultRichTextBox.Document.ContentStart.DocumentStart;
                LanguageComboBox.IsEnabled = true;
                SpeechRateStackPanel.IsEnabled = true;
                OCRResultRichTextBox.ScrollToHome();
                lastMoveCount = 0;
            }
            // The button is always returned to the stopped state and its tooltip to Start.
            PlayButton.IsAction = false;
            PlayButton.ToolTip = Application.Current.Resources["lang_Start"].ToString();
        }
        
        /// <summary>
        /// The method has no await, so its whole body runs synchronously on the calling thread
        /// before it returns.
        /// </summary>
        private async Task downloadOCR_trainingData(string lang)
        {
            // The archive URL is the manager's base address followed by the language code and
            // ".zip".
            Uri _Uri = new Uri(TessdataManager.OCRDataURL + lang + ".zip");
            try
            {
                HttpWebRequest httpWebRequest = (HttpWebRequest)HttpWebRequest.Create(_Uri);
                HttpWebResponse httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                if (httpWebResponse.StatusCode == HttpStatusCode.OK)
                {
                    double length = (int)httpWebResponse.ContentLength, byteCount = 0;
                    Stream receiveStream = httpWebResponse.GetResponseStream();
                    // The response is copied to the file in chunks of up to 8192 bytes.
                    byte[] data = new byte[8192];
                    string savePath = TessdataManager.TessdataPath + "\\" + lang + ".zip";
                    FileStream fileStream = new FileStream(savePath, FileMode.Create, FileAccess.Write);
                    int bytesSize = 0;

                    do
                    {
                        // Read returns 0 at the end of the stream, which ends the loop.
                        bytesSize = receiveStream.Read(data, 0, data.Length);
                        byteCount += bytesSize;

                        double progress = byteCount / length;

                        
                        if (bytesSize > 0)
                            fileStream.Write(data, 0, bytesSize);
                    }
                    while (bytesSize > 0);

                    fileStream.Close();
                    fileStream.Dispose();
                    fileStream = null;
                    httpWebResponse.Close();


                    // Unpacks the archive into the tessdata folder, where OCRAction looks for the
                    // language file; ExtractToDirectory throws if a file it would create already
                    // exists.
                    ZipFile.ExtractToDirectory(savePath, TessdataManager.TessdataPath);
                }
            }
            catch (Exception e)
            {

            }
        }
        public void OCRAction(string sourcePath, string tessdataPath, string ocrLanguage, out string result)
        {
            result = string.Empty;
            string originalResult = string.Empty;
            // Expected file for the language, such as "eng.traineddata", inside the tessdata
            // folder.
            string ocrLanguagePath = string.Format(@"{0}\{1}.traineddata", tessdataPath, ocrLanguage);
            if (!File.Exists(ocrLanguagePath))
            {
                // With no await in the called method, the download and extraction finish before
                // the existence check below.
                downloadOCR_trainingData(ocrLanguage);
            }
            // OCR runs only if every input is non-empty and both the image and the language file
            // exist; otherwise the result stays empty.
            if (!string.IsNullOrEmpty(sourcePath) && !string.IsNullOrEmpty(tessdataPath) && !string.IsNullOrEmpty(ocrLanguage)
                && File.Exists(sourcePath) && File.Exists(ocrLanguagePath))
            {
                string tessLanguage = string.Empty;
                switch (ocrLanguage)
                {
                    case "eng":
                    case "fra":
                    case "deu":
                    case "spa":
                    case "ita":
                    case "nld":
                        tessLanguage = ocrLanguage;
                        break;
                    case "chi_tra":
                    case "chi_sim":
                    case "jpn":
                    case "heb":
                    case "kor":
                        // For Chinese, Japanese, Hebrew and Korean, English is loaded as well
                        // using Tesseract's "+" syntax, so Latin text mixed into the page is also
                        // recognized.
                        tessLanguage = string.Format("{0}+eng", ocrLanguage);
                        break;
                    default:
                        tessLanguage = ocrLanguage;
                        break;
                }
                try
                {
                    using (var tesseractEngine = new Tesseract.TesseractEngine(tessdataPath, tessLanguage, Tesseract.EngineMode.Default))
                    {
                        var pix = Tesseract.Pix.LoadFromFile(sourcePath);

                        // The AutoOsd mode also detects orientation, which DetectBestOrientation
                        // reads from the processed page.
                        tesseractEngine.DefaultPageSegMode = Tesseract.PageSegMode.AutoOsd;

                        Tesseract.Page page = tesseractEngine.Process(pix);
                        Tesseract.Orientation orientation;
                        float _conf;
                        page.DetectBestOrientation(out orientation, out _conf);
                        bool needRotate = false;
                        Tesseract.Pix spix = null;
                        // A page detected as upside down or sideways is rotated by pi, 3pi/2 or
                        // pi/2 and recognized again. An upright page is used as it is.
                        switch (orientation)
                        {
                            case Tesseract.Orientation.PageDown:
                                needRotate = true;
                                spix = pix.Rotate((float)(Math.PI), Tesseract.RotationMethod.AreaMap, Tesseract.RotationFill.White);
                                break;
                            case Tesseract.Orientation.PageRight:
                                needRotate = true;
                                spix = pix.Rotate((float)(Math.PI * 3 / 2), Tesseract.RotationMethod.AreaMap, Tesseract.RotationFill.White);
                                break;
                            case Tesseract.Orientation.PageLeft:
                                needRotate = true;
                                spix = pix.Rotate((float)(Math.PI / 2), Tesseract.RotationMethod.AreaMap, Tesseract.RotationFill.White);
                                break;
                        }
                        if (needRotate)
                        {
                            // The engine handles one page at a time, so the first page is disposed
                            // before the rotated image is processed.
                            page.Dispose();
                            page = null;
                            page = tesseractEngine.Process(spix);
                            spix.Dispose();
                            spix = null;
                        }
                        var textResult = page.GetText();
                        if (!string.IsNullOrEmpty(textResult) && !string.IsNullOrWhiteSpace(textResult))
                        {
                            if (ocrLanguage == "eng")
                            {
                                // English text is kept only if it holds a non-space character
                                // followed by two letters or digits. "the" passes, while scattered
                                // single characters such as "a b" are dropped.
                                Regex r = new Regex(@"\S[A-Za-z0-9]{2}", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                                if (r.Match(textResult).Length > 0)
                                {
                                    originalResult = textResult;
                                }
                            }
                            else
                            {
                                originalResult = textResult;
                            }
                        }
                        page.Dispose();
                        page = null;
                        pix.Dispose();
                        pix = null;
                    }
                }
                catch (Exception e)
                {

                }
            }
            // Only usable text is passed on to have its line breaks merged into paragraphs.
            if(!string.IsNullOrEmpty(originalResult))
            {
                CheckParagraph(originalResult, ocrLanguage, out result);
            }
        }
        public void CheckParagraph(string source, string ocrLanguage, out string result)
        {
            result = string.Empty;
            // Hebrew and Korean text is returned with its line breaks unchanged.
            if (ocrLanguage == "heb" || ocrLanguage == "kor")
            {
                result = source;
                return;
            }
            if (!string.IsNullOrEmpty(source))
            {
                // Each run of newlines is judged on the characters around it, to decide between a
                // paragraph break and a line wrap to be joined.
                Regex r = new Regex(@"\n+", RegexOptions.Compiled | RegexOptions.IgnoreCase);
                if (r.Matches(source).Count > 0)
                {
                    int substringIndex = 0;
                    foreach (Match m in r.Matches(source))
                    {
                        string curSourceStr = source.Substring(m.Index, m.Length);
                        // A break at the very start, or one ending within a character of the end,
                        // instead appends the remaining text as it is. For "Hi.\nThe end\n", the
                        // first break becomes "\n\n", and the last appends "The end\n", giving
                        // "Hi.\n\nThe end\n".
                        if (m.Index + m.Length + 1 < source.Length && m.Index > 0) //超過範圍, \n不會在句尾, \n不會在首
                        {
                            //取m上個字元
                            switch (ocrLanguage)
                            {
                                case "eng":
                                case "fra":
                                case "deu":
                                case "est":
                                case "spa":
                                case "ita":
                                case "nld":
                                    Regex beforeReg = new Regex(@"[?!.]", RegexOptions.Compiled | RegexOptions.IgnoreCase);//徹底標點
                                    Regex afterReg = new Regex(@"[A-Z0-9\""]", RegexOptions.Compiled | RegexOptions.IgnoreCase);//大寫、數字、雙引號開始
                                    // For the Latin-script languages, the character before the
                                    // break and the one after it are tested against the two
                                    // patterns.
                                    Match beforeMatch =  beforeReg.Match(source.Substring(m.Index - 1, 1));
                                    Match afterMath = afterReg.Match(source.Substring(m.Index + m.Length, 1));
                                    if (beforeMatch.Length > 0 && afterMath.Length > 0)//是換行
                                    {
                                        // Both tests passed, so the break is treated as a
                                        // paragraph end and becomes a blank line.
                                        result = result + source.Substring(substringIndex, m.Index - substringIndex) + "\n\n";
                                    }
                                    else
                                    {
                                        // Otherwise the wrapped lines are joined with a single
                                        // space.
                                        result = result + source.Substring(substringIndex, m.Index - substringIndex) + " ";
                                    }
                                    break;
                                case "chi_tra":
                                case "chi_sim":
                                case "jpn":
                                    Regex CRegex = new Regex(@"[？！。]", RegexOptions.Compiled | RegexOptions.IgnoreCase);//上個文字徹底標點
                                    // For Chinese and Japanese, a full-width sentence end before
                                    // the break makes a paragraph break; otherwise the lines are
                                    // joined with no space, since these scripts do not separate
                                    // words with spaces.
                                    Match CMatch = CRegex.Match(source.Substring(m.Index - 1, 1));
                                    if(CMatch.Length > 0)
                                    {
                                        result = result + source.Substring(substringIndex, m.Index - substringIndex) + "\n\n";
                                    }
                                    else
                                    {
                                        result = result + source.Substring(substringIndex, m.Index - substringIndex);
                                    }
                                    break;
                              
                            }

                        }
                        else
                        {
                             result = result + source.Substring(substringIndex, source.Length - substringIndex);
                        }
                        // The next copy starts just after this newline run.
                        substringIndex = m.Index + m.Length;
                    }

                }
                else
                {
                    // Text without newlines is returned unchanged.
                    result = source;
                }
            }
        }
    }
}
