/*
 * Exposes the upload manager's shared task list as Items for binding and, when constructed, sets
 * the manager's itemsUpdatedCallback to an empty handler, replacing any earlier one.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace com.dormetro.windows.Visualizer
{
    public class UploadTasksViewModal
    {
        public ObservableCollection<UploadTaskItem> Items => UploadManager.Shared.taskItems;

        public UploadTasksViewModal()
        {
            UploadManager.Shared.itemsUpdatedCallback = ItemsUpdatedCallback;
        }

        private void ItemsUpdatedCallback(List<UploadTaskItem> taskItems)
        {

        }

        
    }
}
