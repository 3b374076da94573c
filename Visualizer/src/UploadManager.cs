/*
 * Singleton that uploads files to cloud storage through OmniStorManager, tracks each file as an
 * UploadTaskItem in an observable list, and derives one overall Status from those items, the
 * service's authorization and the saved copy-to-cloud setting. Upload builds an item whose
 * UploadAction starts a transfer and stores a CancelAction tied to that transfer's
 * CancellationTokenSource; StartItem runs the action and puts the item first in the list on the UI
 * dispatcher. Progress and result callbacks from the service are passed back to the dispatcher,
 * where HandleUploadProgress and HandleUploadResult update the item and recompute status. Cancel,
 * Retry, clearing and their bulk forms also run on the dispatcher and work through each item's
 * stored actions, which are set to null once they are no longer needed. Each change of
 * CurrentStatus posts a notification, and authentication failures post a separate one.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Windows;
using com.dormetro.windows.ToolKit;
using ICCloudStorage;
using ICCloudStorage.OmniStor;
using ICCloudStorage.OmniStor.Responses;

namespace com.dormetro.windows.Visualizer
{
    public sealed class UploadManager
    {
        public delegate void ItemsUpdatedCallback(List<UploadTaskItem> taskItems);
        public ItemsUpdatedCallback itemsUpdatedCallback;

        public abstract class ICNotification
        {
            public const string CloudUploadStatusChanged = "CloudUploadStatusChanged";
            public const string CloudAuthorizationFailed = "CloudAuthorizationFailed";
        }
        /// <summary>
        /// UpdateStatus tests these in a fixed order: Disabled first, then NoTask, Uploading,
        /// HasFailure and finally AllSuccessfullyCompleted.
        /// </summary>
        public enum Status
        {
            Disabled = 0,
            NoTask,
            Uploading,
            HasFailure,
            AllSuccessfullyCompleted
        }

        private static readonly object lockObj = new object();
        private static UploadManager shared = null;
        /// <summary>
        /// Every read takes the lock, so the instance and its observer registration are created
        /// exactly once.
        /// </summary>
        public static UploadManager Shared
        {
            get
            {
                lock (lockObj)
                {
                    if (shared == null)
                    {
                        shared = new UploadManager();
                    }
                    return shared;
                }
            }
        }
        /// <summary>
        /// The manager inserts and removes items on the dispatcher, except ClearAuthorization,
        /// which clears the list on the caller's thread.
        /// </summary>
        public ObservableCollection<UploadTaskItem> taskItems = new ObservableCollection<UploadTaskItem>();
        readonly OmniStorManager service = OmniStorManagerExtensions.Shared;
        private UploadManager()
        {
            // The field initializer has already set service, so a token persisted by an earlier
            // login is restored before anything else runs.
            var userToken = AppSettings.Shared.BRIVERIACloudUserToken;
            service.UserToken = userToken;
            // Toggling the save-copy setting recomputes status, which moves between Disabled and
            // an active state.
            AppSettings.Shared.AddObserver(AppSettings.Keys.SaveCopyToBRIVERIACloud, OnNotify_SaveCopyToBRIVERIACloudChanged);
        }
        private void OnNotify_SaveCopyToBRIVERIACloudChanged(AppSettings.Keys key, string value)
        {
            Console.WriteLine("key={0} value={1}", key, value);
            UpdateStatus();
        }
        /// <summary>
        /// Starts as Disabled, the enum's zero value, until UpdateStatus first runs.
        /// </summary>
        private Status mStatus;
        public Status CurrentStatus
        {
            get
            {
                return mStatus;
            }
            set {
                // Notifies only on a real change, so repeated UpdateStatus calls that reach the
                // same state post nothing.
                if (mStatus != value)
                {
                    mStatus = value;
                    postStatusChangedNotification();
                }
            }
        }
        public bool CanUpload()
        {
            return CurrentStatus != Status.Disabled;
        }

        public ItemsUpdatedCallback TaskItemsUpdatedCallback { get; set; }

        public bool IsAuthorized { get => service.IsAuthorized; }
        public void AuthorizeBRIVERIA(LoginCredentials input, AuthorizationCallback callback)
        {
            // The caller's callback runs before the token is saved and before status is
            // recomputed; an empty or null token leaves the stored token untouched.
            service.Authorize(input, (result) => {
                callback?.Invoke(result);
                
                var userToken = service.UserToken;
                if(userToken != null && userToken.Length > 0)
                {
                    AppSettings.Shared.BRIVERIACloudUserToken = userToken;
                }
                UpdateStatus();
            });

        }
        /// <summary>
        /// Order matters: clearing the token and setting the flag to false trigger the settings
        /// observer, so status is already Disabled before the items are handled. Started and
        /// in-progress items are cancelled, cancelled and failed items are cleared, completed items
        /// are only dropped, and every item loses its actions before the list is emptied.
        /// </summary>
        public void ClearAuthorization()
        {
            service.ClearAuthorization();
            AppSettings.Shared.BRIVERIACloudUserToken = null;
            AppSettings.Shared.SaveCopyToBRIVERIACloud = false;

            taskItems.ToList().ForEach(task =>
            {
                switch (task.ItemStatus)
                {
                    case UploadTaskItem.Status.Started:
                    case UploadTaskItem.Status.InProgress:
                        task.CancelAction();
                        break;
                    case UploadTaskItem.Status.Cancelled:
                    case UploadTaskItem.Status.Failed:
                        task.ClearAction();
                        break;
                }
                task.UploadAction = null;
                task.CancelAction = null;
                task.ClearAction = null;
            });
            taskItems.Clear();
            UpdateStatus();
        }

        /// <summary>
        /// Example: with one item still uploading and one failed, the Uploading check comes first,
        /// so the result is Uploading, not HasFailure.
        /// </summary>
        public void UpdateStatus()
        {
            if (!service.IsAuthorized || !AppSettings.Shared.SaveCopyToBRIVERIACloud)
            {
                CurrentStatus = Status.Disabled;
                return;
            }
            
            var IsAnyActive = taskItems.Any((task) => task.IsActive);
            var IsAnyFailed = taskItems.Any((task) => task.HasFailed);
           
            if (taskItems.Count == 0)
            {
                CurrentStatus = Status.NoTask;
                return;
            }
            if (IsAnyActive)
            {
                CurrentStatus = Status.Uploading;
                return;
            }
            if (IsAnyFailed)
            {
                CurrentStatus = Status.HasFailure;
                return;
            }
            CurrentStatus = Status.AllSuccessfullyCompleted;
        }

        /// <summary>
        /// These three are evaluated against the current list on every read.
        /// </summary>
        public bool HasClearableItems => taskItems.Any((task) => !task.IsActive);
        public bool HasActiveItems => taskItems.Any((task) => task.IsActive);
        public bool HasRetryableItems => taskItems.Any((task) => task.CanRetry);
        public void ClearInactiveItems()
        {
            Application.Current.Dispatcher.InvokeAsync(() => {
                // A snapshot copy, so removing items does not disturb the enumeration; status is
                // recomputed only when something was removed.
                var inactiveItems = taskItems.Where(x => !x.IsActive).ToList();

                inactiveItems.ForEach(item =>
                {
                    taskItems.Remove(item);
                    switch (item.ItemStatus)
                    {
                        case UploadTaskItem.Status.Started:
                        case UploadTaskItem.Status.InProgress:
                        case UploadTaskItem.Status.Completed:
                            //Clear item, just remove
                            break;

                        // Cancelled and failed items run their ClearAction and drop all three
                        // actions; completed items already had theirs set to null in
                        // HandleUploadResult.
                        case UploadTaskItem.Status.Cancelled:
                        case UploadTaskItem.Status.Failed:
                            item.ClearAction?.Invoke();
                            item.ClearAction = null;
                            item.UploadAction = null;
                            item.CancelAction = null;
                            break;
                    }
                });
                if (inactiveItems.Count > 0)
                {
                    UpdateStatus();
                }
            });
        }

        public void Cancel(UploadTaskItem item)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                if (item.CanCancel)
                {
                    // The item is marked Cancelled at once; a result that arrives later goes to
                    // HandleUploadResult, which returns early when the item is no longer active.
                    item.CancelAction?.Invoke();
                    item.CancelAction = null;

                    item.ItemStatus = UploadTaskItem.Status.Cancelled;

                    UpdateStatus();
                }
            });
        }
        public void CancelAll()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Takes every active item and does not check CanCancel, unlike Cancel.
                var cancellableItem = taskItems.Where(x => x.IsActive).ToList();

                cancellableItem.ForEach(item =>
                {
                    item.CancelAction?.Invoke();
                    item.CancelAction = null;

                    item.ItemStatus = UploadTaskItem.Status.Cancelled;

                });
                if (cancellableItem.Count > 0)
                {
                    UpdateStatus();
                }
            });
        }

        public void Retry(UploadTaskItem item)
        {
            
            Application.Current.Dispatcher.InvokeAsync(() => {
                if (item.CanRetry)
                {
                    // Status moves to Started and is recomputed before the transfer restarts;
                    // UploadAction then counts the attempt and replaces CancelAction with one for
                    // the new transfer.
                    item.ItemStatus = UploadTaskItem.Status.Started;
                    UpdateStatus();
                    item.UploadAction?.Invoke();
                }
            });
           
        }
        public void RetryAll()
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Restarts every retryable item, then recomputes status once for the whole batch.
                var retryItems = taskItems.Where(x => x.CanRetry).ToList();
                retryItems.ForEach(item =>
                {
                    item.ItemStatus = UploadTaskItem.Status.Started;
                    item.UploadAction?.Invoke();

                });
                if (retryItems.Count > 0)
                {
                    UpdateStatus();
                }
            });
        }

        public void Upload(string filePath)
        {
            // Does nothing while Disabled, for example when not authorized or when the save-copy
            // setting is off.
            if (CurrentStatus == Status.Disabled) {
                return; 
            }
            // FileInfo.Length throws FileNotFoundException on the caller's thread if the file does
            // not exist.
            System.IO.FileInfo info = new System.IO.FileInfo(filePath);
            string fileName = info.Name;
            long fileSize = info.Length;

            UploadTaskItem taskItem = new UploadTaskItem(fileName, fileSize, UploadTaskItem.Status.Started);
            // Runs once per attempt: it counts the attempt and starts a new transfer, passing the
            // item's transactionID, which HandleUploadProgress fills in from the first progress
            // callback.
            taskItem.UploadAction = () =>
            {
                taskItem.AttemptCount += 1;
                CancellationTokenSource cancellationToken = service.UploadToDefaultFolder(filePath, fileName, (result) =>
                {
                    Application.Current.Dispatcher.InvokeAsync(() => {
                        
                        if (result.Status == 0) //success
                        {
                            Console.WriteLine("Upload Success： " + fileName);
                        }
                        else
                        {
                            Console.WriteLine("Upload Fail： " + fileName + " => " + result.Message);
                        }

                        HandleUploadResult(result, taskItem);
                    });
                }, (transactionID, bytesSent, totalBytes) =>
                {
                    // Example: 512 of 2048 bytes gives 25; a totalBytes of zero gives NaN or
                    // infinity, since this is floating-point division.
                    double progressPercentage = (double)bytesSent / totalBytes * 100;
                    Application.Current.Dispatcher.InvokeAsync(() => {
                        Console.WriteLine($"Upload Progress： {fileName} => {bytesSent}/{totalBytes}, {progressPercentage}%");

                        HandleUploadProgress(transactionID, progressPercentage, taskItem);
                    });
                }, taskItem.transactionID);
                // Replaced on each attempt, so cancelling always targets the most recent transfer.
                taskItem.CancelAction = () =>
                {
                    cancellationToken.Cancel();
                };

            };
            // A no-op, so the item holds a non-null ClearAction until it completes or is cleared.
            taskItem.ClearAction = () =>
            {
                
            };
            StartItem(taskItem);
        }

        void HandleUploadResult(CloudAPIResult result, UploadTaskItem taskItem)
        {
            // Results for items already cancelled or otherwise inactive are ignored, so a late
            // callback cannot overwrite their status.
            if (!taskItem.IsActive) { return; }

            OmniStorAPIStatus apiStatus = (OmniStorAPIStatus)result.Status;

            // AlreadyExists counts as success only after the first attempt: on AttemptCount 1 it
            // falls through to Failed, while on AttemptCount 2 it marks the item Completed.
            if (apiStatus == OmniStorAPIStatus.APIStatusOK || (apiStatus == OmniStorAPIStatus.AlreadyExists && taskItem.AttemptCount > 1))
            {
                taskItem.ProgressValue = 100;
                taskItem.ItemStatus = UploadTaskItem.Status.Completed;

                taskItem.UploadAction = null;
                taskItem.ClearAction = null;
                taskItem.CancelAction = null;
                
            }
            else if (apiStatus == OmniStorAPIStatus.UploadCanceled)
            {
                taskItem.ItemStatus = UploadTaskItem.Status.Cancelled;
            }
            else
            {
                taskItem.ItemStatus = UploadTaskItem.Status.Failed;
                // Shown text is the localized failure word followed by the service's message in
                // parentheses.
                taskItem.ItemStatusString = Application.Current.Resources["lang_BRIVERIA_Failed"].ToString() + ": " + "(" + result.Message + ")";
                if (apiStatus == OmniStorAPIStatus.NotLoggedIn || apiStatus == OmniStorAPIStatus.AuthenticationFailed)
                {
                    // Need to prompt user to re-authorize
                    postCloudAuthorizationFailedNotification();
                }
            }
            UpdateStatus();
        }

        void HandleUploadProgress(string transactionID, double progress, UploadTaskItem taskItem)
        {
            
            if (!taskItem.IsActive) { return; }

            // The first progress callback supplies the transaction ID; later callbacks leave it as
            // it is.
            if (taskItem.transactionID.Length == 0) //First call back is transaction ID
            {
                taskItem.transactionID = transactionID;
            }
            taskItem.ItemStatus = UploadTaskItem.Status.InProgress;
            taskItem.ProgressValue = progress;
            UpdateStatus();
        }

        void StartItem(UploadTaskItem taskItem)
        {
            Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // The transfer starts before the item is inserted at index 0, keeping the newest
                // upload first; status is recomputed after the insert so the new item is counted.
                taskItem.UploadAction();
                taskItems.Insert(0, taskItem);
                UpdateStatus();
            });
        }


        void postStatusChangedNotification()
        {
            NSNotificationCenter.defaultCenter.postNotification(ICNotification.CloudUploadStatusChanged, null, null);
        }
        void postCloudAuthorizationFailedNotification()
        {
            NSNotificationCenter.defaultCenter.postNotification(ICNotification.CloudAuthorizationFailed, null, null);
        }
    }
}
