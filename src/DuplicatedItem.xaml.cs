/*
 * Popup control for a duplicated-item notice with one action button, which sets DialogResult to
 * true and closes the popup. Close and SetTitle only forward to handlers the host attaches through
 * Closed and TitleChange. On load, focus moves to that button.
 */
using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;

using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for DuplicatedItem.xaml
    /// </summary>
    public partial class DuplicatedItem : UserControl, IPopupFrame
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
            // With no Closed subscriber, Close does nothing rather than throw.
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }

        /// <summary>
        /// Stays false when the host closes the popup without the button being clicked.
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

        public DuplicatedItem()
        {
            InitializeComponent();

            this.Loaded += new RoutedEventHandler(ErrorPopup_Loaded);
        }

        void ErrorPopup_Loaded(object sender, RoutedEventArgs e)
        {
            ui_btn_InformationUpdate.Focus();
        }

        private void ui_btn_InformationUpdate_Click(object sender, RoutedEventArgs e)
        {
            // Set before Close so a Closed handler reads true.
            DialogResult = true;
            Close();
        }
    }
}
