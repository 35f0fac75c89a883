// Stand-in for the device: the types of Evvinor.Interface.Device that the host program's device
// service hands to a plugin. Plain: properties hold what is set.
using System;
using Evvinor.Interface.MainUI;

namespace Evvinor.Interface.Device
{
    public delegate object BeginFuncDelegate(string filePath);

    /// <summary>
    /// A job run against a device.
    /// </summary>
    public interface IDeviceJob
    {
        BeginFuncDelegate BeginFunc { get; set; }
        string JobTitle { get; set; }
        string DeviceName { get; set; }
        void Begin();
    }

    /// <summary>
    /// A device job with the task that shows its progress and the parameter handed to it.
    /// </summary>
    public interface ISyncJob : IDeviceJob
    {
        ITaskProvider provider { get; set; }
        object Parameter { get; set; }
    }

    /// <summary>
    /// A job that the host runs: Begin calls BeginFunc once, with no file path.
    /// </summary>
    public class DeviceJob : IDeviceJob
    {
        public BeginFuncDelegate BeginFunc { get; set; }
        public string JobTitle { get; set; }
        public string DeviceName { get; set; }

        public void Begin()
        {
            if (BeginFunc != null)
            {
                BeginFunc(null);
            }
        }
    }

    /// <summary>
    /// One connection (memory) of a device.
    /// </summary>
    public interface IDeviceConnectionInfo
    {
    }
}
