/*
 * Process-wide holder for three internal device connections, one external connection and the
 * current selection. The private constructor means the only instance comes from CreateInstInfo,
 * which builds it on first read.
 */
using System.Collections.Generic;
using Evvinor.Interface.Device;
using System.Collections;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class SourceConnectionInfo
    {

        public IDeviceConnectionInfo DevInfo_Internal { get; set; }
        public IDeviceConnectionInfo DevInfo_Internal_2 { get; set; }
        public IDeviceConnectionInfo DevInfo_Internal_3 { get; set; }
        public IDeviceConnectionInfo DevInfo_External { get; set; }

        public IList SelectedItems { get; set; }

        private static SourceConnectionInfo _deviceConnectionInfo = null;

        /// <summary>
        /// Every read returns the same instance, so values one caller sets are seen by all others.
        /// </summary>
        public static SourceConnectionInfo CreateInstInfo
        {
            get
            {
                if (_deviceConnectionInfo == null)
                {
                    _deviceConnectionInfo = new SourceConnectionInfo();
                }
                return _deviceConnectionInfo;
            }
        }

	    // constructor
        private SourceConnectionInfo()
        {
            
        }
    }
}
