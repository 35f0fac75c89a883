/*
 * A device job that also implements ISyncJob, carrying a task provider and an untyped parameter.
 */
using System;
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class SyncJob : DeviceJob, ISyncJob
    {
        public ITaskProvider provider { get; set; }
        public Object Parameter { get; set; }
    }
}
