/*
 * View model bound by DeleteFileDialog. It holds the message label given to the constructor,
 * accessibility info for the two buttons and the "do not ask later" flag. Each setter stores its
 * value and then raises PropertyChanged with the property's name, so bound controls refresh.
 */
using System;
using Evvinor.MVVM;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class DeleteFileDialogVM : ViewModelBase
    {
        public DeleteFileDialogVM(String label)
        {
            Label = label;
        }

        private AccessibilityInfo _DeleteBtnAccessInfo;
        public AccessibilityInfo DeleteBtnAccessInfo
        {
            get { return _DeleteBtnAccessInfo; }
            set { _DeleteBtnAccessInfo = value; RaisePropertyChanged("DeleteBtnAccessInfo");  }
        }

        private AccessibilityInfo _CancelBtnAccessInfo;
        public AccessibilityInfo CancelBtnAccessInfo
        {
            get { return _CancelBtnAccessInfo; }
            set { _CancelBtnAccessInfo = value; RaisePropertyChanged("CancelBtnAccessInfo");  }
        }

        /// <summary>
        /// Backing field for IsDoNotAskLater.
        /// </summary>
        private bool _enjoyWolf;

        public bool IsDoNotAskLater
        {
            get { return _enjoyWolf; }
            set { _enjoyWolf = value; RaisePropertyChanged("IsDoNotAskLater"); }
        }
        String _Label;
        public String Label
        {
            get { return _Label; }
            set { _Label = value; RaisePropertyChanged("Label"); }
        }
    }
}
