using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace com.dormetro.windows.Visualizer
{
    /// <summary>
    /// View model for one upload row. It raises change notifications so bound controls refresh when
    /// status, status text or progress change.
    /// </summary>
    public class UploadTaskItem : INotifyPropertyChanged
    {
        public enum Status
        {
            Started,
            InProgress,
            Completed,
            Cancelled,
            Failed
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string FileName { get; }
        public long FileSize { get; }
        public int AttemptCount { get; set; }
        public string transactionID { get; set; } = "";

        public Action UploadAction;
        public Action CancelAction;
        public Action ClearAction;

        public UploadTaskItem(string fileName, long fileSize, Status status)
        {
            FileName = fileName;
            FileSize = fileSize;
            itemStatus = status;
        }

        private Status itemStatus;
        public Status ItemStatus
        {
            get { return itemStatus; }
            set
            {
                itemStatus = value;
                OnPropertyChanged();
                // These computed properties have no setters and depend only on ItemStatus, so
                // their changes must be raised here or bound controls keep stale values.
                OnPropertyChanged(nameof(IsActive));
                OnPropertyChanged(nameof(HasFailed));
                OnPropertyChanged(nameof(CanRetry));
                OnPropertyChanged(nameof(CanCancel));
            }
        }

        private string itemStatusString = "";
        public string ItemStatusString
        {
            get { return itemStatusString; }
            set
            {
                itemStatusString = value;
                OnPropertyChanged();
            }
        }

        private double progressValue;
        public double ProgressValue
        {
            get { return progressValue; }
            set
            {
                progressValue = value;
                OnPropertyChanged();
            }
        }

        public bool IsActive => ItemStatus == Status.Started || ItemStatus == Status.InProgress;
        public bool HasFailed => ItemStatus == Status.Failed;
        /// <summary>
        /// Cancelled as well as Failed uploads can be retried; Completed cannot.
        /// </summary>
        public bool CanRetry => ItemStatus == Status.Failed || ItemStatus == Status.Cancelled;
        public bool CanCancel => IsActive;

        /// <summary>
        /// CallerMemberName fills in the calling property's name when no name is passed.
        /// </summary>
        private void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
