// Stand-in for the host program's interfaces Evvinor.Interface.DeviceDataService: the device's
// e-book data service, which the device service hands out.
using System;

namespace Evvinor.Interface.DeviceDataService
{
    public interface IEBook
    {
        void CheckScan(Action<uint> callback);
        void Load(Action<long, byte[]> callback);
        void DeInit();
        void EbookScan();
        void Refresh(byte[] data);
    }
}
