/*
 * Declares delegate types and a media category enum shared by the abstract device view model base,
 * plus a value converter for bindings. The converter passes a value through as Visibility one way
 * and returns an empty string the other way.
 */
using System;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Device;
using Evvinor.Common.Util;
using System.Data;
using Evvinor.MVVM;
using GongSolutions.Wpf.DragDrop;
using System.Windows.Data;
using System.Windows.Controls;
using Evvinor.Interface.Util;
using System.Windows;
using Evvinor.Locale.Resources;
using System.Windows.Threading;
using System.Reflection.Emit;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IShowLoadingAnimation, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IViewProperties, IViewInWindowsExplorer
    {
        protected delegate void RenewDelegete(object obj);

        private delegate void DataThreadProcDelegate(string strFilePos, IDeviceConnectionInfo _connMode, DataRow dtRow, CallStatus status);
        private delegate void PlayListhreadProcDelegate(string PlayListName);
        protected delegate void NoParamTimerDelegete();

        /// <summary>
        /// Null is the first member, so it is the default value of any unassigned field of this
        /// type.
        /// </summary>
        protected enum ManagerType
        {
            Null,
            Photo,
            Video,
            Music,
            Podcast,
        }

    }

    public class StepVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
                              object parameter, System.Globalization.CultureInfo culture)
        {
            // The source must already hold a boxed Visibility; a null or any other type throws on
            // this cast.
            return (Visibility)value;
        }

        public object ConvertBack(object value, Type targetType,
                                  object parameter, System.Globalization.CultureInfo culture)
        {
            // Whatever the input, the source receives an empty string rather than the target's
            // Visibility.
            return "";
        }
    }
}
