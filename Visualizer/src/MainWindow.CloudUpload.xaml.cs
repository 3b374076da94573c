using System;
using System.Collections.Specialized;
using System.Windows;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// MainWindow's services: the share stream's MJPEG server, the SnapCapture promotion, the BRIVERIA cloud upload button and list.
    /// </summary>
    public partial class MainWindow : Window
    {
        MJPEGStreamer.MJPEGStreamer mjpegStreamer;
        SnapCapturePromoEngine m_SnapCapturePromoEngine;
        static bool isAskingCloudSignIn = false;
        bool isQuitWhileUploadingConfirmed = false;

        /// <summary>
        /// The refresh runs on the window's dispatcher thread, whichever thread raised the
        /// notification, because it touches WPF controls.
        /// </summary>
        private void OnNotifyCloudUploadStatusChanged(string name, object sender, object userInfo)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                UpdateUploadListButton();
            });
        }

        // an upload was refused for want of a valid sign-in: ask for it again, in the setting page's sign-in window
        private void OnNotifyCloudAuthorizationFailed(string name, object sender, object userInfo)
        {
            this.Dispatcher.InvokeAsync(() =>
            {
                // The flag is static, so it is shared by every MainWindow. A failure that arrives
                // while a prompt is in progress, or while the window is hidden, asks nothing.
                if (isAskingCloudSignIn || !this.IsVisible)
                {
                    return;
                }
                isAskingCloudSignIn = true;
                try
                {
                    // The setting page is shown first, so its sign-in window opens from a page
                    // that is on screen.
                    if (!settingPage.IsVisible)
                    {
                        subMenuVisibility("SettingPage");
                    }
                    settingPage.BriveriaCloudConnectButton_Click(null, null);
                }
                finally
                {
                    // The flag is cleared even when the sign-in throws; otherwise no later failure
                    // could prompt again.
                    isAskingCloudSignIn = false;
                }
            });
        }

        private void UpdateUploadListButton()
        {
            UploadManager.Status status = UploadManager.Shared.CurrentStatus;
            // Only Disabled hides the button, and only Uploading marks it active. Any other status
            // outside the three named ones clears the tooltip.
            uploadListBtn.Visibility = (status == UploadManager.Status.Disabled) ? Visibility.Collapsed : Visibility.Visible;
            uploadListBtn.IsAction = (status == UploadManager.Status.Uploading);
            switch (status)
            {
                case UploadManager.Status.Uploading:
                    uploadListBtn.ToolTip = TryFindResource("lang_BRIVERIA_Uploading");
                    break;
                case UploadManager.Status.HasFailure:
                    uploadListBtn.ToolTip = TryFindResource("lang_BRIVERIA_Failed");
                    break;
                case UploadManager.Status.AllSuccessfullyCompleted:
                    uploadListBtn.ToolTip = TryFindResource("lang_BRIVERIA_Completed");
                    break;
                default:
                    uploadListBtn.ToolTip = null;
                    break;
            }
            // Disabled also closes the list popover, so it is not left open over a collapsed
            // button.
            if (status == UploadManager.Status.Disabled)
            {
                UploadingPopover.Visibility = Visibility.Collapsed;
            }
        }

        // the upload list's actions: an item's retry / cancel, the list's retry all / cancel all / clear, UploadManager's each
        private void uploadListActionBtn_Click(object sender, RoutedEventArgs e)
        {
            FrameworkElement button = (FrameworkElement)sender;
            // Every button needs a Tag, and an unknown Tag does nothing. Retry and cancel need an
            // UploadTaskItem as DataContext, or the cast throws.
            switch (button.Tag.ToString())
            {
                case "retry": UploadManager.Shared.Retry((UploadTaskItem)button.DataContext); break;
                case "cancel": UploadManager.Shared.Cancel((UploadTaskItem)button.DataContext); break;
                case "retryAll": UploadManager.Shared.RetryAll(); break;
                case "cancelAll": UploadManager.Shared.CancelAll(); break;
                case "clear": UploadManager.Shared.ClearInactiveItems(); break;
            }
        }

        // retry all, cancel all and clear follow the list: UploadManager's Has... after each item or status change
        private void UploadTaskItems_Changed(object sender, EventArgs e)
        {
            // An item's PropertyChanged also lands here: its args are not collection args, so the
            // loop walks an empty array. Each new item is hooked so its own changes refresh the
            // buttons too.
            foreach (UploadTaskItem item in (e as NotifyCollectionChangedEventArgs)?.NewItems ?? new UploadTaskItem[0])
            {
                item.PropertyChanged += UploadTaskItems_Changed;
            }
            retryAllUploadsBtn.IsEnabled = UploadManager.Shared.HasRetryableItems;
            cancelAllUploadsBtn.IsEnabled = UploadManager.Shared.HasActiveItems;
            clearUploadsBtn.IsEnabled = UploadManager.Shared.HasClearableItems;
        }

        // closing while files are uploading or have failed: quit only when the user says so
        private void do_AskUserUploadInProgress()
        {
            // A Yes is remembered, so later calls quit without asking. A No leaves the flag false,
            // and the next close asks again.
            if (!isQuitWhileUploadingConfirmed)
            {
                string message = TryFindResource("lang_BRIVERIA_UploadInProgress").ToString();
                isQuitWhileUploadingConfirmed = MessageBox.Show(this, message, this.Title, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
            }
            if (isQuitWhileUploadingConfirmed)
            {
                do_titleBarBtnClick("quit");
            }
        }
    }
}
