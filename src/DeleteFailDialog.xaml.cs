/*
 * Popup control that reports whether the user confirmed a failed delete, and whether to stop
 * asking, back to the host that shows it. The host subscribes to Closed and TitleChange, and Close
 * and SetTitle only forward to those subscribers. DeleteFailDialogVM's confirm command fills
 * DialogResult and IsDoNotAskLater on this control before calling Close, so the host can read both
 * once Closed fires. On load, keyboard focus moves to the OK button.
 */
using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;
using Evvinor.Common.Util;
using Evvinor.Locale.Resources;
using Evvinor.Interface.MainUI;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for DeleteFailDialog.xaml
    /// </summary>
    public partial class DeleteFailDialog : UserControl, IPopupFrame
    {
        #region IPopup implement

        private event Close CloseEvent;

        public event Close Closed
        {
            add { CloseEvent += value; }
            remove { CloseEvent -= value; }
        }

        public void Close()
        {
            // Raising an event with no subscribers would throw, so with no host attached Close
            // does nothing.
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }

        /// <summary>
        /// Starts false, so a popup closed by any path other than confirm reports not confirmed.
        /// </summary>
        private bool _dialogResult = false;
        public bool DialogResult
        {
            get
            { 
                return _dialogResult; 
            }
            set
            {
                _dialogResult = value;
            }
        }

        /// <summary>
        /// Copied from the view model's checkbox state only when confirm runs.
        /// </summary>
        private bool _donot_ask_later = false;
        public bool IsDoNotAskLater
        {
            get
            {
                return _donot_ask_later;
            }
            set
            {
                _donot_ask_later = value;
            }
        }

        private event SetTitle TitleEvent;
        public event SetTitle TitleChange
        {
            add { TitleEvent += value; }
            remove { TitleEvent -= value; }
        }
        public void SetTitle(string title)
        {
            if (TitleEvent != null)
            {
                TitleEvent(title);
            }
        }
        #endregion


        public DeleteFailDialog()
        {
            InitializeComponent();

            // Focus only takes effect once the control is in the visual tree, so it waits for
            // Loaded.
            this.Loaded += new RoutedEventHandler(DeleteFailDialog_Loaded);
        }

        void DeleteFailDialog_Loaded(object sender, RoutedEventArgs e)
        {
            ui_buttonOK.Focus();
        }
    }
}
