/*
 * Handles wireless device pairing and the camera adjustment UI of the main window. Pairing results
 * arrive through savePairSuccess and removePair, which keep the pairDevice map of UUID to name and
 * save it with SettingConfig after each change. A new pairing registers a WebRTC camera with the
 * camera manager; a removal posts a DeviceDetached notification for the matching list entry.
 * initUVC_adjust_range and updateUVC_adjust_range read each image property of nowUsingCamera into
 * the cameraSelection page, falling back to a disabled placeholder range when a read fails.
 * getCameraCapability builds the adjust menu, hideAllSubWindows closes the open panels, and the
 * remaining methods are window event handlers.
 */
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using com.dormetro.windows.LogKit;
using com.dormetro.windows.ToolKit;
using com.dormetro.windows.Visualizer.AnnotationKit;
using CheckUpdateAPI;
using Emgu.CV;
using Emgu.CV.Structure;
using MediaFoundation;
using Microsoft.Win32;
using Newtonsoft.Json;
using Ookii.Dialogs.Wpf;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net.Cache;
using System.Net.NetworkInformation;
using System.Speech.Synthesis;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using ZXing;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Input = System.Windows.Input;
using ICCamerasManager = com.dormetro.windows.CameraKit.ICCameraManager;
using ICNetCamera = com.dormetro.windows.CameraKit.ICCameraWireless;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;
using ICNetCameraIDocCamWebRTC = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCamWebRTC;
using ICCameraV4Ks = com.dormetro.windows.CameraKit.ICCameraV4KSunplus;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Main device settings page; it holds the camera list and the image property sliders that
        /// the adjust-range methods fill in.
        /// </summary>
        public DeviceSettingPage cameraSelection;
        public ResolutionSettingPage resolutionSelection = null;
        public ExposureSettingPage exposureSelection = null;
        public WhitebalanceSettingPage wbSelection=null;
        public FocusSettingPage focusSelection = null;
        public FilterSettingPage filterSelection = null;
        public GridTypeSettingPage gridTypeSettingPage = null;
        /// <summary>
        /// Static, so every MainWindow instance shares one settings page; savePairSuccess reads the
        /// signal server ID from its configs, so it must be set before a pairing completes.
        /// </summary>
        public static SettingPage settingPage = null;
        public VIPenOptionWindow PenOptionWindow;
        public VIEraserOptionWindow EraserOptionWindow;
        /// <summary>
        /// Paired devices keyed by UUID with the device name as value; after each add or remove the
        /// whole map is written back through SettingConfig.savePairConfigs.
        /// </summary>
        public Dictionary<string, string> pairDevice = new Dictionary<string, string>();

        /// <summary>
        /// Records a completed pairing and refreshes the pair status on every camera panel that
        /// currently shows this device. All of the work runs inside Dispatcher.Invoke on the UI
        /// thread, so it may be called from any thread. The surrounding catch discards any
        /// exception that reaches it, so the caller gets no sign that something failed.
        /// </summary>
        public void savePairSuccess(string uuid2, string name2)
        {
            try
            {
                this.Dispatcher.Invoke(new Action(() =>
                {
                    // A UUID that is already paired skips registration, so the same success
                    // reported twice adds no second camera. The panel refresh below still runs for
                    // it.
                    if (!pairDevice.ContainsKey(uuid2))
                    {
                        pairDevice.Add(uuid2, name2);
                        // The map is saved right after the add, so the stored pair list matches
                        // memory before the camera object is built.
                        SettingConfig.savePairConfigs(pairDevice);
                        // The new camera takes the paired name and has no connection details yet.
                        // Only the caller ID and UUID are filled in before it is handed to the
                        // camera manager.
                        ICCamera newAttachCam = new ICNetCameraIDocCamWebRTC(name2, null, ICCamera.WirelessDeviceMode.IDOC_DEVICE_WEBRTC, ICNetCamera.APIFormatType.IDOCCAM_WEBRTC, 1,null);
                        // The caller ID comes from the shared settings page's loginSignalServerID
                        // entry, so this depends on the static settingPage being initialised.
                        string loginSignalServerID = settingPage.getConfigs()["loginSignalServerID"].ToString();//default loginSignalServerID;
                        (newAttachCam as ICNetCameraIDocCamWebRTC).callerID = loginSignalServerID;
                        newAttachCam.UUID = uuid2;
                        ICCamerasManager.sharedManager.add_iDocCam_WebRTC_Device(newAttachCam);
                        // Log messages go out as a Logger notification whose Hashtable holds the
                        // thread ID under "0" and the text under "1".
                        if (ICCamerasManager.IsSupportLog)
                        {
                            Hashtable update_msg = new Hashtable() { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", string.Format("savePairSuccess ----  {0}", uuid2) } };
                            NSNotificationCenter.defaultCenter.postNotification("Logger", this, update_msg);
                        }
                    }
                    // The main panel and the two split-window panels each have their own camera
                    // list. Each is checked on its own, so whichever panels have this UUID
                    // selected get the paired state and lose the pairing animation.
                    if (cameraSelection.cameraList.SelectedItem is ICNetCameraIDocCam && (cameraSelection.cameraList.SelectedItem as ICNetCameraIDocCam).UUID == uuid2)
                    {
                        cameraSelection.noAction_change_iDocCam_Pair_Status(true);
                        cameraSelection.pairingAni_Icon.Visibility = Visibility.Hidden;
                    }
                    if (splitWindowControl_left.cameraSelection.cameraList.SelectedItem is ICNetCameraIDocCam && (splitWindowControl_left.cameraSelection.cameraList.SelectedItem as ICNetCameraIDocCam).UUID == uuid2)
                    {
                        splitWindowControl_left.cameraSelection.noAction_change_iDocCam_Pair_Status(true);
                        splitWindowControl_left.cameraSelection.pairingAni_Icon.Visibility = Visibility.Hidden;
                    }
                    if (splitWindowControl_right.cameraSelection.cameraList.SelectedItem is ICNetCameraIDocCam && (splitWindowControl_right.cameraSelection.cameraList.SelectedItem as ICNetCameraIDocCam).UUID == uuid2)
                    {
                        splitWindowControl_right.cameraSelection.noAction_change_iDocCam_Pair_Status(true);
                        splitWindowControl_right.cameraSelection.pairingAni_Icon.Visibility = Visibility.Hidden;
                    }
   
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Forgets a paired device: it logs, removes the UUID from the map, saves the map and
        /// detaches the live camera. An unknown UUID does nothing. Unlike savePairSuccess, this
        /// runs on the calling thread and not through the dispatcher. name2 is not used.
        /// </summary>
        public void removePair(string uuid2, string name2)
        {
            try
            {
                if (pairDevice.ContainsKey(uuid2))
                {
                    if(ICLog.IsSupportedLog)
                    {
                        Hashtable update_msg = new Hashtable() { { "0", Thread.CurrentThread.ManagedThreadId }, { "1", string.Format("removePair ----  {0}", uuid2) } };
                        NSNotificationCenter.defaultCenter.postNotification("Logger", this, update_msg);
                    }
                    pairDevice.Remove(uuid2);
                    SettingConfig.savePairConfigs(pairDevice);
                    // Detaching comes after the save, so the stored list no longer holds the
                    // device even if the notification handlers fail.
                    detach_iDocCamWebRTC(uuid2);
                }
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Finds the first WebRTC camera in the main panel's list with this UUID and posts
        /// DeviceDetached with that camera as both sender and payload. It returns after the first
        /// match, so only one entry is detached. If nothing matches, no notification is sent.
        /// </summary>
        private void detach_iDocCamWebRTC(string uuid)
        {
            for (int i = 0; i < cameraSelection.cameraList.Items.Count; i++)
            {
                if (cameraSelection.cameraList.Items[i] is ICNetCameraIDocCamWebRTC && uuid == (cameraSelection.cameraList.Items[i] as ICNetCameraIDocCamWebRTC).UUID)
                {
                    NSNotificationCenter.defaultCenter.postNotification("DeviceDetached", (cameraSelection.cameraList.Items[i] as ICCamera), (cameraSelection.cameraList.Items[i] as ICCamera));
                    return;
                }
            }
        }

        /// <summary>
        /// Starts a one-second DispatcherTimer whose single tick redoes the window layout. Each
        /// call creates a new timer, so calling it twice runs the layout twice.
        /// </summary>
        private void timerToRefreshUI()
        {
            DispatcherTimer RefreshTimer = new DispatcherTimer();
            RefreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
            RefreshTimer.Interval = new TimeSpan(0, 0, 0, 1);
            RefreshTimer.Start();
        }

        /// <summary>
        /// The timer is stopped on its first tick, so it works as a one-shot delay.
        /// Window_SizeChanged is then called with null arguments only to recompute the layout.
        /// </summary>
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
            (sender as DispatcherTimer).Stop();
            Window_SizeChanged(null, null);
        }

        // DeviceSettingPage takes (max, min, default, step, current); here step holds Current, def Step and val Default
        private void initUVC_adjust_range()
        {
            // Network cameras expose none of these image properties, so every slider gets the
            // neutral placeholder range (max 1, min -1, default 0, step 1, current 0) without the
            // camera being queried.
            if (nowUsingCamera is ICNetCamera)
            {
                cameraSelection.updateUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                cameraSelection.BrightnessSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Contrast", 1, -1, 0, 1, 0);
                cameraSelection.ContrastSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Gamma", 1, -1, 0, 1, 0);
                cameraSelection.GammaSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Hue", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Saturation", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Sharpness", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
            }
            else { 
                
                // For these two camera types brightness is not read from the device. It gets the
                // placeholder range and stays disabled, while the other properties below are still
                // read.
                if (nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4Ks)
                {
                    cameraSelection.initUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                    cameraSelection.BrightnessSlider.IsEnabled = false;
                }
                else { 
                    try
                    {
                        // Each property block enables its slider before reading the camera. A full
                        // read leaves it enabled, and any getter that throws sends the block to
                        // its catch, which resets the range to the placeholder and disables the
                        // slider.
                        cameraSelection.BrightnessSlider.IsEnabled = true;
                        short max, min, step, def, val;
                        nowUsingCamera.getBrightness(out max, ICCamera.PropertyValueType.Max);
                        nowUsingCamera.getBrightness(out min, ICCamera.PropertyValueType.Min);
                        nowUsingCamera.getBrightness(out step, ICCamera.PropertyValueType.Current);
                        nowUsingCamera.getBrightness(out def, ICCamera.PropertyValueType.Step);
                        nowUsingCamera.getBrightness(out val, ICCamera.PropertyValueType.Default);
                        // Example: a camera reporting max 255, min 0, step 1, default 128 and
                        // current 140 gives initUVC_AdjustRange("Brightness", 255, 0, 128, 1,
                        // 140).
                        cameraSelection.initUVC_AdjustRange("Brightness", max, min, val, def, step);
                    }
                    catch (Exception e1)
                    {
                        cameraSelection.initUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                        cameraSelection.BrightnessSlider.IsEnabled = false;
                    }
                }

                try
                {
                    cameraSelection.ContrastSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getContrast(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getContrast(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getContrast(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getContrast(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getContrast(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.initUVC_AdjustRange("Contrast", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.initUVC_AdjustRange("Contrast", 1, -1, 0, 1, 0);
                    cameraSelection.ContrastSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.GammaSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getGamma(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getGamma(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getGamma(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getGamma(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getGamma(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.initUVC_AdjustRange("Gamma", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.initUVC_AdjustRange("Gamma", 1, -1, 0, 1, 0);
                    cameraSelection.GammaSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getHue(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getHue(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getHue(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getHue(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getHue(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.initUVC_AdjustRange("Hue", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.initUVC_AdjustRange("Hue", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getSaturation(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getSaturation(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getSaturation(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getSaturation(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getSaturation(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.initUVC_AdjustRange("Saturation", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.initUVC_AdjustRange("Saturation", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getSharpness(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getSharpness(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getSharpness(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getSharpness(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getSharpness(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.initUVC_AdjustRange("Sharpness", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.initUVC_AdjustRange("Sharpness", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }
            }
          

            // Power line frequency is read only as the current value and passed as an int. The
            // range arguments are the fixed placeholder, since this setting is a choice and not a
            // slider.
            try
            {
                ICCamera.PowerlineFrequency power;
                nowUsingCamera.getFrequency(out power, ICCamera.PropertyValueType.Current);
                cameraSelection.initUVC_AdjustRange("PowerFrequency", 1, -1, 0, 1, (int)power);
            }
            catch (Exception e1)
            {
                // Collapsed takes the power frequency row out of the layout entirely for cameras
                // that cannot report it.
                cameraSelection.PowerlineFrequencyGrid.Visibility = Visibility.Collapsed;
            }

            try
            {
                // View mode is read only for these two camera types. Hidden, used for every other
                // camera and on failure, keeps the row's layout space, unlike the Collapsed used
                // for power frequency.
                if (nowUsingCamera is ICCameraP2VUltra || nowUsingCamera is ICCameraV4KPro120)
                {
                    ICCamera.ViewMode viewmode;
                    nowUsingCamera.getViewMode(out viewmode);
                    cameraSelection.initUVC_AdjustRange("ViewMode", 1, -1, 0, 1, (int)viewmode);
                    cameraSelection.ViewModeGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    cameraSelection.ViewModeGrid.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e1)
            {
                cameraSelection.ViewModeGrid.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Mirrors initUVC_adjust_range step for step but calls updateUVC_AdjustRange on the page.
        /// It follows the same camera-type branches and placeholder fallbacks, so the two methods
        /// must be changed together.
        /// </summary>
        private void updateUVC_adjust_range()
        {
            if (nowUsingCamera is ICNetCamera)
            {
                cameraSelection.updateUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                cameraSelection.BrightnessSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Contrast", 1, -1, 0, 1, 0);
                cameraSelection.ContrastSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Gamma", 1, -1, 0, 1, 0);
                cameraSelection.GammaSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Hue", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Saturation", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
                cameraSelection.updateUVC_AdjustRange("Sharpness", 1, -1, 0, 1, 0);
                cameraSelection.HueSlider.IsEnabled = false;
            }
            else { 
                
                // As in the init path, brightness is not read for these two camera types and stays
                // disabled with the placeholder range.
                if (nowUsingCamera is ICCameraV4K || nowUsingCamera is ICCameraV4Ks)
                {
                    cameraSelection.updateUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                    cameraSelection.BrightnessSlider.IsEnabled = false;
                }
                else { 
                    try
                    {
                        // The slider is enabled before the read, so it stays enabled only when all
                        // five getter calls succeed.
                        cameraSelection.BrightnessSlider.IsEnabled = true;
                        short max, min, step, def, val;
                        nowUsingCamera.getBrightness(out max, ICCamera.PropertyValueType.Max);
                        nowUsingCamera.getBrightness(out min, ICCamera.PropertyValueType.Min);
                        nowUsingCamera.getBrightness(out step, ICCamera.PropertyValueType.Current);
                        nowUsingCamera.getBrightness(out def, ICCamera.PropertyValueType.Step);
                        nowUsingCamera.getBrightness(out val, ICCamera.PropertyValueType.Default);
                        cameraSelection.updateUVC_AdjustRange("Brightness", max, min, val, def, step);
                    }
                    catch (Exception e1)
                    {
                        cameraSelection.updateUVC_AdjustRange("Brightness", 1, -1, 0, 1, 0);
                        cameraSelection.BrightnessSlider.IsEnabled = false;
                    }
                }

                try
                {
                    cameraSelection.ContrastSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getContrast(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getContrast(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getContrast(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getContrast(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getContrast(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.updateUVC_AdjustRange("Contrast", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.updateUVC_AdjustRange("Contrast", 1, -1, 0, 1, 0);
                    cameraSelection.ContrastSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.GammaSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getGamma(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getGamma(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getGamma(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getGamma(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getGamma(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.updateUVC_AdjustRange("Gamma", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.updateUVC_AdjustRange("Gamma", 1, -1, 0, 1, 0);
                    cameraSelection.GammaSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getHue(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getHue(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getHue(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getHue(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getHue(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.updateUVC_AdjustRange("Hue", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.updateUVC_AdjustRange("Hue", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getSaturation(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getSaturation(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getSaturation(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getSaturation(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getSaturation(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.updateUVC_AdjustRange("Saturation", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.updateUVC_AdjustRange("Saturation", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }

                try
                {
                    cameraSelection.HueSlider.IsEnabled = true;
                    short max, min, step, def, val;
                    nowUsingCamera.getSharpness(out max, ICCamera.PropertyValueType.Max);
                    nowUsingCamera.getSharpness(out min, ICCamera.PropertyValueType.Min);
                    nowUsingCamera.getSharpness(out step, ICCamera.PropertyValueType.Current);
                    nowUsingCamera.getSharpness(out def, ICCamera.PropertyValueType.Step);
                    nowUsingCamera.getSharpness(out val, ICCamera.PropertyValueType.Default);
                    cameraSelection.updateUVC_AdjustRange("Sharpness", max, min, val, def, step);
                }
                catch (Exception e1)
                {
                    cameraSelection.updateUVC_AdjustRange("Sharpness", 1, -1, 0, 1, 0);
                    cameraSelection.HueSlider.IsEnabled = false;
                }
            }
            
            try
            {
                ICCamera.PowerlineFrequency power;
                nowUsingCamera.getFrequency(out power, ICCamera.PropertyValueType.Current);
                // Here the update call passes zeros for every range field, so only the last
                // argument, the current frequency as an int, carries data.
                cameraSelection.updateUVC_AdjustRange("PowerFrequency", 0, 0, 0, 0, (int)power);
            }
            catch (Exception e1)
            {
                cameraSelection.PowerlineFrequencyGrid.Visibility = Visibility.Collapsed;
            }

            try
            {
                if (nowUsingCamera is ICCameraP2VUltra || nowUsingCamera is ICCameraV4KPro120)
                {
                    ICCamera.ViewMode viewmode;
                    nowUsingCamera.getViewMode(out viewmode);
                    // As with power frequency, only the current view mode is passed and the range
                    // fields are zero.
                    cameraSelection.updateUVC_AdjustRange("ViewMode", 0, 0, 0, 0, (int)viewmode);
                    cameraSelection.ViewModeGrid.Visibility = Visibility.Visible;
                }
                else
                {
                    cameraSelection.ViewModeGrid.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e1)
            {
                cameraSelection.ViewModeGrid.Visibility = Visibility.Hidden;
            }          
        }


        /// <summary>
        /// Builds the adjust menu for a camera. Zoom, RotateMirror, Resolution and Filter are
        /// always included. Exposure, Whitebalance and ManualFocus go after Resolution, and Light
        /// goes last, each only when the camera reports that capability. Example: a camera with
        /// only Focus and LampToggle gives Zoom, RotateMirror, Resolution, ManualFocus, Filter,
        /// Light.
        /// </summary>
        private List<MainCenterControl.AdjustMenu> getCameraCapability(ICCamera camera)
        {
            List<MainCenterControl.AdjustMenu> opts = new List<MainCenterControl.AdjustMenu>();
            opts.Add(MainCenterControl.AdjustMenu.Zoom);
            opts.Add(MainCenterControl.AdjustMenu.RotateMirror);
            opts.Add(MainCenterControl.AdjustMenu.Resolution);

            if (camera.hasCapability(ICCamera.Capability.Exposure))
            {
                opts.Add(MainCenterControl.AdjustMenu.Exposure);
            }

            if (camera.hasCapability(ICCamera.Capability.WhiteBalance))
            {
                opts.Add(MainCenterControl.AdjustMenu.Whitebalance);
            }

            if (camera.hasCapability(ICCamera.Capability.Focus))
            {
                opts.Add(MainCenterControl.AdjustMenu.ManualFocus);
            }

            opts.Add(MainCenterControl.AdjustMenu.Filter);

            if(camera.hasCapability(ICCamera.Capability.LampToggle))
            {
                opts.Add(MainCenterControl.AdjustMenu.Light);
            }
            return opts;
        }

        /// <summary>
        /// Hides each of the listed setting windows and overlays that is showing, and returns true
        /// when at least one was open, so a caller can treat the call as consumed. Separate windows
        /// are closed with Hide, while elements inside this window only get their Visibility
        /// changed.
        /// </summary>
        public bool hideAllSubWindows()
        {
            bool boolNeeded = false;
            if (cameraSelection.IsVisible)
            {
                cameraSelection.Hide();
                boolNeeded = true;
            }

            if (quickZoomUI.IsVisible)
            {
                quickZoomUI.Visibility = Visibility.Hidden;
                boolNeeded = true;
            }

            // Closing the rotate or keystone overlay asks the grid page to reapply its filter, so
            // the preview goes back to the filtered view once the overlay is gone.
            if (quickRotateUI.IsVisible)
            {
                quickRotateUI.Visibility = Visibility.Hidden;
                boolNeeded = true;
                gridTypeSettingPage.reApplyFilter();
            }

            if (quickKeystoneUI.IsVisible)
            {
                quickKeystoneUI.Visibility = Visibility.Hidden;
                boolNeeded = true;
                gridTypeSettingPage.reApplyFilter();
            }

            if (resolutionSelection.IsVisible)
            {
                resolutionSelection.Hide();
                boolNeeded = true;
            }

            if (exposureSelection.IsVisible)
            {
                exposureSelection.Hide();
                boolNeeded = true;
            }

            if (wbSelection.IsVisible)
            {
                wbSelection.Hide();
                boolNeeded = true;
            }

            if (focusSelection.IsVisible)
            {
                focusSelection.Hide();
                boolNeeded = true;
            }

            if (filterSelection.IsVisible)
            {
                filterSelection.Hide();
                boolNeeded = true;
            }

            if (settingPage.IsVisible)
            {
                settingPage.Hide();
                boolNeeded = true;
            }

            if (PenOptionWindow.IsVisible)
            {
                PenOptionWindow.Hide();
                boolNeeded = true;
            }

            if (EraserOptionWindow.IsVisible)
            {
                EraserOptionWindow.Hide();
                boolNeeded = true;
            }

            if (deviceCustomFilterSwitch.IsVisible)
            {
                deviceCustomFilterSwitch.Visibility = Visibility.Hidden;
                boolNeeded = true;
            }

            // These panels are tested on their Visibility property and not on IsVisible, so they
            // are caught even when set visible while an ancestor is hidden.
            if (penSettingSelection.Visibility == Visibility.Visible)
            {
                penSettingSelection.Visibility = Visibility.Hidden;
                boolNeeded = true;
            }

            if (eraserSettingSelection.Visibility == Visibility.Visible)
            {
                eraserSettingSelection.Visibility = Visibility.Hidden;
                boolNeeded = true;
            }

            if (gridTypeSettingPage.Visibility == Visibility.Visible)
            {
                gridTypeSettingPage.Visibility = Visibility.Hidden;
                boolNeeded = true;
            }

            // A Tag of "on" means the main function bar is expanded. Calling its click handler
            // toggles it closed through the same path a user click would take.
            if (showMainFuncBtn.Tag.ToString() == "on")
            {
                showMainFuncBtn_Click(null, null);
                boolNeeded = true;
            }

            return boolNeeded;
        }

        /// <summary>
        /// Stops any recording in progress before the window closes. It then detaches the power
        /// mode handler, because SystemEvents is static and would otherwise keep a reference to
        /// this window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            forceStopRecording();
            Microsoft.Win32.SystemEvents.PowerModeChanged -= new PowerModeChangedEventHandler(SystemEvents_PowerModeChanged);
        }

        /// <summary>
        /// Each move of the window recomputes where its dependent windows are placed.
        /// </summary>
        private void Window_LocationChanged(object sender, EventArgs e)
        {
            CalculateWindowsLocation();
        }

        private void LogoButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens a fixed web address through the system shell, which hands it to the default
            // browser.
            Process.Start("http://www.vendor.example");
        }

        #region Zoom Gesture

        /// <summary>
        /// Ends a press on the preview. A tap that was marked as pending is carried out, and the
        /// zoom-drag flag is cleared so the next press starts a new drag. The two checks are
        /// independent, so a release can both run the tap and end a drag.
        /// </summary>
        private void previewImage_PointerReleased(object sender, MouseButtonEventArgs e)
        {
            if (prepareDo_previewImage_Tapped)
            {
                previewImage_Tapped();
            }

            if (isZoomMoving)
            {
                isZoomMoving = false;
            }
        }

        #endregion
    
    }
}
