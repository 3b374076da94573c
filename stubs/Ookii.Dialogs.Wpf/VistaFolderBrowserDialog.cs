// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog: the members the Visualizer calls, handing the work on to
// System.Windows.Forms.FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;
using WinForms = System.Windows.Forms;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; } = string.Empty;

        public bool ShowNewFolderButton { get; set; } = true;

        public bool? ShowDialog(Window owner)
        {
            using (WinForms.FolderBrowserDialog dialog = new WinForms.FolderBrowserDialog())
            {
                dialog.ShowNewFolderButton = ShowNewFolderButton;
                dialog.SelectedPath = SelectedPath ?? string.Empty;
                WinForms.DialogResult result = dialog.ShowDialog(new OwnerWindow(new WindowInteropHelper(owner).Handle));
                if (result != WinForms.DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }

        private class OwnerWindow : WinForms.IWin32Window
        {
            public OwnerWindow(IntPtr handle)
            {
                Handle = handle;
            }

            public IntPtr Handle { get; }
        }
    }
}
