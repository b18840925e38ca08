/*
 * Gathers messages, file dialogs, the wait cursor and a progress indicator behind one shared
 * instance. Progress and ShowProgress announce changes through PropertyChanged so bindings can
 * follow a long task. BeginProcess and EndProcess count nested busy periods on the UI thread and
 * show the wait cursor while any are open. Each dialog is owned by the application's active or
 * main window when one is found, and the save dialog reopens in the folder last used for its
 * folder type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;

namespace TACResources
{
    // Messages, file dialogs, the busy cursor and the progress of a long task.
    // Its fields, base types and property types stay free of WPF: WPF is used only inside method bodies.
    public class DialogService : INotifyPropertyChanged
    {
        #region Fields

        /// <summary>
        /// Created with the type. The private constructor keeps it the only instance.
        /// </summary>
        private static readonly DialogService _instance = new DialogService();

        // The last folder used per folder type (in memory only).
        private readonly Dictionary<FolderType, string> _lastFolders = new Dictionary<FolderType, string>();

        // The number of processes begun and not yet ended (touched on the UI thread only).
        private int _processCount;

        #endregion

        #region Constructor

        private DialogService()
        {
        }

        public static DialogService Instance
        {
            get { return _instance; }
        }

        #endregion

        #region Progress

        public event PropertyChangedEventHandler PropertyChanged;

        private bool _showProgress;
        public bool ShowProgress
        {
            get { return this._showProgress; }
            set
            {
                // Raises PropertyChanged only on a real change, so setting the same value twice
                // notifies once.
                if (this._showProgress != value)
                {
                    this._showProgress = value;
                    this.OnPropertyChanged("ShowProgress");
                }
            }
        }

        // 0..1; set from a worker thread.
        private double _progress;
        public double Progress
        {
            get { return this._progress; }
            set
            {
                // Exact comparison: each distinct reported value raises an event, on the thread
                // that set it.
                if (this._progress != value)
                {
                    this._progress = value;
                    this.OnPropertyChanged("Progress");
                }
            }
        }

        private void OnPropertyChanged(string name)
        {
            // The handler is read once into a local, so a subscriber removed between the null
            // check and the call cannot make the call fail.
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        #endregion

        #region Busy Cursor

        // Shows the wait cursor until the matching EndProcess; calls nest.
        // inBackground: whether the work runs on another thread (the cursor is the same either way).
        public void BeginProcess(bool inBackground)
        {
            this.ChangeProcessCount(1);
        }

        public void EndProcess(bool inBackground)
        {
            this.ChangeProcessCount(-1);
        }

        private void ChangeProcessCount(int delta)
        {
            Application app = Application.Current;
            // When called off the UI thread, the change is queued to the dispatcher and applied
            // later, so the count is only changed on the UI thread. Without an application, it is
            // applied on the calling thread.
            if (app != null && !app.Dispatcher.CheckAccess())
            {
                app.Dispatcher.BeginInvoke(new Action(() => this.ChangeProcessCount(delta)));
                return;
            }

            this._processCount += delta;
            // Example: Begin, Begin, End leaves a count of 1 and keeps the wait cursor, and the
            // second End clears it. Setting the override to null restores the normal cursors.
            Mouse.OverrideCursor = this._processCount > 0 ? Cursors.Wait : null;
        }

        #endregion

        #region Messages

        // Returns true when the user chose OK.
        public bool ShowMessage(string message, string title = null, DialogButton button = DialogButton.OK)
        {
            // Any DialogButton other than OKCancel shows OK alone.
            MessageBoxButton buttons = button == DialogButton.OKCancel ? MessageBoxButton.OKCancel : MessageBoxButton.OK;
            Window owner = GetOwner();
            // With no owner window, the box is shown unowned. A null title becomes empty.
            MessageBoxResult result = owner != null
                ? MessageBox.Show(owner, message, title ?? string.Empty, buttons, MessageBoxImage.Information)
                : MessageBox.Show(message, title ?? string.Empty, buttons, MessageBoxImage.Information);
            // Cancel, or any result other than OK, returns false.
            return result == MessageBoxResult.OK;
        }

        public void ShowException(Exception exception, string title, string message)
        {
            // The full exception goes to trace output, while the box shows only the given message.
            System.Diagnostics.Trace.WriteLine(exception);
            Window owner = GetOwner();
            if (owner != null)
            {
                MessageBox.Show(owner, message, title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                MessageBox.Show(message, title ?? string.Empty, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region File Dialogs

        public bool ShowSelectFileDialog(string title, string filter, out string file)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = title;
            dialog.Filter = filter;
            // Single selection, so FileName holds the one chosen path.
            dialog.Multiselect = false;

            file = null;
            if (ShowFileDialog(dialog))
            {
                file = dialog.FileName;
                return true;
            }
            return false;
        }

        // patterns: e.g. "*.CEL"; the filter offers them together, then all files.
        public bool ShowSelectFilesDialog(string title, string[] patterns, out string[] files)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            dialog.Title = title;
            dialog.Multiselect = true;
            // With null or no patterns, only the all-files filter is offered.
            if (patterns != null && patterns.Length > 0)
            {
                string names = string.Join(", ", patterns.Select(p => p.TrimStart('*', '.').ToUpperInvariant()));
                // Example: {"*.CEL", "*.CHP"} gives "CEL, CHP Files (*.CEL, *.CHP)|*.CEL;*.CHP|All
                // Files (*.*)|*.*", because TrimStart drops the leading "*." from each name.
                dialog.Filter = string.Format("{0} Files ({1})|{2}|All Files (*.*)|*.*",
                    names, string.Join(", ", patterns), string.Join(";", patterns));
            }
            else
            {
                dialog.Filter = "All Files (*.*)|*.*";
            }

            files = null;
            if (ShowFileDialog(dialog))
            {
                files = dialog.FileNames;
                return true;
            }
            return false;
        }

        // ext: e.g. ".txt". Starts in the folder last used for folderType.
        public bool ShowSaveFileDialog(string title, string ext, out string file, FolderType folderType)
        {
            // ext must not be null. Example: "txt" becomes ".txt", while ".txt" is kept as it is.
            if (!ext.StartsWith("."))
            {
                ext = "." + ext;
            }

            SaveFileDialog dialog = new SaveFileDialog();
            dialog.Title = title;
            dialog.DefaultExt = ext;
            dialog.AddExtension = true;
            dialog.OverwritePrompt = true;
            // For ".txt" this gives "TXT Files (*.txt)|*.txt|All Files (*.*)|*.*".
            dialog.Filter = string.Format("{0} Files (*{1})|*{1}|All Files (*.*)|*.*", ext.TrimStart('.').ToUpperInvariant(), ext);

            string folder;
            // A remembered folder that no longer exists is skipped, leaving the dialog's own
            // default folder.
            if (this._lastFolders.TryGetValue(folderType, out folder) && Directory.Exists(folder))
            {
                dialog.InitialDirectory = folder;
            }

            file = null;
            if (!ShowFileDialog(dialog))
            {
                return false;
            }

            file = dialog.FileName;
            // The folder is remembered only when the user confirms, so cancelling keeps the
            // earlier one.
            this._lastFolders[folderType] = Path.GetDirectoryName(file);
            return true;
        }

        private static bool ShowFileDialog(CommonDialog dialog)
        {
            Window owner = GetOwner();
            // ShowDialog returns a nullable bool; anything but true counts as cancelled.
            bool? result = owner != null ? dialog.ShowDialog(owner) : dialog.ShowDialog();
            return result == true;
        }

        #endregion

        #region Owner

        // The application's active window, else its main window; null when there is none.
        private static Window GetOwner()
        {
            Application app = Application.Current;
            if (app == null)
            {
                return null;
            }

            // When several windows report IsActive, the first in the application's window list is
            // taken.
            Window active = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive);
            if (active != null)
            {
                return active;
            }

            // A main window that is not visible is not used as an owner.
            return app.MainWindow != null && app.MainWindow.IsVisible ? app.MainWindow : null;
        }

        #endregion
    }
}
