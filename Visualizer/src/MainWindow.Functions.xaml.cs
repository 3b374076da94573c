/*
 * Part of the main window that switches the app between its function modes, swaps the interface
 * language at run time, keeps the picture-in-picture button in step with the camera list,
 * straightens the view by deskew, and runs a periodic document-outline detector for the scan mode.
 * FuncChange is the hub: it first unwinds the old mode (freeze, split view, QR scanning, timers)
 * and then shows only the buttons of the new one. It keeps shared state in fields such as
 * currFunc, the stream observers of ICCameraStreamProxy.sharedProxy, scanDocTimer and
 * g_resultVectorOfPoint. The scan timer stops itself on each tick and restarts when done, and
 * FuncChange clears that timer on every mode switch.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using com.dormetro.windows.CameraKit;
using com.dormetro.windows.CustomControlKit;
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using ICNetCameraIDocCam = com.dormetro.windows.CameraKit.ICCameraWirelessIDocCam;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Straightens the live view once. The on-screen frame goes to the deskew detector, any
        /// angle it reports is added to the quick-rotate control, and the rotation and zoom are
        /// then re-applied.
        /// </summary>
        private void AutoRotateTry()
        {
            Bitmap bmp = getEyeVisibleBitmap();
            // With no visible frame there is nothing to measure, so neither the angle nor the view
            // is touched.
            if(bmp==null)
                return;      
            int moreAngle=0;
            com.dormetro.windows.EmguCVKit.ICDeskewDetection.DeskewDetection(bmp,out moreAngle);
            // A zero angle leaves the rotate control as it is, but the rotation and zoom below are
            // re-applied in either case.
            if(moreAngle != 0)
                quickRotateUI.setMoreAngle(moreAngle);      
            apply_rotate_and_zoom_factor();
           
        }

        /// <summary>
        /// Rebuilds the main window's resolution list by calling the extended version with true.
        /// </summary>
        private void updateResolutionList()
        {
            updateResolutionList_EX(true);
        }

        /// <summary>
        /// Loads the string dictionary for langStr, sets the window font, and re-applies tooltips
        /// and accessible names. Those were set as plain strings, so they do not follow the new
        /// dictionary by themselves.
        /// </summary>
        private void do_changeLang(string langStr)
        {

            // The Korean-only dealer info and logo are reset to their default hidden state before
            // the switch. Any exception from these controls is ignored, so the language change
            // still goes on.
            try
            {
                settingPage.koreaDealerInformation.Visibility = Visibility.Collapsed;
                titleUserControl.koreaLogo.Visibility = Visibility.Collapsed;
                titleUserControl.logoCanvas.Width = 40;
            }
            catch (Exception e)
            {

            }
            //聲明一個資源顯示的控件
            ResourceDictionary langRd = new ResourceDictionary();
            // Tahoma is the default font. Only the two Chinese cases override it with PMingLiU.
            this.FontFamily = new System.Windows.Media.FontFamily("Tahoma");

            // appLang keeps the requested code as given, even when the switch below falls back to
            // English for it.
            appLang = langStr;
            switch (langStr)
            {
                case "en":
                case "en-US":
                    //新建一個新的資源字典
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
                case "zh-tw":
                    this.FontFamily = new System.Windows.Media.FontFamily("PMingLiU");
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_zh-tw.xaml");
                    break;
                case "zh-cn":
                    this.FontFamily = new System.Windows.Media.FontFamily("PMingLiU");
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_zh-cn.xaml");
                    break;
                case "ja":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_ja.xaml");
                    break;
                case "fr":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_fr.xaml");
                    break;
                case "de":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_de.xaml");
                    break;
                case "es":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_es.xaml");
                    break;
                case "it":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_it.xaml");
                    break;
                // Korean also shows the dealer information and the Korean logo, and widens the
                // logo canvas from 40 to 80 to fit it.
                case "ko":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_ko.xaml");
                    settingPage.koreaDealerInformation.Visibility = Visibility.Visible;
                    titleUserControl.koreaLogo.Visibility = Visibility.Visible;
                    titleUserControl.logoCanvas.Width = 80;
                    break;
                case "fi":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_fi.xaml");
                    break;
                case "nl":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_nl.xaml");
                    break;
                case "ru":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_ru.xaml");
                    break;
                case "th":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_th.xaml");
                    break;
                case "uk":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_uk.xaml");
                    break;
                case "pl":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_pl.xaml");
                    break;
                case "ro":
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_ro.xaml");
                    break;
                // Any code not listed, such as "pt", loads the English dictionary.
                default:
                    //新建一個新的資源字典
                    langRd.Source = new Uri("pack://application:,,,/lang/lang_en.xaml");
                    break;
            }

            // The loop walks backwards so that RemoveAt does not shift entries that have not been
            // checked yet. Every dictionary whose source contains "lang/lang_" is dropped before
            // the new one is added, so only one language stays merged. When the application has no
            // merged dictionaries at all, nothing is removed or added.
            if (Application.Current.Resources.MergedDictionaries.Count > 0)
            {
                for (int i = Application.Current.Resources.MergedDictionaries.Count - 1; i >= 0; i--)
                {
                    if (Application.Current.Resources.MergedDictionaries[i].Source.OriginalString.Contains("lang/lang_"))
                    {
                        Application.Current.Resources.MergedDictionaries.RemoveAt(i);
                    }
                }
                Application.Current.Resources.MergedDictionaries.Add(langRd);
            }

            ICImageButton freezeMenu = menuTool.freezeMenu;
            // A freeze tag of "off" means the view is live, so the button offers "Freeze". Any
            // other tag offers "Unfreeze".
            if (freezeMenu.Tag.ToString() == "off")
            {
                ToolTipService.SetToolTip(freezeMenu, Application.Current.Resources["lang_Freeze"].ToString());
                AutomationProperties.SetName(freezeMenu, Application.Current.Resources["lang_Freeze"].ToString());
            }
            else
            {
                ToolTipService.SetToolTip(freezeMenu, Application.Current.Resources["lang_Unfreeze"].ToString());
                AutomationProperties.SetName(freezeMenu, Application.Current.Resources["lang_Unfreeze"].ToString());
            }
            // The split-view panes have their own camera selectors. Their iDocCam labels are
            // refreshed too, and any error there is ignored.
            cameraSelection?.refresh_iDocCam_lang();
            try
            {
                splitWindowControl_left?.cameraSelection?.refresh_iDocCam_lang();
                splitWindowControl_right?.cameraSelection?.refresh_iDocCam_lang();
            }
            catch (Exception e_)
            {
            }

            // The scan button's tooltip follows its tag: "on" shows the auto-crop text, anything
            // else shows manual select.
            if (scanDocControlBtn.Tag.ToString() == "on")
            {
                ToolTipService.SetToolTip(scanDocControlBtn, Application.Current.Resources["lang_AutoCrop"].ToString());
                AutomationProperties.SetName(scanDocControlBtn, Application.Current.Resources["lang_AutoCrop"].ToString());
            }
            else
            {
                ToolTipService.SetToolTip(scanDocControlBtn, Application.Current.Resources["lang_ManualSelect"].ToString());
                AutomationProperties.SetName(scanDocControlBtn, Application.Current.Resources["lang_ManualSelect"].ToString());
            }

            // Recording state is read from the button image: the stop image means a recording is
            // running.
            if (recordBtnImg.Source == funcStop)
            {
                ToolTipService.SetToolTip(recordBtn, Application.Current.Resources["lang_Stop"].ToString());
            }
            if (recordBtnImg.Source == funcRecord)
            {
                ToolTipService.SetToolTip(recordBtn, Application.Current.Resources["lang_Record"].ToString());
            }

            if (slowMotionBtnImg.Source == funcStop)
            {
                ToolTipService.SetToolTip(slowMotionBtn, Application.Current.Resources["lang_Stop"].ToString());
            }
            if (slowMotionBtnImg.Source == funcSlowMotion)
            {
                ToolTipService.SetToolTip(slowMotionBtn, Application.Current.Resources["lang_SlowMotion"].ToString());
            }
            if (timeLapseBtnImg.Source == timeLapseStop)
            {
                ToolTipService.SetToolTip(timeLapseBtn, Application.Current.Resources["lang_Stop"].ToString());
            }
        }

        /// <summary>
        /// Enables or disables the picture-in-picture button from the camera count. The work runs
        /// synchronously on the UI thread through Dispatcher.Invoke, so it can be called from any
        /// thread.
        /// </summary>
        private void refreshEnablePIPFunc()
        {
            this.Dispatcher.Invoke(() =>
            {
                if (cameraSelection.cameraList.Items.Count > 0)
                {
                    // Split snapshot keeps PIP disabled, so with cameras present this returns
                    // without touching the button.
                    if (currFunc == "splitSnapshot")
                    {
                        return;
                    }

                    pipFuncBtn.IsEnabled = true;

                    // isPipShow and the button's active look are synced to whether the PIP panel
                    // is open now.
                    if (pipSelection.Visibility == Visibility.Visible)
                    {
                        isPipShow = true;
                        pipFuncBtn.IsAction = true;
                    }
                    else
                    {
                        isPipShow = false;
                        pipFuncBtn.IsAction = false;
                    }
                }
                else
                {
                    // The button field can still be unset here, so it is taken from the title bar
                    // before use.
                    if (pipFuncBtn == null)
                    {
                        pipFuncBtn = titleUserControl.pipFunBtn;
                    }
                    pipFuncBtn.IsEnabled = false;
                    pipFuncBtn.IsAction = false;
                    pipSelection.Visibility = Visibility.Collapsed;

                    //取消pip的相機observer
                    if (nowPipCamera != null)
                    {
                        // With no cameras left, the PIP camera's frames are no longer sent to
                        // update_pipImage.
                        ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowPipCamera, update_pipImage);
                    }
                }
            });
        }
        /// <summary>
        /// Switches the window to the function named funcName. The old mode is unwound first: the
        /// function list closes, the split panes hide, freeze is lifted and the main stream is
        /// restored after split snapshot. If the name equals currFunc it returns there. Otherwise
        /// it resets the shared UI, shows the new mode's controls and tells the settings page.
        /// </summary>
        private void FuncChange(string funcName)
        {
            //關閉功能列表
            if (showMainFuncBtn.Tag.ToString() == "on")
            {
                // Calling the toggle handler with an "on" tag closes the open function list.
                showMainFuncBtn_Click(null, null);
            }
            splitWindowControl_left.Visibility = Visibility.Collapsed;
            splitWindowControl_right.Visibility = Visibility.Collapsed;


            ICImageButton freezeMenu_ = menuTool.freezeMenu;
            // A frozen view is unfrozen on any switch except into split snapshot. This also runs
            // when the same function is picked again, because the early return comes later.
            if(freezeMenu_.Tag.ToString() == "on" && funcName != "splitSnapshot")
            {
                if(currFunc != "splitSnapshot")
                { 
                    // Outside split snapshot, the freeze button's own handler toggles the freeze
                    // off.
                    freezeBtn_Click(null, null);
                }
                if(currFunc == "splitSnapshot")
                {
                    // Coming from split snapshot, the freeze menu is put back to its "off" look by
                    // hand and the UI is reset to live view.
                    freezeMenu_.Tag = "off";
                    freezeMenu_.Image = img_freeze_off;
                    freezeMenu_.Foreground = menuOffColor;
                    resetUItoNonFreeze(); 
                }
            }


            // Leaving split snapshot: the main stream observer removed on entry is added again,
            // and auto exposure is turned on.
            if (currFunc == "splitSnapshot" && funcName != "splitSnapshot" && nowUsingCamera != null)
            {
                // The EV-lock state is read before auto exposure is forced on, so it can be
                // restored afterwards.
                bool isLockOn = false;
                if ((bool)exposureSelection.isEvLock.IsChecked)
                {
                    isLockOn = true;
                }
                nowUsingCamera.setAutoExposure(true);
                splitWindowControl_left.loadingCamera = true;
                splitWindowControl_right.loadingCamera = true;
                ICCameraStreamProxy.sharedProxy.addStreamObserver(nowUsingCamera, cb_streamObserverEX, true);
                // A running loading timer is stopped and dropped first, so only one
                // DisableLoadingCameraTimer_Tick cycle is pending. The new one fires after 2
                // seconds.
                if (disableLoadingCameraTimer != null)
                {
                    this.disableLoadingCameraTimer.Stop();
                    this.disableLoadingCameraTimer = null;
                }

                this.disableLoadingCameraTimer = new DispatcherTimer();
                this.disableLoadingCameraTimer.Tick += new EventHandler(DisableLoadingCameraTimer_Tick);
                this.disableLoadingCameraTimer.Interval = TimeSpan.FromSeconds(2);
                this.disableLoadingCameraTimer.Start();

                if (isLockOn)
                {
                    // When EV lock was on, a 1-second timer calls RollbackEvLockTimer_Tick after
                    // the auto-exposure change.
                    DispatcherTimer delayTimer1 = new DispatcherTimer();
                    delayTimer1.Tick += new EventHandler(RollbackEvLockTimer_Tick);
                    delayTimer1.Interval = TimeSpan.FromSeconds(1);
                    delayTimer1.Start();
                }
               
            }

            // Picking the current function again stops here, after the freeze and function-list
            // cleanup above.
            if (currFunc == funcName)
            {
                return;
            }


            if (currFunc == "qrcode")
            {
                // An active QR scan is stopped through its own handler while currFunc still says
                // "qrcode".
                if (qrcodeBtn.Tag.ToString() == "on")
                {//關閉
                    qrcodeBtn_Click(null, null);
                }
            }

            // currFunc changes only after every check above that needs the old mode has run.
            currFunc = funcName;

            force_disable_superResolution();
            refresh_superResolutionBtn();

            // The split-snapshot button is taken from the title bar if it is not set yet. It loses
            // its active look in every mode except split snapshot.
            if (funcName != "splitSnapshot")
            {
                if (split_snapshotModeBtn == null)
                {
                    split_snapshotModeBtn = titleUserControl.split_snapshotModeBtn;
                }
                split_snapshotModeBtn.IsAction = false;
            }

            if (shareStreamBtn == null)
            {
                shareStreamBtn = titleUserControl.shareStreamBtn;
            }
            shareStreamBtn.IsEnabled = true;

            // Any recording pause state is reset to "off" on a mode switch.
            recordPauseBtn.Tag = "off";
            recordPauseBtnImg.Source = recordPauseImg_off;

            leftTool.Visibility = Visibility.Visible;
            titleUserControl.cameraStatusButton.IsEnabled = true;

            splitWindowControl_left.refMainWindow = this;
            splitWindowControl_right.refMainWindow = this;

            splitWindowControl_left.Name = "splitWindowControl_left";
            splitWindowControl_right.Name = "splitWindowControl_right";

            freezeMenu_.Visibility = Visibility.Visible;
            qrCodeMask.Visibility = Visibility.Collapsed;
            scanPanelCanvas.Visibility = Visibility.Collapsed;
            disableBtnMask.Visibility = Visibility.Collapsed;
            magnifierContainer.Visibility = Visibility.Collapsed;
            magnifierImage.Visibility = Visibility.Collapsed;
            readingLine.Visibility = Visibility.Collapsed;
            stopMotionTransparentImage.Visibility = Visibility.Collapsed;
            magnifierContainer.Visibility = Visibility.Collapsed;
            magnifierContainer.Background = new SolidColorBrush(Colors.Transparent);
            magnifierImage.Visibility = Visibility.Collapsed;
            magnifierContainer.Clip = null;

            readingLine.Visibility = Visibility.Collapsed;
            readingLineRedDot.Visibility = Visibility.Visible;
            readingAidMask.Visibility = Visibility.Collapsed;
            cur_ReadingLineYellowRectMode = 0;
            readingLineYellowRect.Height = 0;
            scanRatioSelection.Visibility = Visibility.Collapsed;
            ttsLangSelection.Visibility = Visibility.Collapsed;

            showMainFuncBtnBorder.Visibility = Visibility.Visible;

            // The masking tool height goes back to its default for every mode.
            maskingToolHeight_parameter = maskingToolHeight_parameter_default;

            // Any scan-document timer is stopped here for every switch. The scanDoc branch then
            // starts a fresh one, so outline detection only runs in scan mode.
            if (scanDocTimer != null)
            {
                scanDocTimer.Stop();
                scanDocTimer = null;
            }

            // Split snapshot turns PIP off and closes an open PIP panel through its click handler.
            // Every other mode re-checks PIP from the camera list.
            if (funcName == "splitSnapshot")
            {
                pipFuncBtn.IsEnabled = false;
                if (pipSelection.Visibility == Visibility.Visible)
                {
                    PipFuncBtn_Click(null, null);
                }
            }
            else
            {
                refreshEnablePIPFunc();
            }

            // The split-snapshot toggle can only be used from snapshot mode or from split snapshot
            // itself.
            if (funcName == "splitSnapshot"  || funcName == "snap")
            {
                split_snapshotModeBtn.IsEnabled = true;
            }
            else
            {
                split_snapshotModeBtn.IsEnabled = false;
            }

            // Every function button in funcCanvas is hidden here. Each branch below then shows
            // only its own buttons.
            foreach (UIElement child in funcCanvas.Children)
            {
                child.Visibility = Visibility.Collapsed;
            }

            drawingEraserSettingBtn.Visibility = Visibility.Collapsed;
            drawingPenSettingBtn.Visibility = Visibility.Collapsed;
            drawingPenBtn.Visibility = Visibility.Collapsed;
            recordMicBtn.Visibility = Visibility.Collapsed;
            menuTool.mirrorMenu.IsEnabled = true;

            // The HD snapshot button takes the place of the normal one only when all of these
            // hold: the camera is an iDocCam, HD snapshot is checked, the snapshot timer slider is
            // 0, and the camera has the aladdinHDCamera capability. Otherwise the normal button
            // shows.
            if (funcName == "snap")
            {
                drawingPenBtn.Visibility = Visibility.Visible;
                snapshotBtn.Visibility = Visibility.Visible;
                bool isHDChecked = settingPage.hd_snapshot.IsChecked == true;
                if ((nowUsingCamera is ICNetCameraIDocCam) && isHDChecked && settingPage.SnapshotTimerSlider.Value == 0)
                {
                    snapshotHdBtn.Visibility = Visibility.Visible;
                    if ((nowUsingCamera is ICNetCameraIDocCam) && (!nowUsingCamera.hasCapability(ICCamera.Capability.aladdinHDCamera)))
                    {
                        snapshotBtn.Visibility = Visibility.Visible;
                        snapshotHdBtn.Visibility = Visibility.Collapsed;
                    }
                }
                drawingPenBtn.Visibility = Visibility.Visible;
                // The pen and eraser settings appear only when the pen was left on.
                if (drawingPenBtn.Tag.ToString() == "on" )
                {
                    drawingPenSettingBtn.Visibility = Visibility.Visible;
                    drawingEraserSettingBtn.Visibility = Visibility.Visible;

                }
                refreshEnablePIPFunc();
                snapshotBtn.Focus();
                // For an iDocCam this decision sets both buttons outright, so neither one stays
                // from the block above.
                if (nowUsingCamera is ICNetCameraIDocCam)
                {
                    if (settingPage.hd_snapshot.IsChecked == true &&  settingPage.SnapshotTimerSlider.Value == 0)
                    {
                        snapshotBtn.Visibility = Visibility.Collapsed;
                        snapshotHdBtn.Visibility = Visibility.Visible;
                        if ((nowUsingCamera is ICNetCameraIDocCam) && (!nowUsingCamera.hasCapability(ICCamera.Capability.aladdinHDCamera)))
                        {
                            snapshotBtn.Visibility = Visibility.Visible;
                            snapshotHdBtn.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        snapshotBtn.Visibility = Visibility.Visible;
                        snapshotHdBtn.Visibility = Visibility.Collapsed;
                    }
                }
            }
            else if (funcName == "record")
            {
                quickRotateUI.Visibility = Visibility.Collapsed;
                recordBtn.Visibility = Visibility.Visible;
                recordMicBtn.Visibility = Visibility.Visible;
                freezeMenu_.Visibility = Visibility.Collapsed;
                refreshEnablePIPFunc();
                recordBtn.Focus();
            }
            else if (funcName == "slowMotion")
            {
                // Slow motion hides quick rotate, turns mirroring off, and hides freeze.
                quickRotateUI.Visibility = Visibility.Collapsed;
                menuTool.mirrorMenu.IsEnabled = false;
                slowMotionBtn.Visibility = Visibility.Visible;
                freezeMenu_.Visibility = Visibility.Collapsed;
                slowMotionBtn.Focus();
            }
            else if (funcName == "liveBroadcast")
            {
                liveBroadcastBtn.Visibility = Visibility.Visible;
                liveBroadcastBtn.Focus();
            }
            else if (funcName == "timeLapse")
            {
                quickRotateUI.Visibility = Visibility.Collapsed;
                timeLapseBtn.Visibility = Visibility.Visible;
                freezeMenu_.Visibility = Visibility.Collapsed;
                timeLapseBtn.Focus();
            }
            else if (funcName == "qrcode")
            {
                qrCodeMask.Visibility = Visibility.Visible;
                // The QR mask is sized to the container's current ActualWidth and ActualHeight.
                qrCodeMask.maskRefresh(container.ActualWidth, container.ActualHeight);
                qrcodeBtn.Visibility = Visibility.Visible;
                scanCodeType_bar_Btn.Visibility = Visibility.Visible;
                scanCodeType_qr_Btn.Visibility = Visibility.Visible;
                freezeMenu_.Visibility = Visibility.Collapsed;

                // In barcode mode the QR framing mask is hidden again right after being shown.
                if (now_scanCodeType == "barcode")
                {
                    qrCodeMask.Visibility = Visibility.Collapsed;
                }

                qrcodeBtn.Focus();
                showInfoStr(Application.Current.Resources["lang_press_btn_to_start_scan"].ToString(), 1500);

                refreshScanCodeUI();
            }
            else if (funcName == "scanDoc")
            {
                // If auto-crop is on, its handler is called to toggle it off, so the mode starts
                // from the other state.
                if (scanDocControlBtn.Tag.ToString() == "on")
                {
                    //關閉
                    scanDocControlBtn_Click(null, null);
                }
                scanDocBtn.Visibility = Visibility.Visible;
                scanDocSaveRatioBtn.Visibility = Visibility.Visible;
                scanDocControlBtn.Visibility = Visibility.Visible;
                pdfBtn.Visibility = Visibility.Visible;


                if (scanDocTimer != null)
                {
                    scanDocTimer.Stop();
                    scanDocTimer = null;
                }

                // Outline detection runs on a 1000 ms DispatcherTimer that calls
                // ScanDocTimer_Tick.
                scanDocTimer = new DispatcherTimer();
                scanDocTimer.Interval = TimeSpan.FromMilliseconds(1000);
                scanDocTimer.Tick += ScanDocTimer_Tick;
                scanDocTimer.Start();

                freezeMenu_.Visibility = Visibility.Collapsed;


                scanDocBtn.Focus();
                // The promo view's own method decides whether to show on this entry to scan mode.
                // It is skipped when no promo engine exists.
                m_SnapCapturePromoEngine?.ShowViewIfFirstEnterScanMode();

            }
            else if (funcName == "textToSpeech")
            {
                textToSpeechBtn.Visibility = Visibility.Visible;
                textToSpeechLangBtn.Visibility = Visibility.Visible;
                
                textToSpeechBtn.Focus();
            }
            else if (funcName == "magnifier")
            {
                magnifierBtn.Visibility = Visibility.Visible;
                // The magnifier starts at "3x" with a black backdrop. The reading line and its red
                // dot are hidden.
                magnifierBtn.Tag = "3x";
                magnifierBtnImg.Source = magnifierBtnOn_img;
                magnifierContainer.Visibility = Visibility.Visible;
                magnifierContainer.Background = new SolidColorBrush(Colors.Black);
                magnifierImage.Visibility = Visibility.Visible;
                readingLine.Visibility = Visibility.Collapsed;
                readingLineRedDot.Visibility = Visibility.Collapsed;
                // the lens: a third of the view at its centre
                this.UpdateLayout();
                magnifierContainer.Clip = new RectangleGeometry(new Rect(magnifierContainer.ActualWidth / 3, magnifierContainer.ActualHeight / 3, magnifierContainer.ActualWidth / 3, magnifierContainer.ActualHeight / 3));
                // A zero-offset manipulation call places the magnified image for the new lens.
                magnifierImage_ManipulationDelta(null, 0, 0);
                
                magnifierBtn.Focus();
            }
            else if (funcName == "stopMotion")
            {
                quickRotateUI.Visibility = Visibility.Collapsed;
                stopMotionTransparentImage.Visibility = Visibility.Visible;
                stopMotionBtn.Visibility = Visibility.Visible;

                // Stop motion starts with its button tagged "on", the making button
                // half-transparent, and the info text hidden.
                stopMotionBtn.Tag = "on";
                stopMotionMakingBtn.Visibility = Visibility.Visible;
                stopMotionMakingBtn.Opacity = 0.5;

                infoTextBlockGrid.Opacity = 0;
                infoTextBlockGrid.Visibility = Visibility.Collapsed;
                    
                stopMotionBtn.Focus();
            }
            else if (funcName == "splitSnapshot")
            {
                if (nowUsingCamera != null)
                {
                    // Entering split snapshot takes the main stream observer off the camera, and
                    // loadingCamera is set. Leaving split snapshot adds the observer back near the
                    // top of this method.
                    ICCameraStreamProxy.sharedProxy.removeStreamObserver(nowUsingCamera, cb_streamObserverEX);
                    loadingCamera = true;
                }

                shareStreamBtn.IsEnabled = false;
                showMainFuncBtnBorder.Visibility = Visibility.Collapsed;
                hideAllSubWindows();

                leftTool.Visibility = Visibility.Collapsed;
                menuTool.Visibility = Visibility.Collapsed;
                split_snapshotBtn.Visibility = Visibility.Visible;

                splitWindowControl_left.Visibility = Visibility.Visible;
                splitWindowControl_right.Visibility = Visibility.Visible;

                splitWindowControl_left.updateResolutionList_EX(true);
                // With two or more cameras, the right pane moves to the next camera so the two
                // halves show different cameras. Otherwise it only rebuilds its resolution list.
                // Both paths then set the right pane's iDocCam resolution.
                if (splitWindowControl_right.cameraSelection.cameraList.Items.Count >= 2)
                {
                    splitWindowControl_right.SelectNextCamera(null, splitWindowControl_right, null);
                    //所以又決定 在切換的時候再設定一次
                    Task.Delay(2000);
                    splitWindowControl_right.set_iDocCam_Resolution();
                }
                else
                {
                    splitWindowControl_right.updateResolutionList_EX(true);
                    //所以又決定 在切換的時候再設定一次
                    Task.Delay(2000);
                    splitWindowControl_right.set_iDocCam_Resolution();
                }

                refreshSplitModeUI();

                // An open camera status panel is closed through its click handler, and the button
                // is disabled while in split view.
                if (titleUserControl.cameraStatusButton.IsAction)
                {
                    titleUserControl.CameraStatusButton_Click(null, null);
                }

                titleUserControl.cameraStatusButton.IsEnabled = false;

            }
            else if (funcName == "masking")
            {
                maskingBtn.Visibility = Visibility.Visible;
                biggerMaskingBtn.Visibility = Visibility.Visible;
                smallerMaskingBtn.Visibility = Visibility.Visible;
                // Masking shows the reading line through its handler, with no sender or event
                // args.
                showReadingLine(null, null);
            }

            // The settings page is told about the new mode. A same-function call never gets here.
            settingPage.change_functionMode(funcName);
        }

        /// <summary>
        /// Splits the window into two panes side by side, each half the window width and the full
        /// height. The right pane is then marked as the right one.
        /// </summary>
        private void refreshSplitModeUI()
        {
            splitWindowControl_left.Width = this.Width / 2;
            splitWindowControl_left.Height = this.Height;
            splitWindowControl_right.Width = this.Width / 2;
            splitWindowControl_right.Height = this.Height;
            splitWindowControl_right.setIamRight();
            


        }




        /// <summary>
        /// Runs one outline-detection pass for scan mode. The timer is stopped at the start and
        /// restarted at the end, so the 1-second wait counts from the end of each pass and passes
        /// cannot pile up.
        /// </summary>
        private void ScanDocTimer_Tick(object sender, object e)
        {
            if (scanDocTimer != null)
                scanDocTimer.Stop();

            Bitmap bmp = getEyeVisibleBitmap();
            if (bmp == null)
            {
                // With no frame yet, the timer is restarted so detection tries again on the next
                // tick.
                scanDocTimer.Start();
                return;
            }
            Image<Bgra, byte> image = bmp.ToImage<Bgra, byte>();

            bool resultIsPollice;
            // The frame is converted to a BGRA Emgu image and searched for a rectangle. A null
            // result means no outline was found.
            VectorOfPoint result = DalriRia.RectangleDetection.PerformRectangleDetection(image, out resultIsPollice);
     

            if (result != null)
            {
                // A found outline is saved in g_resultVectorOfPoint and the miss counter is reset,
                // so one later miss does not hide the overlay.
                g_resultVectorOfPoint = result;
                scanHighLightPolygon.Points.Clear();
                scanDoc_NoResultCount = 0;

                PointF[] points = DalriRia.RectangleDetection.fourVectorOfPoint(result, true);

                // The overlay canvas matches the shown picture. That is the outer container in
                // fill-screen mode, the container's clip bounds when rotated, and otherwise the
                // preview image.
                if (m_isFillScreen)
                {
                    scanPanelCanvas.Width = outerContainer.ActualWidth;
                    scanPanelCanvas.Height = outerContainer.ActualHeight;
                }
                else
                {
                    if (quickRotateUI.getRotate_UI_angle() != 0)
                    {
                        scanPanelCanvas.Width = container.Clip.Bounds.Width;
                        scanPanelCanvas.Height = container.Clip.Bounds.Height;
                    }
                    else
                    {
                        scanPanelCanvas.Width = previewImage.ActualWidth;
                        scanPanelCanvas.Height = previewImage.ActualHeight;
                    }
                }
                scanPanelCanvas.Visibility = Visibility.Visible;
                disableBtnMask.Visibility = Visibility.Collapsed;

                double scaleRatio = 1;
                // Detected points are in bitmap pixels and are scaled by the limiting side. If the
                // window is wider than the frame, the width is used, otherwise the height. For
                // example, a 1600×900 window and a 1920×1080 frame give equal ratios, so the width
                // is used: 1600/1920 = 0.833, and a corner at (960, 540) is placed at (800, 450).
                float winRatio = (float)outerContainer.ActualWidth / (float)outerContainer.ActualHeight;
                float bmpRatio = (float)bmp.Width / (float)bmp.Height;
                if (winRatio >= bmpRatio)
                {
                    scaleRatio = scanPanelCanvas.Width / (double)bmp.Width;
                }
                else
                {
                    scaleRatio = scanPanelCanvas.Height / (double)bmp.Height;
                }

                // Point order maps to the handles: 0 is top-left, 1 top-right, 2 bottom-right, 3
                // bottom-left. Each handle is placed but kept hidden, and points past the fourth
                // are ignored.
                for (int i = 0; i < result.Size; i++)
                {
                    if (i == 0)
                    {
                        Canvas.SetLeft(scanLeftTopThumb, result[i].X * scaleRatio);
                        Canvas.SetTop(scanLeftTopThumb, result[i].Y * scaleRatio);
                        scanLeftTopThumb.Visibility = Visibility.Collapsed;
                    }
                    else if (i == 1)
                    {
                        Canvas.SetLeft(scanRightTopThumb, result[i].X * scaleRatio);
                        Canvas.SetTop(scanRightTopThumb, result[i].Y * scaleRatio);
                        scanRightTopThumb.Visibility = Visibility.Collapsed;
                    }
                    else if (i == 2)
                    {
                        Canvas.SetLeft(scanRightDownThumb, result[i].X * scaleRatio);
                        Canvas.SetTop(scanRightDownThumb, result[i].Y * scaleRatio);
                        scanRightDownThumb.Visibility = Visibility.Collapsed;
                    }
                    else if (i == 3)
                    {
                        Canvas.SetLeft(scanLeftDownThumb, result[i].X * scaleRatio);
                        Canvas.SetTop(scanLeftDownThumb, result[i].Y * scaleRatio);
                        scanLeftDownThumb.Visibility = Visibility.Collapsed;
                    }
                }
                // The region is redrawn only when at least four corners were found.
                if (result.Size >= 4)
                {
                    refreshScanDocRegion();
                }
            }
            else
            {
                scanDoc_NoResultCount++;

                // The overlay is hidden and the stored outline cleared only after two misses in a
                // row, so a single missed frame keeps the last outline on screen.
                if (scanDoc_NoResultCount >= 2)
                {
                    g_resultVectorOfPoint = null;
                    scanPanelCanvas.Visibility = Visibility.Collapsed;
                    disableBtnMask.Visibility = Visibility.Visible;
                }
            }
            result = null;
            // The Emgu image is disposed every pass, so its image memory does not build up at one
            // pass per second.
            image.Dispose();
            image = null;
            bmp = null;
            scanDocTimer.Start();
        }
    }
}
