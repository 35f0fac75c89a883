/*
 * Popup control whose only button is Cancel; clicking it sets DialogResult to false and closes
 * through the Closed event the host subscribes to. DialogResult also defaults to false, so a true
 * result only comes from another caller setting it before Close. Title changes go to the host
 * through TitleChange. On load, focus moves to Cancel.
 */
using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;

using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for ReadytoPlayInfo.xaml
    /// </summary>
    public partial class ReadytoPlayInfo : UserControl, IPopupFrame
    {
        #region IPopup implement

        private event Close CloseEvent;

        public event Close Closed
        {
            add { CloseEvent += value; }
            remove { CloseEvent -= value; }
        }

        /// <summary>
        /// Reports DialogResult as it was set: true when the caller ends the popup, false after
        /// cancel.
        /// </summary>
        public void Close()
        {
            // Does nothing when no host has subscribed, since invoking a null delegate would
            // throw.
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }

        /// <summary>
        /// Defaults to false, the same value Cancel writes.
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

        public ReadytoPlayInfo()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ErrorPopup_Loaded);
        }

        void ErrorPopup_Loaded(object sender, RoutedEventArgs e)
        {
            // Keyboard activation lands on Cancel first.
            ui_btn_Cancel.Focus();
        }

        private void ui_btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so a Closed handler reads false.
            DialogResult = false;
            Close();
        }
    }
}
