/*
 * An unchangeable set of window settings that DialogVM.ShowDialog reads: which buttons to show,
 * the owner, resizing, centring, taskbar, the Enter and Escape keys, and activation. The values
 * are set only by the constructor and can be read only inside this assembly.
 */
using System.Windows;

namespace TACResources.ViewModels
{
    // The window settings that DialogVM.ShowDialog applies.
    public class DialogWindowOptions
    {
        #region Constructor

        // owner: the window that owns the dialog; null for the application's active (else main) window.
        public DialogWindowOptions(DialogButton buttons, Window owner, bool resizable, bool centerOnOwner, bool showInTaskbar,
            bool okOnEnter, bool cancelOnEscape, bool showActivated)
        {
            // Only DialogButton.OKCancel adds a Cancel button; any other value gives OK alone.
            this.Buttons = buttons;
            this.Owner = owner;
            this.Resizable = resizable;
            // Takes effect only when an owner is found; otherwise the dialog centres on the
            // screen.
            this.CenterOnOwner = centerOnOwner;
            this.ShowInTaskbar = showInTaskbar;
            // Enter clicks OK only when this is true; Escape cancels only when cancelOnEscape is
            // true.
            this.OKOnEnter = okOnEnter;
            this.CancelOnEscape = cancelOnEscape;
            this.ShowActivated = showActivated;
        }

        #endregion

        #region Settings

        internal DialogButton Buttons { get; private set; }

        internal Window Owner { get; private set; }

        internal bool Resizable { get; private set; }

        internal bool CenterOnOwner { get; private set; }

        internal bool ShowInTaskbar { get; private set; }

        internal bool OKOnEnter { get; private set; }

        internal bool CancelOnEscape { get; private set; }

        internal bool ShowActivated { get; private set; }

        #endregion
    }
}
