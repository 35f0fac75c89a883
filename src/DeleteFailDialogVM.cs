/*
 * View model behind the delete-failure popup: it exposes the message given to its constructor, a
 * localized checkbox caption and a confirm command. The command is built on first read and can
 * always execute. When it runs with the popup control as its parameter, it marks the popup
 * confirmed, copies the checkbox state onto it and closes it.
 */
using Evvinor.MVVM;
using System;
using System.Windows;using Evvinor.Interface.Multimedia;
using System.Windows.Input;
using Evvinor.Interface.MainUI;
using Evvinor.UI.Dialogs;
using Evvinor.Locale.Resources;
using Evvinor.Interface.Util;
using Evvinor.Interface.Framework;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class DeleteFailDialogVM : ViewModelBase
    {
        public bool IsDoNotAskLater
        {
            get;
            set;
        }

        public System.Windows.Visibility CheckVisibility
        {
            get;
            set;
        }

        public MessageBoxResult DialogResult
        {
            get;
            set;
        }

        private string message;
        public string Message
        {
            get { return message; }
        }

        private string checkContent = Res.MNU_CheckboxText;

        public string CheckContent
        {
            get
            {
                    return checkContent;
            }
        }
        
        public DeleteFailDialogVM(string _message)
        {
            message = _message;
        }

        private RelayCommand _ConfirmButtonCommand = null;
        public ICommand ConfirmButtonCommand
        {
            get
            {
                // Created once and cached, so every binding that reads the property gets the same
                // command instance.
                if (_ConfirmButtonCommand == null)
                {
                    _ConfirmButtonCommand = new RelayCommand(ConfirmButtonCommand_Execute, (object canexecute) => true);
                }
                return _ConfirmButtonCommand;
            }
        }
        public void ConfirmButtonCommand_Execute(Object sender)
        {
            // The command parameter arrives as sender; if it is null or not a DeleteFailDialog,
            // nothing is set and the popup stays open.
            DeleteFailDialog confirmpopup = sender as DeleteFailDialog;
            if (confirmpopup != null)
            {
                confirmpopup.DialogResult = true;
                // Both values are written before Close so handlers of the popup's Closed event
                // already see the final values.
                confirmpopup.IsDoNotAskLater = IsDoNotAskLater;
                confirmpopup.Close();
            }
        }

    }
}
