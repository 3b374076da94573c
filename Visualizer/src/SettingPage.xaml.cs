/*
 * Keeps a settings window and a string-keyed option table in step, and stores that table as string
 * values under a per-user registry key. loadConfig builds defaults, overlays any values already in
 * the registry, pushes them into the controls and only then turns saving on. Change handlers that
 * fire while controls are being set therefore update the table but write nothing until loading
 * ends. After that, each control handler updates one entry and calls saveConfig, which rewrites
 * every entry. The owning window reads choices back through the public getters and is told of
 * language changes and update requests through two delegate fields.
 */
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.ToolKit;
using ICCloudStorage;
using MF_VideoRecording;
using Microsoft.Win32;
using Ookii.Dialogs.Wpf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace com.dormetro.windows.Visualizer
{
    public partial class SettingPage : Window
    {
        /// <summary>
        /// WMI watchers for device arrival and removal. Both feed refreshAudioDevice, and
        /// DeviceChangeWatcher creates a new pair on each call.
        /// </summary>
        private ManagementEventWatcher _watcherAttach;
        private ManagementEventWatcher _watcherRemove;
        /// <summary>
        /// Relative folder under the roaming application-data directory; DeleteAccessToken joins it
        /// to that directory to locate the cached token file.
        /// </summary>
        private string googleAuthLocation = "DORMETRO\\Visualizer\\googleAPI_token";
        /// <summary>
        /// The live option table. Keys are option names and values are the exact strings written to
        /// the registry. loadAppConfig clears and refills this same instance, and getConfigs hands
        /// it out by reference.
        /// </summary>
        private Dictionary<string, string> configs = new Dictionary<string, string>();

        /// <summary>
        /// Invoked by langOption_SelectionChanged with the selected item's Tag before the page
        /// updates its own labels. When it is left null the call is skipped.
        /// </summary>
        public delegate void dele_changeLang(string langStr);
        public dele_changeLang changeLang;

        /// <summary>
        /// The audio and interval lists are filled here, before loadConfig can run, because
        /// loadConfig selects indexes in them. The constructor does not load stored settings; it
        /// sets up static texts, the paired-device panel and its notification observers.
        /// </summary>
        public SettingPage()
        {
            InitializeComponent();
            init_audio_list();
            init_comboBox_timeLapseInterval();
            VersionLabel.Content = MainWindow.GetAppVersion();

            // Folder of the running assembly; each DLL whose version appears below is loaded from
            // here.
            var visualizer_path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

            // Builds the third-party notice text, reading each version from assembly metadata
            // through Assembly.LoadFrom. Every named DLL must exist in that folder: LoadFrom
            // throws for a missing file, nothing here catches it, and construction fails.
            LicenseTextBlock.Text = $"{$"DirectShowLib-2005.dll, version {Assembly.LoadFrom($@"{visualizer_path}\DirectShowLib-2005.dll").GetName().Version.ToString()}\nLesser General Public License version 2.0(LGPLv2)\nhttps://sourceforge.net/projects/directshownet/\n\r"}"
                                   + $"{$"LAVFilters-0.67-Installer, Version 0.67\nhttps://github.com/Nevcairiel/LAVFilters\n\r"}"
                                   + $"{$"ExifLibrary.dll, version {Assembly.LoadFrom($@"{visualizer_path}\ExifLibrary.dll").GetName().Version.ToString()}\nlicensed under the MIT License(MIT)\n\r"}"
                                   + $"{$"Newtonsoft.Json.dll, version {Assembly.LoadFrom($@"{visualizer_path}\Newtonsoft.Json.dll").GetName().Version.ToString()}\nlicensed under the MIT License(MIT)\nhttp://www.newtonsoft.com/json\n\r"}"
                                   + $"{$"MediaFoundation.dll, version {Assembly.LoadFrom($@"{visualizer_path}\MediaFoundation.dll").GetName().Version.ToString()}, MediaFoundation.Extension.dll\nlicensed under LGPL license\nhttp://mfnet.sourceforge.net/\n\r"}"
                                   + $"{$"librtmp.dll\nlicensed under LGPL license\nhttps://rtmpdump.mplayerhq.hu/\n\r"}"
                                   + $"{$"libcrypto.dll, libssl.dll\nlicensed under an Apache - style license\nhttps://www.openssl.org/\n\r"}"
                                   + $"{$"twain-samples\nThe samples are released as open source software and uses a Modified BSD licenses.\nhttps://github.com/twain/twain-samples\n\r"}"
                                   + $"{$"zxing.dll, version {Assembly.LoadFrom($@"{visualizer_path}\zxing.dll").GetName().Version.ToString()}\nlicensed under an Apach lincese\nhttps://zxingnet.codeplex.com/license\n\r"}"
                                   + $"{$"Tesseract.dll, liblept172.dll, libtesseract304.dll\nLicensed under the Apache License, Version 2.0\nhttps://github.com/charlesw/tesseract\n\r"}"
                                   + $"{$"Emgu.CV, version {Emgu.CV.CvInvoke.EmguVersion}\ncommercial license\n\r"}"
                                   + $"{$"PdfSharp.dll, version {Assembly.LoadFrom($@"{visualizer_path}\PdfSharp.dll").GetName().Version.ToString()}\nThe PDFsharp is included without modification from empira Software GmbH, and interacted with DORMETRO Presenter as a separate part, for its licensing rule and related notices, please see the NOTICE PAGE showed\nhttp://www.pdfsharp.net/PDFsharp_License.ashx?AspxAutoDetectCookieSupport=1\n\r"}"
                                   + $"{$"nVLC.dll, version {Assembly.LoadFrom($@"{visualizer_path}\nVLC.dll").GetName().Version.ToString()}\nLicensed under The GNU General Public License (GPLv3)\nhttps://github.com/pauldotknopf/nVLC/blob/master/LICENSE"}";

            // Puts the LegalCopyright field from the executable's file-version resource in front
            // of the fixed rights sentence.
            CopyrightTextBlock.Text = string.Format("{0} DORMETRO Corp. All rights reserved.", FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).LegalCopyright);

            // Fills the paired panel once now; the two observers below rebuild it whenever an
            // attach or detach notification is posted.
            refresh_iDocCamPairedList();
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceAttached", refresh_iDocCamList);
            NSNotificationCenter.defaultCenter.addNotificationObserver("DeviceDetached", refresh_iDocCamList);
            // Writes the signal-server registry value at construction time, before any settings
            // are loaded.
            loadInitSignalServer();
            // Major 6, minor 1 is the Windows 7 / Server 2008 R2 version number; on that system
            // the live-broadcast tab is hidden.
            if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 1)
            {
                LiveBroadcastTabItem.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Resolves the live-broadcast choice to a concrete device. For the Auto entry it first
        /// looks for an item whose upper-cased name contains the fixed marker string. Next it looks
        /// for one whose upper-cased ID contains "INPUT", and otherwise it takes index 1. Each scan
        /// stops at its first hit. Example: with no name match and items 2 and 3 both having INPUT
        /// in their IDs, item 2 is returned. Any other selection is returned as it is.
        /// </summary>
        public MF_VideoRecording.AudioDevice get_liveBroadcast_audio_select_item()
        {
            if ((liveAudioComboBox.SelectedItem as MF_VideoRecording.AudioDevice).AudioDeviceID == "Auto")
            {
                List<MF_VideoRecording.AudioDevice> audio_list = liveAudioComboBox.ItemsSource as List<MF_VideoRecording.AudioDevice>;
                for (int i = 0; i < audio_list.Count; i++)
                {
                    if (audio_list[i].AudioName.ToUpper().Contains("DORMETRO"))
                    {
                        return audio_list[i];
                    }
                }
                for (int i = 0; i < audio_list.Count; i++)
                {
                    if (audio_list[i].AudioDeviceID.ToUpper().Contains("INPUT"))
                    {
                        return audio_list[i];
                    }
                }
                // Index 1 is the first enumerated device, which the list builders relabel with the
                // localized "none" text. The list must hold at least one real device for this
                // index to exist.
                return audio_list[1];
            }
            else
            {
                return (liveAudioComboBox.SelectedItem as MF_VideoRecording.AudioDevice);
            }
        }

        /// <summary>
        /// Same Auto resolution as the live-broadcast getter, applied to the recording box. Both
        /// boxes share one list instance, so they resolve to the same device.
        /// </summary>
        public MF_VideoRecording.AudioDevice get_recording_audio_select_item()
        {
            if ((recordAudioComboBox.SelectedItem as MF_VideoRecording.AudioDevice).AudioDeviceID == "Auto")
            {
                List<MF_VideoRecording.AudioDevice> audio_list = recordAudioComboBox.ItemsSource as List<MF_VideoRecording.AudioDevice>;
                for (int i = 0; i < audio_list.Count; i++)
                {
                    if (audio_list[i].AudioName.ToUpper().Contains("DORMETRO"))
                    {
                        return audio_list[i];
                    }
                }
                for (int i = 0; i < audio_list.Count; i++)
                {
                    if (audio_list[i].AudioDeviceID.ToUpper().Contains("INPUT"))
                    {
                        return audio_list[i];
                    }
                }
                return audio_list[1];
            }
            else
            {
                return (recordAudioComboBox.SelectedItem as MF_VideoRecording.AudioDevice);
            }
        }

        /// <summary>
        /// Builds the shared audio list: a synthetic Auto entry at index 0, followed by the
        /// enumerated devices. It then binds this list to both combo boxes with Auto selected and
        /// starts the device-change watchers.
        /// </summary>
        public void init_audio_list(bool isPlugIning = false)
        {
            Thread.Sleep(100);
            List<MF_VideoRecording.AudioDevice> audioList = MF_VideoRecording.VideoGenerator.GetUpdatedAudioList();
            List<MF_VideoRecording.AudioDevice> resultList = new List<AudioDevice>();
            // The getters detect this entry by its ID "Auto", so the ID must stay fixed while the
            // display name follows the language resources.
            MF_VideoRecording.AudioDevice item1 = new MF_VideoRecording.AudioDevice(Application.Current.Resources["lang_mic_auto"].ToString(), "Auto");
            resultList.Add(item1);
            for (var i = 0; i < audioList.Count; i++)
            {
                resultList.Add(audioList[i]);
            }
            // Overwrites the display name of the first enumerated device with the localized "none"
            // text. If the enumeration is empty, index 1 does not exist and the indexer throws.
            resultList[1].AudioName = Application.Current.Resources["lang_mic_none"].ToString();
            liveAudioComboBox.DisplayMemberPath = "AudioName";
            liveAudioComboBox.ItemsSource = resultList;
            liveAudioComboBox.SelectedIndex = 0;
            recordAudioComboBox.DisplayMemberPath = "AudioName";
            // Both boxes get the same list instance, so renaming an entry, as
            // langOption_SelectionChanged does, shows up in both.
            recordAudioComboBox.ItemsSource = resultList;
            recordAudioComboBox.SelectedIndex = 0;
            // Handlers are attached only after index 0 is selected, so building the list writes no
            // index into configs.
            recordAudioComboBox.SelectionChanged += RecordAudioComboBox_SelectionChanged;
            liveAudioComboBox.SelectionChanged += LiveAudioComboBox_SelectionChanged;
            DeviceChangeWatcher();
        }

        /// <summary>
        /// Subscribes two WQL queries on Win32_DeviceChangeEvent: EventType 2 is device arrival and
        /// 3 is device removal. Any device change, not only audio, triggers a full audio-list
        /// rebuild. If WMI cannot start the watchers, the exception is swallowed and the list stays
        /// as built.
        /// </summary>
        void DeviceChangeWatcher()
        {
            try
            {
                _watcherAttach = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2");
                _watcherAttach.EventArrived += refreshAudioDevice;
                _watcherAttach.Start();
                _watcherRemove = new ManagementEventWatcher("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 3");
                _watcherRemove.EventArrived += refreshAudioDevice;
                _watcherRemove.Start();
            }
            catch (Exception)
            {

            }


        }

        /// <summary>
        /// Runs on a WMI worker thread, so the rebuild is marshalled to the UI thread with a
        /// blocking Invoke. Handlers are detached so that resetting to index 0 does not overwrite
        /// the stored choice. They are reattached before the old selections are looked up by
        /// display name, so a match saves its new, possibly shifted index. Example: a device at
        /// index 3 moves to 4 after a new one appears, so 4 is selected and "4" is stored.
        /// </summary>
        void refreshAudioDevice(object sender, EventArrivedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                recordAudioComboBox.SelectionChanged -= RecordAudioComboBox_SelectionChanged;
                liveAudioComboBox.SelectionChanged -= LiveAudioComboBox_SelectionChanged;
                // Captured before ItemsSource is replaced, because the new list holds new objects
                // and only AudioName can be compared afterwards.
                var oldRSelectedItem = recordAudioComboBox.SelectedItem as AudioDevice;
                var oldLSelectedItem = liveAudioComboBox.SelectedItem as AudioDevice;
                List<MF_VideoRecording.AudioDevice> audioList = MF_VideoRecording.VideoGenerator.GetUpdatedAudioList();
                List<MF_VideoRecording.AudioDevice> resultList = new List<AudioDevice>();
                MF_VideoRecording.AudioDevice item1 = new MF_VideoRecording.AudioDevice(Application.Current.Resources["lang_mic_auto"].ToString(), "Auto");
                resultList.Add(item1);
                for (var i = 0; i < audioList.Count; i++)
                {
                    resultList.Add(audioList[i]);
                }
                resultList[1].AudioName = Application.Current.Resources["lang_mic_none"].ToString();
                liveAudioComboBox.DisplayMemberPath = "AudioName";
                liveAudioComboBox.ItemsSource = resultList;
                liveAudioComboBox.SelectedIndex = 0;
                recordAudioComboBox.DisplayMemberPath = "AudioName";
                recordAudioComboBox.ItemsSource = resultList;
                recordAudioComboBox.SelectedIndex = 0;
                recordAudioComboBox.SelectionChanged += RecordAudioComboBox_SelectionChanged; ;
                liveAudioComboBox.SelectionChanged += LiveAudioComboBox_SelectionChanged;

                // When no name matches, the box stays on Auto. The handlers were detached when
                // Auto was set, so configs still holds the earlier index.
                for (int i = 0; i < recordAudioComboBox.Items.Count; i++)
                {
                    if ((recordAudioComboBox.Items[i] as AudioDevice).AudioName == oldRSelectedItem.AudioName)
                    {
                        recordAudioComboBox.SelectedIndex = i;
                        break;
                    }
                }
                for (int i = 0; i < liveAudioComboBox.Items.Count; i++)
                {
                    if ((liveAudioComboBox.Items[i] as AudioDevice).AudioName == oldLSelectedItem.AudioName)
                    {
                        liveAudioComboBox.SelectedIndex = i;
                        break;
                    }
                }

            });
        }

        /// <summary>
        /// Stores the selected position, not a device ID. loadConfig later applies it as an index,
        /// so its meaning depends on the device order at that time.
        /// </summary>
        private void RecordAudioComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            configs["RecordAudioDevice"] = recordAudioComboBox.SelectedIndex.ToString();
            saveConfig();
        }

        private void LiveAudioComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            configs["LiveBroadcastAudioDevice"] = liveAudioComboBox.SelectedIndex.ToString();
            saveConfig();
        }


        /// <summary>
        /// Refills the interval box from a fixed table of seconds. Each item's Tag holds the number
        /// and its Content holds the localized label from getTimeInStr. Clearing first lets the
        /// language handler call this again without duplicating items. Nothing happens while the
        /// box field is null.
        /// </summary>
        public void init_comboBox_timeLapseInterval()
        {
            if (comboBox_timeLapseInterval != null)
            {
                try
                {
                    if (comboBox_timeLapseInterval.Items != null)
                    {
                        comboBox_timeLapseInterval.Items.Clear();
                    }
                }
                catch (Exception)
                {

                }
                // Values are in seconds. Example labels: 180 becomes " 3 " plus the minutes word,
                // and 1500 becomes " 25 " plus the minutes word, each with the leading space
                // getTimeInStr produces.
                int[] arr_sec = new int[] { 1, 3, 5, 10, 30, 60, 180, 300, 600, 1500, 3600 };
                for (int i = 0; i < arr_sec.Length; i++)
                {
                    ComboBoxItem item_cb = new ComboBoxItem();
                    item_cb.Content = getTimeInStr(arr_sec[i].ToString());
                    item_cb.Tag = arr_sec[i];
                    comboBox_timeLapseInterval.Items.Add(item_cb);
                }
            }
        }


        /// <summary>
        /// Clearing the items raises this with a null selection; the guard skips it, so a rebuild
        /// does not overwrite the stored interval.
        /// </summary>
        private void comboBox_timeLapseInterval_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (comboBox_timeLapseInterval.SelectedItem != null)
            {
                // Tag holds a boxed int, so it is round-tripped through its string form.
                int inSec = int.Parse((comboBox_timeLapseInterval.SelectedItem as ComboBoxItem).Tag.ToString());
                configs["TimelapseInterval"] = inSec.ToString();
                saveConfig();
            }
        }

        /// <summary>
        /// Selects the item whose Tag text equals inSec; "600", for example, selects index 8. An
        /// unknown value falls back to index 0, the 1-second entry. After loading, that selection
        /// raises the change handler, which saves.
        /// </summary>
        void restoreTimeIntervalSetting(string inSec)
        {
            for (int i = 0; i < comboBox_timeLapseInterval.Items.Count; i++)
            {
                if ((comboBox_timeLapseInterval.Items[i] as ComboBoxItem).Tag.ToString() == inSec)
                {
                    comboBox_timeLapseInterval.SelectedIndex = i;
                    return;
                }
            }
            comboBox_timeLapseInterval.SelectedIndex = 0;
        }

        /// <summary>
        /// Maps slider positions 0 to 12 onto snapshot delays in seconds: 0, 1, 3, 5, 10, 15, 30,
        /// 60, 300, 600, 900, 1800 and 3600. loadConfig applies the reverse mapping, so both tables
        /// must change together. A non-zero delay shows the repeat box and disables the HD snapshot
        /// box; zero hides the repeat box and re-enables HD snapshot. A value between positions
        /// matches no branch and keeps the previous entry.
        /// </summary>
        private void SnapshotTimerSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            snapRepeat.Visibility = Visibility.Visible;
            hd_snapshot.IsEnabled = false;
            if (SnapshotTimerSlider.Value == 0)
            {
                configs["SnapshotTimer"] = "0";
                snapRepeat.Visibility = Visibility.Collapsed;
                hd_snapshot.IsEnabled = true;
            }
            else if (SnapshotTimerSlider.Value == 1)
            {
                configs["SnapshotTimer"] = "1";
            }
            else if (SnapshotTimerSlider.Value == 2)
            {
                configs["SnapshotTimer"] = "3";
            }
            else if (SnapshotTimerSlider.Value == 3)
            {
                configs["SnapshotTimer"] = "5";
            }
            else if (SnapshotTimerSlider.Value == 4)
            {
                configs["SnapshotTimer"] = "10";
            }
            else if (SnapshotTimerSlider.Value == 5)
            {
                configs["SnapshotTimer"] = "15";
            }
            else if (SnapshotTimerSlider.Value == 6)
            {
                configs["SnapshotTimer"] = "30";
            }
            else if (SnapshotTimerSlider.Value == 7)
            {
                configs["SnapshotTimer"] = "60";
            }
            else if (SnapshotTimerSlider.Value == 8)
            {
                configs["SnapshotTimer"] = "300";
            }
            else if (SnapshotTimerSlider.Value == 9)
            {
                configs["SnapshotTimer"] = "600";
            }
            else if (SnapshotTimerSlider.Value == 10)
            {
                configs["SnapshotTimer"] = "900";
            }
            else if (SnapshotTimerSlider.Value == 11)
            {
                configs["SnapshotTimer"] = "1800";
            }
            else if (SnapshotTimerSlider.Value == 12)
            {
                configs["SnapshotTimer"] = "3600";
            }
            // Example: position 8 stores "300", shown as " 5 " plus the minutes word. Position 0
            // gives an empty label, because getTimeInStr emits nothing for zero.
            SnapshotIntervalTextBlock.Text = getTimeInStr(configs["SnapshotTimer"]);
            saveConfig();
        }

        /// <summary>
        /// Splits a second count into hours, minutes and seconds and joins the non-zero parts. Each
        /// part is a leading space, the number and a singular or plural resource word. Example:
        /// 3661 gives 1 hour, (3661-3600)/60 = 1 minute and 3661%60 = 1 second, so " 1 Hour 1
        /// Minute 1 Second" in resource words. Zero yields "", and non-numeric text makes int.Parse
        /// throw.
        /// </summary>
        private string getTimeInStr(string secondsInStr)
        {
            int seconds = int.Parse(secondsInStr);
            int hours = seconds / 3600;
            int minutes = (seconds - hours * 3600) / 60;
            int second = seconds % 60;
            string retString = "";
            if (hours > 0)
            {
                if (hours == 1)
                {
                    retString += string.Format(" {0} {1}", hours.ToString(), Application.Current.Resources["lang_Hour"].ToString());
                }
                else
                {
                    retString += string.Format(" {0} {1}", hours.ToString(), Application.Current.Resources["lang_Hours"].ToString());
                }

            }
            if (minutes > 0)
            {
                if (minutes == 1)
                {
                    retString += string.Format(" {0} {1}", minutes.ToString(), Application.Current.Resources["lang_Minute"].ToString());
                }
                else
                {
                    retString += string.Format(" {0} {1}", minutes.ToString(), Application.Current.Resources["lang_Minutes"].ToString());
                }
            }
            if (second > 0)
            {
                if (second == 1)
                {
                    retString += string.Format(" {0} {1}", second.ToString(), Application.Current.Resources["lang_Second"].ToString());
                }
                else
                {
                    retString += string.Format(" {0} {1}", second.ToString(), Application.Current.Resources["lang_Seconds"].ToString());
                }
            }
            return retString;
        }

        private void SettingsTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Reads the text box directly, so unsaved edits are returned even before
        /// closeSettingBtn_Click copies them into configs.
        /// </summary>
        public string getRTMPaddr()
        {
            return LiveBroadcastRtmpTextBox.Text;
        }

        /// <summary>
        /// Deletes the cached OAuth token file under the roaming application-data folder if it
        /// exists. The method contains no await, so it runs synchronously on the caller's thread.
        /// Any IO or permission error is swallowed.
        /// </summary>
        public async void DeleteAccessToken()
        {
            try
            {
                var location = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), googleAuthLocation);
                location = Path.Combine(location, "Google.Apis.Auth.OAuth2.Responses.TokenResponse-user");

                if (File.Exists(location))
                    File.Delete(location);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Hides the window without copying the text boxes into configs; only closeSettingBtn_Click
        /// does that.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
        }

        // closed by its window's close box it only hides, as the other setting pages do: the settings button shows it again
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // Cancel is forced after base.OnClosing has raised Closing, so no Closing subscriber
            // can let the window actually close.
            base.OnClosing(e);
            e.Cancel = true;
            this.Hide();
        }

        /// <summary>
        /// The RTMP address and the custom file-name prefix have no change handlers of their own.
        /// They reach configs and the registry only through this button.
        /// </summary>
        private void closeSettingBtn_Click(object sender, RoutedEventArgs e)
        {
            configs["LiveBroadcastRTMPService"] = LiveBroadcastRtmpTextBox.Text;
            configs["FileNameCustomed"] = customSnapFormat.Text;
            saveConfig();
            this.Hide();
        }

        /// <summary>
        /// Builds the table in two layers: hard-coded defaults, then any registry value stored
        /// under a name in keyArr. Version, AcceptEULAVersion and AutoUpdateAppName are not in
        /// keyArr, so they always come from the defaults. shareStreamBitrateOption has no default
        /// and exists only when it was stored.
        /// </summary>
        private Dictionary<string, string> loadAppConfig()
        {
            // Must come first, because Add throws on a key that is already present, which would
            // happen on a second call.
            configs.Clear();
            configs.Add("Version", MainWindow.GetAppVersion());
            configs.Add("AcceptEULAVersion", MainWindow.GetAppVersion());
            configs.Add("FunctionMode", "snap");
            configs.Add("SoundEffectFocus", "True");
            configs.Add("SoundEffectSnapshot", "True");
            configs.Add("KeepCameraSetting", "False");
            configs.Add("AutoSwitchToIncomingDORMETROWiredCamera", "True");
            configs.Add("AutoSwitchToIncomingDORMETROWirelessCamera", "False");
            configs.Add("FilePathAskStatus", "True");
            configs.Add("FilePath", "");
            configs.Add("FileNameFormat", "Default");
            configs.Add("FileSN", "1");

            try
            {
                string[] supportLanguage = new string[]{"en", "fr", "de", "es", "zh", "zh-tw", "zh-cn", "ja", "it",
                    "nl", "ko", "fi", "ru", "th", "uk", "pl", "ro" };
                // Two-letter code of the current culture, e.g. "fr" for fr-FR. Any Chinese culture
                // gives "zh", which is stored as "zh-tw". A code outside the list, such as "pt",
                // falls back to "en".
                string systemLanguage = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
                if (supportLanguage.Contains(systemLanguage))
                {
                    if (systemLanguage == "zh")
                    {
                        configs.Add("Language", "zh-tw");
                    }
                    else
                    {
                        configs.Add("Language", systemLanguage);
                    }
                }
                else
                {
                    configs.Add("Language", "en");
                }
            }
            catch (Exception)
            {
                configs.Add("Language", "en");
            }

            configs.Add("FileNameCustomed", "");
            configs.Add("SnapshotTimer", "0");
            configs.Add("SnapshotRepeated", "False");
            configs.Add("RecordAudioDevice", "Auto");
            configs.Add("LiveBroadcastAudioDevice", "Auto");
            configs.Add("LiveBroadcastType", "Youtube");
            configs.Add("LiveBroadcastRTMPService", "");
            configs.Add("TimelapseResolution", "Auto");
            configs.Add("TimelapseInterval", "5");
            configs.Add("SlowMotionRate", "2");
            configs.Add("SlowMotionVideoFormat", "WMV3");
            configs.Add("WindowType", "Visualizer");
            configs.Add("digitCounter", "0");
            configs.Add("AutoUpdateAppName", "");
            configs.Add("bitrateOption", "level1");
            configs.Add("timelapseBitrateOption", "level1");
            configs.Add("slowMotionBitrateOption", "level1");
            configs.Add("hd_snapshot", "False");
            configs.Add("loginSignalServerID", "");

            string[] keyArr = new string[] { "FunctionMode", "SoundEffectFocus", "SoundEffectSnapshot", "KeepCameraSetting",
                    "AutoSwitchToIncomingDORMETROWiredCamera", "AutoSwitchToIncomingDORMETROWirelessCamera", "FilePathAskStatus",
                    "FilePath", "FileNameFormat", "FileSN", "Language", "FileNameCustomed", "SnapshotTimer",
                    "SnapshotRepeated", "RecordAudioDevice", "LiveBroadcastAudioDevice", "LiveBroadcastType",
                    "LiveBroadcastRTMPService", "TimelapseResolution", "TimelapseInterval", "SlowMotionRate", "SlowMotionVideoFormat",
                    "WindowType", "digitCounter", "bitrateOption", "timelapseBitrateOption", "slowMotionBitrateOption","hd_snapshot",
                    "loginSignalServerID", "shareStreamBitrateOption"};

            // OpenSubKey returns null when the key is absent, as on a first run. Each GetValue
            // then throws inside the per-key try, and every default is kept. Stored values are
            // converted with ToString, so a numeric registry value becomes its decimal text.
            RegistryKey settingKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingRegPath);
            for (int i = 0; i < keyArr.Length; i++)
            {
                try
                {
                    if (settingKey.GetValue(keyArr[i]) != null)
                    {
                        configs[keyArr[i]] = settingKey.GetValue(keyArr[i]).ToString();
                    }
                }
                catch (Exception)
                {

                }
            }
            return configs;
        }

        /// <summary>
        /// Shows the folder path and the disconnect button when the upload manager reports
        /// authorization, and otherwise only the connect button. It also copies the save-copy flag
        /// from AppSettings into the checkbox. Invoke makes it callable from any thread. A changed
        /// IsChecked raises the Checked or Unchecked handler, which writes the same value back.
        /// </summary>
        private void UpdateBriveriaCloud()
        {
            this.Dispatcher.Invoke(() =>
            {
                var isAuthorized = UploadManager.Shared.IsAuthorized;
                BriveriaCloudFolderPath.Visibility = isAuthorized ? Visibility.Visible : Visibility.Collapsed;
                BriveriaCloudConnectButton.Visibility = isAuthorized ? Visibility.Collapsed : Visibility.Visible;
                BriveriaCloudDisconnectButton.Visibility = isAuthorized ? Visibility.Visible : Visibility.Collapsed;
                BriveriaCloudServiceCheckBox.IsEnabled = isAuthorized;
                BriveriaCloudServiceCheckBox.IsChecked = AppSettings.Shared.SaveCopyToBRIVERIACloud;
            });
        }

        /// <summary>
        /// Loads the table and pushes it into the controls. While isFirstLoad is true, saveConfig
        /// returns at once, so handlers raised by the assignments below update configs without
        /// touching the registry. Everything sits in one try block. An exception, such as int.Parse
        /// on a malformed stored value, skips all remaining restores, yet saving is still enabled
        /// and the table is still written at the end. The method never awaits, so it completes
        /// synchronously.
        /// </summary>
        public async Task loadConfig()
        {
            configs = loadAppConfig();
            try
            {
              
                customSnapPath.Text = configs["FilePath"];

                if (Convert.ToBoolean(configs["SoundEffectFocus"]))
                {
                    soundFocus.IsChecked = true;
                }
                else
                {
                    soundFocus.IsChecked = false;
                }

                if (Convert.ToBoolean(configs["SoundEffectSnapshot"]))
                {
                    soundSnap.IsChecked = true;
                }
                else
                {
                    soundSnap.IsChecked = false;
                }

                // A true value checks the first saving option, which makes getCustomPath return
                // "". False checks the second, which makes getCustomPath use customSnapPath.
                if (!Convert.ToBoolean(configs["FilePathAskStatus"]))
                {
                    savingFolder_1.IsChecked = false;
                    savingFolder_2.IsChecked = true;
                }
                else
                {
                    savingFolder_1.IsChecked = true;
                    savingFolder_2.IsChecked = false;
                }

                // An unrecognised stored format checks none of the four buttons.
                if (configs["FileNameFormat"] == "Default")
                {
                    snapFormat_1.IsChecked = true;
                }
                else if (configs["FileNameFormat"] == "Date")
                {
                    snapFormat_2.IsChecked = true;
                }
                else if (configs["FileNameFormat"] == "Custom")
                {
                    snapFormat_3.IsChecked = true;
                }
                else if (configs["FileNameFormat"] == "AlwaysAsk")
                {
                    snapFormat_4.IsChecked = true;
                }

                UpdateBriveriaCloud();

                // Reverse of the slider mapping in SnapshotTimerSlider_ValueChanged. A changed
                // Value raises that handler, which rewrites SnapshotTimer and the label. When the
                // slider already holds the target value no event fires, which is why repeat-box
                // visibility is also set here directly. A stored number missing from this table
                // leaves the slider where it is.
                var snapTimeValue = int.Parse(configs["SnapshotTimer"]);
                snapRepeat.Visibility = Visibility.Visible;
                if (snapTimeValue == 0)
                {
                    SnapshotTimerSlider.Value = 0;
                    snapRepeat.Visibility = Visibility.Collapsed;
                }
                else if (snapTimeValue == 1)
                {
                    SnapshotTimerSlider.Value = 1;
                }
                else if (snapTimeValue == 3)
                {
                    SnapshotTimerSlider.Value = 2;
                }
                else if (snapTimeValue == 5)
                {
                    SnapshotTimerSlider.Value = 3;
                }
                else if (snapTimeValue == 10)
                {
                    SnapshotTimerSlider.Value = 4;
                }
                else if (snapTimeValue == 15)
                {
                    SnapshotTimerSlider.Value = 5;
                }
                else if (snapTimeValue == 30)
                {
                    SnapshotTimerSlider.Value = 6;
                }
                else if (snapTimeValue == 60)
                {
                    SnapshotTimerSlider.Value = 7;
                }
                else if (snapTimeValue == 300)
                {
                    SnapshotTimerSlider.Value = 8;
                }
                else if (snapTimeValue == 600)
                {
                    SnapshotTimerSlider.Value = 9;
                }
                else if (snapTimeValue == 900)
                {
                    SnapshotTimerSlider.Value = 10;
                }
                else if (snapTimeValue == 1800)
                {
                    SnapshotTimerSlider.Value = 11;
                }
                else if (snapTimeValue == 3600)
                {
                    SnapshotTimerSlider.Value = 12;
                }

                if (Convert.ToBoolean(configs["SnapshotRepeated"]))
                {
                    snapRepeat.IsChecked = true;
                }
                else
                {
                    snapRepeat.IsChecked = false;
                }

                customSnapFormat.Text = configs["FileNameCustomed"];
                // Shown zero-padded to five digits, so a stored "42" appears as "00042".
                // getSnapshotName parses this text back.
                digitCounter.Text = int.Parse(configs["digitCounter"]).ToString("00000");
                int savedTimeInSec = int.Parse(configs["TimelapseInterval"]);
                restoreTimeIntervalSetting(savedTimeInSec.ToString());
                // A stored rate from 2 to 5 selects the matching item; any other value leaves the
                // selection unchanged.
                int timeLapseRate = int.Parse(configs["SlowMotionRate"]);
                if (timeLapseRate == 2)
                {
                    slowMotionFactor_2.IsSelected = true;
                }
                else if (timeLapseRate == 3)
                {
                    slowMotionFactor_3.IsSelected = true;
                }
                else if (timeLapseRate == 4)
                {
                    slowMotionFactor_4.IsSelected = true;
                }
                else if (timeLapseRate == 5)
                {
                    slowMotionFactor_5.IsSelected = true;
                }

                // Selecting the item raises langOption_SelectionChanged, which calls changeLang
                // and rebuilds the interval and audio labels. loadAppConfig always adds Language,
                // so the else branch runs only if the key has been removed from the shared table.
                if (configs.ContainsKey("Language"))
                {
                    foreach (var item in langOption.Items)
                    {
                        if ((item as ComboBoxItem).Tag.ToString() == configs["Language"])
                        {
                            langOption.Tag = configs["Language"].ToString();
                            langOption.SelectedItem = item as ComboBoxItem;
                            (item as ComboBoxItem).IsSelected = true;
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var item in langOption.Items)
                    {
                        if ((item as ComboBoxItem).Tag.ToString() == "en")
                        {
                            langOption.SelectedItem = item as ComboBoxItem;
                            (item as ComboBoxItem).IsSelected = true;
                            break;
                        }
                    }
                }

                if (configs.ContainsKey("LiveBroadcastRTMPService"))
                {
                    LiveBroadcastRtmpTextBox.Text = configs["LiveBroadcastRTMPService"];
                }

                if (configs.ContainsKey("KeepCameraSetting"))
                {
                    keepCameraSettingChk.IsChecked = System.Boolean.Parse(configs["KeepCameraSetting"]);
                }

                // Boolean.Parse accepts "True" or "False" in any letter case and throws on
                // anything else, which would end the restore through the outer catch.
                if (!configs.ContainsKey("AutoSwitchToIncomingDORMETROWiredCamera"))
                {
                    configs["AutoSwitchToIncomingDORMETROWiredCamera"] = "True";
                }
                AutoSwitchToIncomingDORMETROWiredCamera.IsChecked = System.Boolean.Parse(configs["AutoSwitchToIncomingDORMETROWiredCamera"]);
                if (configs.ContainsKey("AutoSwitchToIncomingDORMETROWirelessCamera"))
                {
                    AutoSwitchToIncomingDORMETROWirelessCamera.IsChecked = System.Boolean.Parse(configs["AutoSwitchToIncomingDORMETROWirelessCamera"]);
                }

                // Stored either as "Auto", the default, or as an index string from the selection
                // handler. Unparsable text is ignored, and the box keeps its current selection.
                if (configs["RecordAudioDevice"] == "Auto")
                {
                    recordAudioComboBox.SelectedIndex = 0;
                }
                else
                {
                    try
                    {
                        recordAudioComboBox.SelectedIndex = int.Parse(configs["RecordAudioDevice"].ToString());
                    }
                    catch (Exception)
                    {

                    }
                }


                if (configs["LiveBroadcastAudioDevice"] == "Auto")
                {
                    liveAudioComboBox.SelectedIndex = 0;
                }
                else
                {
                    try
                    {
                        liveAudioComboBox.SelectedIndex = int.Parse(configs["LiveBroadcastAudioDevice"].ToString());
                    }
                    catch (Exception)
                    {

                    }
                }

                // Each bitrate box is matched by Tag; reaching the last item without a match
                // selects index 0. Example: stored "level3" with tags level1 and level2 ends on
                // level1. An empty box selects nothing.
                try
                {
                    if (configs.ContainsKey("bitrateOption"))
                    {
                        for (int i = 0; i < bitrateOption.Items.Count; i++)
                        {
                            if ((bitrateOption.Items[i] as ComboBoxItem).Tag.ToString() == configs["bitrateOption"].ToString())
                            {
                                bitrateOption.SelectedIndex = i;
                                break;
                            }
                            else if (i == bitrateOption.Items.Count - 1)
                            {
                                bitrateOption.SelectedIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (configs.ContainsKey("timelapseBitrateOption"))
                    {
                        for (int i = 0; i < this.timelapseBitrateOption.Items.Count; i++)
                        {
                            if ((this.timelapseBitrateOption.Items[i] as ComboBoxItem).Tag.ToString() == configs["timelapseBitrateOption"].ToString())
                            {
                                this.timelapseBitrateOption.SelectedIndex = i;
                                break;
                            }
                            else if (i == this.timelapseBitrateOption.Items.Count - 1)
                            {
                                this.timelapseBitrateOption.SelectedIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    if (configs.ContainsKey("slowMotionBitrateOption"))
                    {
                        for (int i = 0; i < this.slowMotionBitrateOption.Items.Count; i++)
                        {
                            if ((this.slowMotionBitrateOption.Items[i] as ComboBoxItem).Tag.ToString() == configs["slowMotionBitrateOption"].ToString())
                            {
                                this.slowMotionBitrateOption.SelectedIndex = i;
                                break;
                            }
                            else if (i == this.slowMotionBitrateOption.Items.Count - 1)
                            {
                                this.slowMotionBitrateOption.SelectedIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                try
                {
                    // Convert.ToBoolean on a string accepts True or False in any letter case. Any
                    // other text throws, and the catch leaves the box unchanged.
                    if (Convert.ToBoolean(configs["hd_snapshot"]))
                    {
                        hd_snapshot.IsChecked = true;
                    }
                    else
                    {
                        hd_snapshot.IsChecked = false;
                    }
                }
                catch (Exception)
                {

                }

             


                // This key has no default, so the box is restored only when the registry held a
                // value for it.
                try
                {
                    if (configs.ContainsKey("shareStreamBitrateOption"))
                    {
                        for (int i = 0; i < shareStreamBitrateOption.Items.Count; i++)
                        {
                            if ((shareStreamBitrateOption.Items[i] as ComboBoxItem).Tag.ToString() == configs["shareStreamBitrateOption"].ToString())
                            {
                                shareStreamBitrateOption.SelectedIndex = i;
                                break;
                            }
                            else if (i == shareStreamBitrateOption.Items.Count - 1)
                            {
                                shareStreamBitrateOption.SelectedIndex = 0;
                            }
                        }
                    }
                }
                catch (Exception)
                {

                }

                // A missing or blank ID is replaced with a new GUID. The saveConfig call at the
                // end persists it, so later loads reuse the same ID.
                try
                {
                    if (!configs.ContainsKey("loginSignalServerID") || configs["loginSignalServerID"].ToString() == "")
                    {
                        configs["loginSignalServerID"] = Guid.NewGuid().ToString();
                    }
                }
                catch (Exception)
                {

                }

              
            }
            catch (Exception)
            {
            }
            // Saving is enabled even after a failed restore. The full table, including defaults
            // never stored before, is written back at once, and on a first run this creates the
            // registry key.
            isFirstLoad = false;
            saveConfig();
        }
        /// <summary>
        /// Set to false only at the end of loadConfig; until then saveConfig returns immediately.
        /// </summary>
        private bool isFirstLoad = true;
        /// <summary>
        /// Writes every entry, not only the changed one, into the settings key, opening it writable
        /// or creating it when missing. A failure on one value is swallowed so the rest are still
        /// written.
        /// </summary>
        public void saveConfig()
        {
            if (isFirstLoad)
            {
                return;
            }
            RegistryKey settingKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingRegPath, true);
            if (settingKey == null)
            {
                settingKey = Registry.CurrentUser.CreateSubKey(settingRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            foreach (KeyValuePair<string, string> item in configs)
            {
                try
                {
                    settingKey.SetValue(item.Key, item.Value.ToString());
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The owner must assign this before the update button is clicked, because invoking a null
        /// delegate throws.
        /// </summary>
        public delegate void deleDoCheckUpdate();
        public deleDoCheckUpdate doCheckUpdate;
        public void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            doCheckUpdate.Invoke();
        }

        /// <summary>
        /// Uses the Ookii Vista-style folder dialog owned by this window; the current path is
        /// preselected only when it exists. Cancel leaves both the path and configs untouched.
        /// </summary>
        private void BrowseButton_Click(object sender, RoutedEventArgs e)
        {
            VistaFolderBrowserDialog folderBrowserDialog = new VistaFolderBrowserDialog();
            folderBrowserDialog.ShowNewFolderButton = true;
            if (Directory.Exists(customSnapPath.Text))
            {
                folderBrowserDialog.SelectedPath = customSnapPath.Text;
            }
            if (folderBrowserDialog.ShowDialog(this) == true)
            {
                customSnapPath.Text = folderBrowserDialog.SelectedPath;
                configs["FilePath"] = customSnapPath.Text;
                saveConfig();
                return;
            }
        }

        public ICCloudStorage.AuthorizationCallback m_AuthorizationCallback;
        /// <summary>
        /// Kept so the cancel and authorization callbacks can close the dialog they belong to; it
        /// is reset to null once closed.
        /// </summary>
        private BriveriaCloudLoginWindow m_BriveriaCloudLoginWindow;

        /// <summary>
        /// Opens the login window modally; ShowDialog blocks here until a callback or the user
        /// closes it.
        /// </summary>
        public void BriveriaCloudConnectButton_Click(object sender, RoutedEventArgs e)
        {
            m_BriveriaCloudLoginWindow = new BriveriaCloudLoginWindow();
            m_BriveriaCloudLoginWindow.Owner = this;
            m_BriveriaCloudLoginWindow.m_DelegateOnCancel = new BriveriaCloudLoginWindow.DelegateOnCancel(BriveriaCloudLoginWindowOnCancel);
            m_BriveriaCloudLoginWindow.m_AuthorizationCallback = new ICCloudStorage.AuthorizationCallback(BriveriaCloudLoginWindowAuthorizationCallback);
            m_BriveriaCloudLoginWindow.ShowDialog();
        }

        public void BriveriaCloudDisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Clears the stored authorization, then refreshes the panel so it shows the connect
            // button again.
            UploadManager.Shared.ClearAuthorization();
            UpdateBriveriaCloud();
        }

        private void BriveriaCloudLoginWindowOnCancel()
        {
            m_BriveriaCloudLoginWindow.Close();
            m_BriveriaCloudLoginWindow = null;
        }

        /// <summary>
        /// InvokeAsync queues the work on this window's dispatcher, so the callback can come from
        /// any thread. The panel is refreshed for every result, but the login window is closed only
        /// on status 0; other statuses leave it open.
        /// </summary>
        private void BriveriaCloudLoginWindowAuthorizationCallback(CloudAPIResult result)
        {
            Dispatcher.InvokeAsync(() =>
            {
                UpdateBriveriaCloud();
                if (result.Status == 0)
                {
                    // Success
                    m_BriveriaCloudLoginWindow.Close();
                    m_BriveriaCloudLoginWindow = null;
                }
            });
        }

        /// <summary>
        /// Process.Start with a URL hands it to the shell, which opens the default browser.
        /// </summary>
        private void EULATextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("http://files.dormetro.com/download/doc/visualizer/visualizer_agreement.pdf");
        }

        private void PrivacyPolicyTextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://www.dormetro.com/privacy");
        }

        /// <summary>
        /// Returns the live dictionary itself: callers see later changes, and anything they change
        /// is written by the next saveConfig.
        /// </summary>
        public Dictionary<string, string> getConfigs()
        {
            return configs;
        }

        /// <summary>
        /// Produces the base file name for the checked format. The first format gives a
        /// yyyy-MM-dd-HHmmss timestamp. The second and third give a date or the custom text, then
        /// "_" and the five-digit counter, after which the counter advances and is saved. Any other
        /// format returns "".
        /// </summary>
        public string getSnapshotName()
        {
            string fileName = "";
            if (snapFormat_1.IsChecked == true)
            {
                fileName = DateTime.Now.ToString("yyyy-MM-dd-HHmmss");
            }
            else if (snapFormat_2.IsChecked == true)
            {
                // Uses the counter as shown before incrementing. Example: "00041" gives a name
                // ending _00041 and shows "00042". "99999" gives _99999, resets to 0 and then
                // increments, so the next shown is "00001". Non-numeric counter text makes
                // int.Parse throw.
                fileName = DateTime.Now.ToString("yyyy-MM-dd_");
                int digiCounter = int.Parse(digitCounter.Text);
                fileName += digiCounter.ToString("00000");
                if (digiCounter >= 99999)
                {
                    digiCounter = 0;
                }
                digitCounter.Text = (++digiCounter).ToString("00000");
                configs["digitCounter"] = digiCounter.ToString();
                saveConfig();
            }
            else if (snapFormat_3.IsChecked == true)
            {
                // Same counter handling as the date format, with the custom prefix text in place
                // of the date.
                fileName = customSnapFormat.Text + "_";
                int digiCounter = int.Parse(digitCounter.Text);
                fileName += digiCounter.ToString("00000");
                if (digiCounter >= 99999)
                {
                    digiCounter = 0;
                }
                digitCounter.Text = (++digiCounter).ToString("00000");
                configs["digitCounter"] = digiCounter.ToString();
                saveConfig();
            }
            return fileName;
        }

        /// <summary>
        /// Returns "" when the first saving option is checked. Otherwise it returns the custom
        /// folder if that folder exists; if not, it asks with the Windows Forms folder dialog and
        /// stores and returns the pick. Cancelling that dialog also returns "".
        /// </summary>
        public string getCustomPath()
        {
            if (savingFolder_1.IsChecked == true)
            {
                return "";
            }
            else if (Directory.Exists(customSnapPath.Text))
            {
                return customSnapPath.Text;
            }
            else
            {
                System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
                var rsltf = folderBrowserDialog.ShowDialog();
                if (rsltf == System.Windows.Forms.DialogResult.OK)
                {
                    customSnapPath.Text = folderBrowserDialog.SelectedPath;
                    configs["FilePath"] = customSnapPath.Text;
                    saveConfig();
                    return customSnapPath.Text;
                }
                return "";
            }
        }



        /// <summary>
        /// Each Checked/Unchecked pair below stores "True" or "False", the same text loadConfig
        /// parses back.
        /// </summary>
        private void soundFocus_Checked(object sender, RoutedEventArgs e)
        {
            configs["SoundEffectFocus"] = "True";
            saveConfig();
        }

        private void soundFocus_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["SoundEffectFocus"] = "False";
            saveConfig();
        }

        private void soundSnap_Checked(object sender, RoutedEventArgs e)
        {
            configs["SoundEffectSnapshot"] = "True";
            saveConfig();
        }

        private void soundSnap_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["SoundEffectSnapshot"] = "False";
            saveConfig();
        }

        private void keepCameraSettingChk_Checked(object sender, RoutedEventArgs e)
        {
            configs["KeepCameraSetting"] = "True";
            saveConfig();
        }

        private void keepCameraSettingChk_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["KeepCameraSetting"] = "False";
            saveConfig();
        }

        private void AutoSwitchToIncomingDORMETROWiredCamera_Checked(object sender, RoutedEventArgs e)
        {
            configs["AutoSwitchToIncomingDORMETROWiredCamera"] = "True";
            saveConfig();
        }

        private void AutoSwitchToIncomingDORMETROWiredCamera_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["AutoSwitchToIncomingDORMETROWiredCamera"] = "False";
            saveConfig();
        }

        private void AutoSwitchToIncomingDORMETROWirelessCamera_Checked(object sender, RoutedEventArgs e)
        {
            configs["AutoSwitchToIncomingDORMETROWirelessCamera"] = "True";
            saveConfig();
        }

        private void AutoSwitchToIncomingDORMETROWirelessCamera_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["AutoSwitchToIncomingDORMETROWirelessCamera"] = "False";
            saveConfig();
        }

        /// <summary>
        /// The two saving options each write their own value when checked, so together they cover
        /// both states of FilePathAskStatus.
        /// </summary>
        private void savingFolder_1_Checked(object sender, RoutedEventArgs e)
        {
            configs["FilePathAskStatus"] = "True";
            saveConfig();
        }

        private void savingFolder_2_Checked(object sender, RoutedEventArgs e)
        {
            configs["FilePathAskStatus"] = "False";
            saveConfig();
        }

        /// <summary>
        /// Written to AppSettings, not configs, so saveConfig never writes it and loadConfig never
        /// restores it. The cloud panel refresh reads it back from AppSettings.
        /// </summary>
        private void BriveriaCloudServiceCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            AppSettings.Shared.SaveCopyToBRIVERIACloud = true;
        }

        private void BriveriaCloudServiceCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            AppSettings.Shared.SaveCopyToBRIVERIACloud = false;
        }

        /// <summary>
        /// Each format button stores the exact string loadConfig compares against to recheck that
        /// button.
        /// </summary>
        private void snapFormat_1_Checked(object sender, RoutedEventArgs e)
        {
            configs["FileNameFormat"] = "Default";
            saveConfig();
        }

        private void snapFormat_2_Checked(object sender, RoutedEventArgs e)
        {
            configs["FileNameFormat"] = "Date";
            saveConfig();
        }

        private void snapFormat_3_Checked(object sender, RoutedEventArgs e)
        {
            configs["FileNameFormat"] = "Custom";
            saveConfig();
        }

        private void snapFormat_4_Checked(object sender, RoutedEventArgs e)
        {
            configs["FileNameFormat"] = "AlwaysAsk";
            saveConfig();
        }

        /// <summary>
        /// Order matters. changeLang runs first with the new code. Then the interval list is
        /// rebuilt and reselected, so its labels are read from resources after that call. Finally
        /// the Auto and "none" labels in the shared audio list are renamed. This handler also fires
        /// during loadConfig when the stored language is selected.
        /// </summary>
        private void langOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (changeLang != null)
            {
                changeLang((langOption.SelectedItem as ComboBoxItem).Tag.ToString());
            }
            try
            {
                var newItem = langOption.SelectedItem as ComboBoxItem;
                if (newItem.Tag != null)
                {
                    // configs is updated without its own saveConfig call. The interval reselection
                    // just below raises that box's handler, which saves the whole table.
                    configs["Language"] = newItem.Tag.ToString();
                    init_comboBox_timeLapseInterval();
                    if (configs.ContainsKey("TimelapseInterval"))
                    {
                        int savedTimeInSec = int.Parse(configs["TimelapseInterval"]);
                        restoreTimeIntervalSetting(savedTimeInSec.ToString());
                    }
                }
            }
            catch (Exception)
            {

            }
            try
            {
                if (liveAudioComboBox != null)
                {
                    List<MF_VideoRecording.AudioDevice> audioList = liveAudioComboBox.ItemsSource as List<MF_VideoRecording.AudioDevice>;
                    audioList[0].AudioName = Application.Current.Resources["lang_mic_auto"].ToString();
                    audioList[1].AudioName = Application.Current.Resources["lang_mic_none"].ToString();
                    var indexs = liveAudioComboBox.SelectedIndex;
                    // Resetting ItemsSource to null and back makes each box re-read the renamed
                    // AudioName values. The null step clears the selection, so the selection
                    // handler fires once with -1 and again with the restored index, which ends up
                    // as the saved value.
                    liveAudioComboBox.ItemsSource = null;
                    liveAudioComboBox.ItemsSource = audioList;
                    liveAudioComboBox.DisplayMemberPath = "AudioName";
                    liveAudioComboBox.SelectedIndex = indexs;
                    indexs = recordAudioComboBox.SelectedIndex;
                    recordAudioComboBox.ItemsSource = null;
                    recordAudioComboBox.ItemsSource = audioList;
                    recordAudioComboBox.DisplayMemberPath = "AudioName";
                    recordAudioComboBox.SelectedIndex = indexs;
                }
            }
            catch (Exception)
            {

            }
        }

        private void snapRepeat_Checked(object sender, RoutedEventArgs e)
        {
            configs["SnapshotRepeated"] = "True";
            saveConfig();
        }

        private void snapRepeat_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["SnapshotRepeated"] = "False";
            saveConfig();
        }

        /// <summary>
        /// The checks are independent: if several items reported IsSelected the last one wins. With
        /// none selected, the stored rate is kept and the table is saved anyway.
        /// </summary>
        private void SlowMotionRateComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (slowMotionFactor_2.IsSelected)
            {
                configs["SlowMotionRate"] = "2";
            }
            if (slowMotionFactor_3.IsSelected)
            {
                configs["SlowMotionRate"] = "3";
            }
            if (slowMotionFactor_4.IsSelected)
            {
                configs["SlowMotionRate"] = "4";
            }
            if (slowMotionFactor_5.IsSelected)
            {
                configs["SlowMotionRate"] = "5";
            }
            saveConfig();
        }


        /// <summary>
        /// The RTMP button stores its value on Checked, while the YouTube button uses Click.
        /// Setting the YouTube button from code therefore stores nothing.
        /// </summary>
        private void LiveBroadcastRtmpRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            configs["LiveBroadcastType"] = "RtmpServer";
            saveConfig();
        }

        private void LiveBroadcastYoutubeRadioButton_Click(object sender, RoutedEventArgs e)
        {
            configs["LiveBroadcastType"] = "Youtube";
            saveConfig();
        }

        /// <summary>
        /// "splitSnapshot" is persisted as "snap"; every other mode name is stored unchanged.
        /// </summary>
        public void change_functionMode(string funcName)
        {
            if (funcName == "splitSnapshot")
            {
                configs["FunctionMode"] = "snap";
            }
            else
            {
                configs["FunctionMode"] = funcName;
            }
            saveConfig();
        }

        private void bitrateOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            configs["bitrateOption"] = (bitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
            saveConfig();
        }

        /// <summary>
        /// These getters read the current selection's Tag rather than configs. With nothing
        /// selected, the cast yields null and the call throws.
        /// </summary>
        public string getBitrateOption()
        {
            return (bitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
        }


        public string getTimelapseBitrateOption()
        {
            return (timelapseBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
        }

        public string getSlowMotionBitrateOption()
        {
            return (slowMotionBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
        }

        private void timelapseBitrateOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            configs["timelapseBitrateOption"] = (this.timelapseBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
            saveConfig();
        }

        private void slowMotionBitrateOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            configs["slowMotionBitrateOption"] = (this.slowMotionBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
            saveConfig();
        }

        private void hd_snapshot_Checked(object sender, RoutedEventArgs e)
        {
            configs["hd_snapshot"] = "True";
            saveConfig();
        }

        private void hd_snapshot_Unchecked(object sender, RoutedEventArgs e)
        {
            configs["hd_snapshot"] = "False";
            saveConfig();
        }

        /// <summary>
        /// A null selection throws inside the try and skips saving. A selected item with a null Tag
        /// leaves configs unchanged, but saveConfig still runs.
        /// </summary>
        private void shareStreamBitrateOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                var newItem = shareStreamBitrateOption.SelectedItem as ComboBoxItem;
                if (configs != null)
                {
                    if (newItem.Tag != null)
                    {
                        configs["shareStreamBitrateOption"] = newItem.Tag.ToString();
                    }
                }
                saveConfig();
            }
            catch (Exception)
            {

            }

        }

        public string getShareStreamBitrateOption()
        {
            return (shareStreamBitrateOption.SelectedItem as ComboBoxItem).Tag.ToString();
        }

        private void revokeAtGoogle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start("https://security.google.com/settings/security/permissions");
        }

        /// <summary>
        /// Rebuilds the paired-device panel from SettingConfig.loadPairConfigs. Each key is passed
        /// as the ID and each value as the display name, and every row gets upPair_iDocCam as its
        /// unpair callback. The placeholder label shows only when no rows were added.
        /// </summary>
        public void refresh_iDocCamPairedList()
        {
            iDocCamPairedList.Children.Clear();
            Dictionary<string, string> _pairList = SettingConfig.loadPairConfigs();
            for (int i = 0; i < _pairList.Keys.Count; i++)
            {
                string id_key = _pairList.Keys.ElementAt(i);
                string name_value = _pairList[id_key];
                MainWindowController.IDocCamListItem list_item = new MainWindowController.IDocCamListItem();
                list_item.setName_ID(name_value, id_key);
                list_item.unpairIDocCam = new MainWindowController.IDocCamListItem.deleUnpairIDocCam(upPair_iDocCam);
                iDocCamPairedList.Children.Add(list_item);
            }
            if (iDocCamPairedList.Children.Count == 0)
            {
                noPairedDeviceLabel.Visibility = Visibility.Visible;
            }
            else
            {
                noPairedDeviceLabel.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only posts the unpair notification carrying the ID; the panel itself is not changed
        /// here.
        /// </summary>
        private void upPair_iDocCam(string uuid)
        {
            try
            {
                NSNotificationCenter.defaultCenter.postNotification("Unpair_iDocCamWebRTC", null, uuid);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Matches the notification-observer signature. Notifications can arrive off the UI thread,
        /// so the rebuild runs through Dispatcher.Invoke.
        /// </summary>
        private void refresh_iDocCamList(string notificationName, object sender, object userInfo)
        {
            this.Dispatcher.Invoke(() =>
            {
                refresh_iDocCamPairedList();
            });
        }

        /// <summary>
        /// Whatever value is stored, the production handler is then called, so each construction
        /// rewrites signalServer with the production address when the key exists. If the key is
        /// missing, GetValue on the null key throws and nothing is written.
        /// </summary>
        void loadInitSignalServer()
        {
            try
            {
                RegistryKey settingKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingRegPath);
                var settingValue = settingKey.GetValue("signalServer");
                production_signalServer_Checked(null, null);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// signalServer lives outside configs, so saveConfig and loadAppConfig neither overwrite
        /// nor read it. OpenSubKey with ReadWriteSubTree opens the key writable. A missing key
        /// gives null, and the catch skips the write.
        /// </summary>
        private void test_signalServer_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RegistryKey settingKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                settingKey.SetValue("signalServer", "ws://rtc.dormetro.com:8082");
                settingKey.Close();
            }
            catch (Exception)
            {
            }
        }

        private void production_signalServer_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RegistryKey settingKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(settingRegPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
                settingKey.SetValue("signalServer", "wss://rtc.dormetro.com/wss");
                settingKey.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Per-user registry path shared by loading, saving and both signal-server writers. Being
        /// static, it is the same key for every instance.
        /// </summary>
        public static string settingRegPath = "Software\\DORMETRO\\Visualizer\\Settings";
    }
}
