/*
 * Builds and shows a modal WPF window for a derived view model. The view from CreateNewView fills
 * the window above a right-aligned OK button and an optional Cancel button, and the window's
 * behaviour comes from DialogWindowOptions. ShowDialog resets DialogResult, blocks until the
 * window closes, and then returns DialogResult. OK, Cancel and Escape set the result and close the
 * window. OnWindowClosing may veto any close, and a veto resets the result to null. Closing
 * through the title bar leaves the result null.
 */
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace TACResources.ViewModels
{
    // A view model shown as a modal dialog: its view above a row of OK / Cancel buttons.
    public abstract class DialogVM : DisposableVM
    {
        #region Fields

        private readonly string _title;
        private readonly Size _size;
        private readonly DialogWindowOptions _options;

        #endregion

        #region Constructor

        protected DialogVM(string title, Size size, DialogWindowOptions options)
        {
            this._title = title;
            this._size = size;
            this._options = options;
        }

        #endregion

        #region Dialog

        private bool? _dialogResult;
        public bool? DialogResult
        {
            get { return this._dialogResult; }
            protected set { this.SetField(ref this._dialogResult, value, "DialogResult"); }
        }

        /// <summary>
        /// Called on every ShowDialog, so each showing gets a fresh view bound to this view model.
        /// </summary>
        protected abstract FrameworkElement CreateNewView();

        // Called when the window is about to close; setting e.Cancel keeps it open.
        public virtual void OnWindowClosing(CancelEventArgs e)
        {
        }

        public bool? ShowDialog()
        {
            // Reset so a result from an earlier showing never carries over.
            this.DialogResult = null;

            FrameworkElement view = this.CreateNewView();
            view.DataContext = this;

            Window window = new Window();
            window.Title = this._title;
            window.Width = this._size.Width;
            window.Height = this._size.Height;
            window.DataContext = this;
            window.ResizeMode = this._options.Resizable ? ResizeMode.CanResize : ResizeMode.NoResize;
            window.ShowInTaskbar = this._options.ShowInTaskbar;
            window.ShowActivated = this._options.ShowActivated;

            // An explicit owner comes first, then the active or main window. With no owner, the
            // dialog centres on the screen even when CenterOnOwner is set.
            Window owner = this._options.Owner ?? GetDefaultOwner();
            if (owner != null)
            {
                window.Owner = owner;
            }
            window.WindowStartupLocation = owner != null && this._options.CenterOnOwner
                ? WindowStartupLocation.CenterOwner
                : WindowStartupLocation.CenterScreen;

            StackPanel buttonPanel = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right,
                Margin = new Thickness(8)
            };

            // IsDefault lets Enter click OK when OKOnEnter is set.
            Button okButton = new Button { Content = "OK", MinWidth = 75, IsDefault = this._options.OKOnEnter };
            okButton.Click += delegate
            {
                // Taking the focus commits a pending edit (bindings updated on lost focus) before the check on closing.
                okButton.Focus();
                this.Close(window, true);
            };
            buttonPanel.Children.Add(okButton);

            // Any Buttons value other than OKCancel shows the OK button alone.
            if (this._options.Buttons == DialogButton.OKCancel)
            {
                Button cancelButton = new Button { Content = "Cancel", MinWidth = 75, Margin = new Thickness(8, 0, 0, 0) };
                cancelButton.Click += delegate { this.Close(window, false); };
                buttonPanel.Children.Add(cancelButton);
            }

            if (this._options.CancelOnEscape)
            {
                // The preview event catches Escape before the focused control does, and Handled
                // stops it from going further.
                window.PreviewKeyDown += delegate(object sender, KeyEventArgs e)
                {
                    if (e.Key == Key.Escape)
                    {
                        e.Handled = true;
                        this.Close(window, false);
                    }
                };
            }

            // Every close passes through here, including the title bar's; a veto sets DialogResult
            // back to null so the window stays open with no result.
            window.Closing += delegate(object sender, CancelEventArgs e)
            {
                this.OnWindowClosing(e);
                if (e.Cancel)
                {
                    // Stay open; a later close tries again.
                    this.DialogResult = null;
                }
            };

            DockPanel root = new DockPanel();
            DockPanel.SetDock(buttonPanel, Dock.Bottom);
            root.Children.Add(buttonPanel);
            // The view is added last so the DockPanel fills the remaining space with it, above the
            // button panel docked at the bottom.
            root.Children.Add(view);
            window.Content = root;

            // Blocks until the window closes; DialogResult then holds the outcome of the last
            // close.
            window.ShowDialog();
            return this.DialogResult;
        }

        private void Close(Window window, bool result)
        {
            // The result is set before Close, so the Closing handler and ShowDialog both see it.
            this.DialogResult = result;
            window.Close();
        }

        // The application's active window, else its main window (only shown windows can own a dialog).
        private static Window GetDefaultOwner()
        {
            Application app = Application.Current;
            if (app == null)
            {
                return null;
            }

            // A window is only taken if it is both active and visible; the main window is used
            // only when it is visible.
            Window active = app.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && w.IsVisible);
            if (active != null)
            {
                return active;
            }

            return app.MainWindow != null && app.MainWindow.IsVisible ? app.MainWindow : null;
        }

        #endregion
    }
}
