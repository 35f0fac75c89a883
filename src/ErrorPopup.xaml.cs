/*
 * Error popup with two buttons that each set DialogResult and then close. The button named
 * InformationUpdate reports true; the other reports false. Closing and title changes reach the
 * host only through the Closed and TitleChange events it subscribes to, and nothing happens when
 * none is attached. On load, focus moves to the button that reports true.
 */
using System.Windows;
using System.Windows.Controls;
using Evvinor.UI.Dialogs;

using Evvinor.Locale.Resources;

namespace Evvinor.Plugin.DeviceCommonLib
{
    /// <summary>
    /// Interaction logic for ErrorPopup.xaml
    /// </summary>
    public partial class ErrorPopup : UserControl, IPopupFrame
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
            // Guards against calling a null delegate when no host is listening.
            if (CloseEvent != null)
            {
                CloseEvent();
            }
        }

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

        public ErrorPopup()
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
            // Result is written before Close so Closed handlers see it.
            DialogResult = true;
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Written explicitly, so an instance that was confirmed earlier and shown again
            // reports false after this click.
            DialogResult = false;
            Close();
        }
    }
}
