// Stand-in for the device: the types of Evvinor.Interface.Device that the host program's device
// service hands to a plugin, and a plain phone that keeps its files and playlists in memory and
// answers each request through its callback. It is not the real device service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Evvinor.Interface.DeviceDataService;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;

namespace Evvinor.Interface.Device
{
    public delegate void BeginFuncDelegate(object parameter);

    public delegate bool ExecCallback(CallbackInfo info);

    public delegate bool CallbackDelegate(CallbackInfo info);

    /// <summary>
    /// The state a device callback reports. Spellings of one kind share one value where one flow
    /// reports a value under one spelling and tests it under another: a listed item
    /// (Listing, ListUpdate, Progress...), a removed item or playlist (Succeeded, ListingDel,
    /// Delete...), an added file (AddedItem, CREATE_FILE), a listed playlist (InitPlayList,
    /// Started) and the end of a transfer, delete or playlist request (Complete, COMPLETED, RESULT,
    /// PlayListChanged). DELETE, the file delete's report, stays apart from a playlist's Delete.
    /// </summary>
    public enum CallStatus
    {
        CallStatusNull,
        NotInit,
        Start,
        Listing,
        ListUpdate = Listing,
        Progress = Listing,
        Progressing = Listing,
        InProgress = Listing,
        ListingEnd,
        ListingDel,
        Succeeded = ListingDel,
        Success = ListingDel,
        Successful = ListingDel,
        Delete = ListingDel,
        AddedItem,
        CREATE_FILE = AddedItem,
        Create,
        InitPlayList,
        Started = InitPlayList,
        Rename,
        DELETE,
        DeleteItem,
        Complete,
        COMPLETED = Complete,
        Completed = Complete,
        RESULT = Complete,
        PlayListChanged = Complete,
        Finished,
        End,
        MODE_FINISHED,
        TransferBegin,
        TransferEnd,
        Cancel,
        TransferCancel = Cancel,
        ERROR,
        ErrorOccured = ERROR
    }

    /// <summary>
    /// The error a device callback reports; every spelling of "no error" is one value.
    /// </summary>
    public enum CallError
    {
        None,
        NONE = None,
        Success = None,
        SUCCESS = None,
        PhoneSuccess = None,
        DRM,
        DRMFILE = DRM,
        FILE_NOT_FOUND,
        OUTOFSPACE,
        SomeItemsNotExist,
        /// <summary>
        /// The device refused to delete the file.
        /// </summary>
        ACCESS_DENIED,
        /// <summary>
        /// The name is taken already.
        /// </summary>
        ALREADY_EXISTS,
        /// <summary>
        /// The PC refused to write the file.
        /// </summary>
        WRITE_FAILED
    }

    public enum EMemoryType
    {
        Whole,
        Internal,
        External_Add1,
        Internal_Add2,
        Internal_Add3
    }

    /// <summary>
    /// How a connection reaches the device. Spellings of one kind share one value: MTP, MSC (mass
    /// storage) and Wi-Fi each have several.
    /// </summary>
    public enum ConnectionMode
    {
        None, AccessoryNSAProtocol, Both_EVVINOR_Mode, CONNECTION_MODE_IP_OVER_USB, D2DWiFi, Detection, GWADConnection,
        Internal_Browser, Internal_MDM, Iokit, LocalContents, LocalPC, Mobile_MSC_Connection, Modem_Mode, NOT_CONNECT, Obex,
        Odin, Offline, PCPUSH, PC_MODE, PC_Sync, PMP_USB_MSC_Connection, Serial, Storage, UNKNOWN, USB, USBConnection,
        USB_OTGConnection, VDLNASERVER, WPD, WindowsMobile, WirelessConnection,
        MTP,
        CONNECTION_MODE_MTP = MTP,
        MTP_MODE = MTP,
        MSC,
        CONNECTION_MODE_USB_MSC = MSC,
        MassStorage = MSC,
        MS_MODE = MSC,
        MSC_REAL = MSC,
        WIFI,
        CONNECTION_MODE_WIFI = WIFI,
        WLAN = WIFI
    }

    public enum DeviceType { None, Phone, EVVINOR_CONN_WIFI }

    /// <summary>
    /// Which memory a connection is: the fixed (primary) one or an added (secondary) volume.
    /// </summary>
    public enum VolumeInfo
    {
        FixedVolume,
        Primary = FixedVolume,
        Volume,
        Secondary = Volume
    }

    public enum DeviceOperation { IS_TASKING, GetMetaData, Get, ReceiveOperation, Sync }

    /// <summary>
    /// What happened to a file; Insert is the direct events' spelling of OnNewObject.
    /// </summary>
    public enum EventMode { OnDelObject, OnFileChanged, OnNewObject, Insert = OnNewObject, OnUpdated, OnPlaylistTargetDeleted }

    public enum DeviceConnectMode { USB, MS, MTP, Wifi }

    public enum DeviceConnectionErrorCode { DeviceRemove }

    public enum useSyncBox { TRUE, FALSE }

    public enum receiveMetaUI { TRUE, FALSE }

    public enum CompareDuplicateCache { PUOID }

    public enum EFileType { Photo }

    public enum PrivacyLockType { FilesBy }

    public enum LockResponseInfo { Ok }

    public enum BATErrorCode
    {
        NONE, SUCCESS, Success, ERROR_OK, Fail, ERROR_FAIL, DELETE_FAIL, CancelOfFileTransfer, NoFileExists,
        NotSupportedTest, PlaylistNotExist, RemoveDeviceDuringBAT, USER_SCENARIO_CANCEL_REQUESTED_BY_USER
    }

    public enum BATAction { PLAYLIST_ADD_TO_PLAYLIST_ALL, PLAYLIST_CREATE, PLAYLIST_DELETE, PLAYLIST_DELETE_ALL }

    /// <summary>
    /// A file (or folder) on the device.
    /// </summary>
    public class FileInfo_
    {
        public IDeviceConnectionInfo ConInfo { get; set; }
        public string Path { get; set; }
        public string PUOID { get; set; }
        public ulong Size { get; set; }
        public DateTime CreatedTime { get; set; }
        public DateTime ModifiedTime { get; set; }
        /// <summary>
        /// The file this one was copied from, on the PC or on the device; null for a file made on
        /// the device.
        /// </summary>
        public string SourcePath { get; set; }
        public bool IsDirectory { get; set; }
    }

    /// <summary>
    /// A device file named by its connection and path, for a transfer to the PC.
    /// </summary>
    public class DevFileInfo
    {
        public IDeviceConnectionInfo conInfo { get; set; }
        public string devicePath { get; set; }
    }

    /// <summary>
    /// What a device callback reports: its status and error, the file it is about, and a message.
    /// </summary>
    public class CallbackInfo
    {
        public CallbackInfo(CallError error, CallStatus status, string errorMessage, int current, int total, FileInfo_ fileInfo)
        {
            Error = error;
            Status = status;
            ErrorMessage = errorMessage;
            FileInfo = fileInfo;
            ConInfo = fileInfo == null ? null : fileInfo.ConInfo;
        }

        public CallError Error { get; set; }
        public CallStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public FileInfo_ FileInfo { get; set; }
        public IDeviceConnectionInfo ConInfo { get; set; }
        public ITaskProvider Provider { get; set; }
        public object MetaDataInfo { get; set; }
    }

    public class DeviceConnectionEventArgs : EventArgs
    {
        public DeviceConnectionErrorCode ErrorCode { get; set; }
    }

    public class FileServiceEventArgs : EventArgs
    {
        public EventMode EventMode { get; set; }
        public FileInfo_ FileInfo { get; set; }
    }

    public class PlayListEventArgs : EventArgs
    {
        public string PlaylistPath { get; set; }
        public string PlaylistName { get; set; }
    }

    public class PlayListItemEventArgs : EventArgs
    {
        /// <summary>
        /// The name of the playlist the item went into.
        /// </summary>
        public string ItemName { get; set; }
        public string ItemPath { get; set; }
    }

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
    /// A job that the host runs: Begin calls BeginFunc once, with the job's Parameter where it is an
    /// ISyncJob.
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
                ISyncJob syncJob = this as ISyncJob;
                BeginFunc(syncJob == null ? null : syncJob.Parameter);
            }
        }
    }

    /// <summary>
    /// One connection (memory) of a device.
    /// </summary>
    public interface IDeviceConnectionInfo
    {
        PhoneDevice Parent { get; }
        string Drive { get; }
        string HardwareID { get; }
        int HardwareIndex { get; }
        ConnectionMode ConnectionMode { get; }
        bool CanBeBrowsed { get; }
        VolumeInfo VolumeInfo { get; }
        string DisplayVolumeName { get; }
        event EventHandler<DeviceConnectionEventArgs> OpenStateEvent;
        string GetDeviceDBProperty(string name);
        string GetPathName();
    }

    /// <summary>
    /// Stand-in connection: one memory of the stand-in phone, with its size.
    /// </summary>
    public class DeviceConnection : IDeviceConnectionInfo
    {
        public DeviceConnection(PhoneDevice parent, VolumeInfo volume, string drive, ConnectionMode mode, long totalSize)
        {
            Parent = parent;
            VolumeInfo = volume;
            Drive = drive;
            ConnectionMode = mode;
            TotalSize = totalSize;
            CanBeBrowsed = true;
            HardwareID = parent.DisplayName + drive;
            DisplayVolumeName = volume.ToString();
        }

        public PhoneDevice Parent { get; private set; }
        public string Drive { get; private set; }
        public string HardwareID { get; private set; }
        public int HardwareIndex { get; set; }
        public ConnectionMode ConnectionMode { get; private set; }
        public bool CanBeBrowsed { get; set; }
        public VolumeInfo VolumeInfo { get; private set; }
        public string DisplayVolumeName { get; set; }
        internal long TotalSize { get; private set; }

        public event EventHandler<DeviceConnectionEventArgs> OpenStateEvent;

        /// <summary>
        /// A property of the memory's database entry; the stand-in memory has none.
        /// </summary>
        public string GetDeviceDBProperty(string name)
        {
            return null;
        }

        public string GetPathName()
        {
            return Drive;
        }

        /// <summary>
        /// Takes this memory out of its phone and tells the listeners.
        /// </summary>
        public void Remove()
        {
            CanBeBrowsed = false;
            Parent.DeviceConnectionList.Remove(this);
            if (OpenStateEvent != null)
            {
                OpenStateEvent(this, new DeviceConnectionEventArgs { ErrorCode = DeviceConnectionErrorCode.DeviceRemove });
            }
        }
    }

    public class PhoneInfoHelper
    {
        public System.Collections.IList PhoneInfoElements { get; set; }
    }

    public class VideoInfo
    {
        public bool isForceConvert { get; set; }
    }

    /// <summary>
    /// Stand-in phone: its connections (memories), its profile, and the operations under way.
    /// </summary>
    public class PhoneDevice
    {
        public PhoneDevice(string displayName)
        {
            DisplayName = displayName;
            Type = DeviceType.Phone;
            Operator = string.Empty;
            DCAProgID = string.Empty;
            ModelName = displayName;
            IMEI = displayName;
            DeviceConnectionMode = DeviceConnectMode.USB;
            DeviceConnectionList = new List<IDeviceConnectionInfo>();
            PhoneInfoHelper = new PhoneInfoHelper { PhoneInfoElements = new List<object>() };
            VideoInfo = new VideoInfo();
        }

        public string DisplayName { get; set; }
        public string ModelName { get; set; }
        public string Operator { get; set; }
        public string DCAProgID { get; set; }
        /// <summary>
        /// The device's ID; the display name unless set.
        /// </summary>
        public string IMEI { get; set; }
        public DeviceType Type { get; set; }
        public DeviceConnectMode DeviceConnectionMode { get; set; }
        public List<IDeviceConnectionInfo> DeviceConnectionList { get; private set; }
        public PhoneInfoHelper PhoneInfoHelper { get; set; }
        public VideoInfo VideoInfo { get; set; }
        /// <summary>
        /// The device service that keeps this phone's files.
        /// </summary>
        internal DeviceHelper Service { get; set; }

        public event EventHandler AddableConnectionEvent;

        /// <summary>
        /// Puts a memory into the phone and tells the listeners; a memory on the drive of one taken
        /// out holds that memory's files again.
        /// </summary>
        public DeviceConnection AddConnection(VolumeInfo volume, string drive, ConnectionMode mode, long totalSize)
        {
            DeviceConnection connection = new DeviceConnection(this, volume, drive, mode, totalSize);
            DeviceConnectionList.Add(connection);
            if (Service != null)
            {
                foreach (FileInfo_ file in Service.Files.Where(f => !DeviceConnectionList.Contains(f.ConInfo) && f.ConInfo.Drive == drive))
                {
                    file.ConInfo = connection;
                }
            }
            if (AddableConnectionEvent != null)
            {
                AddableConnectionEvent(this, EventArgs.Empty);
            }
            return connection;
        }

        /// <summary>
        /// Whether an operation is under way on the device; the stand-in phone answers each request
        /// in turn, so none is.
        /// </summary>
        public bool CheckWorking(DeviceOperation operation)
        {
            return false;
        }

        public bool IsUsedPhoneinfo()
        {
            return PhoneInfoHelper.PhoneInfoElements.Count > 0;
        }

        /// <summary>
        /// A property of the model's database entry; the stand-in phone's model has none.
        /// </summary>
        public string GetModelDBProperty(string name)
        {
            return null;
        }

        public string GetPropertyValueFromProfile(string name, int index)
        {
            return GetModelDBProperty(name + index);
        }

        /// <summary>
        /// Saves the file into the target folder as its thumbnail, reporting as
        /// TransferFileToPCAuto does.
        /// </summary>
        public void GetThumbnailFile(string path, int size, string targetPath, CallbackDelegate callback, EFileType type)
        {
            Service.TransferFileToPCAuto(path, targetPath, EContentsType.Image, callback);
        }
    }

    /// <summary>
    /// Stand-in device service of one phone: keeps the phone's files and playlists in memory and
    /// answers each request through its callback, later, with the statuses its callers test for.
    /// A file sent from the PC keeps that PC file as its SourcePath; a file saved to the PC copies
    /// it. A mass-storage memory is a drive, so its files are reported with the drive in front;
    /// playlist items are kept and reported without it.
    /// </summary>
    public class DeviceHelper
    {
        private const string PuoidPrefix = "[PUOID]";
        private readonly List<FileInfo_> _files = new List<FileInfo_>();
        private readonly Dictionary<string, List<string>> _playlists = new Dictionary<string, List<string>>(StringComparer.OrdinalIgnoreCase);
        private readonly HashSet<string> _cache = new HashSet<string>();
        private readonly Dictionary<Type, object> _dataServices = new Dictionary<Type, object>();
        private int _nextPuoid = 1;
        private readonly object _queueLock = new object();
        private Task _queue = Task.FromResult(0);

        public DeviceHelper(PhoneDevice device)
        {
            Device = device;
            device.Service = this;
            DeviceName = device.DisplayName;
            SupportedApps = new HashSet<DeviceServiceEnum>();
            LockedFiles = new HashSet<FileInfo_>();
            ProtectedFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        }

        public PhoneDevice Device { get; private set; }
        public string DeviceName { get; set; }
        public bool IsListingProgressed { get; set; }
        public HashSet<DeviceServiceEnum> SupportedApps { get; private set; }
        /// <summary>
        /// The files that the phone refuses to delete.
        /// </summary>
        public HashSet<FileInfo_> LockedFiles { get; private set; }
        /// <summary>
        /// The PC files that the phone refuses to take, as DRM-protected.
        /// </summary>
        public HashSet<string> ProtectedFiles { get; private set; }

        public event EventHandler<FileServiceEventArgs> FileEvent;
        public event EventHandler<PlayListEventArgs> CreatePlayListEvent;
        public event EventHandler<PlayListItemEventArgs> InsertPlayListItemEvent;

        internal IEnumerable<FileInfo_> Files
        {
            get { return _files; }
        }

        /// <summary>
        /// Runs a request after the requests before it, as the device service answers: the caller
        /// goes on while the callback comes later, on the caller's SynchronizationContext (the UI
        /// thread) where it has one, otherwise on the device's own thread.
        /// </summary>
        internal void Run(Action request)
        {
            SynchronizationContext context = SynchronizationContext.Current;
            if (context != null)
            {
                context.Post(state => request(), null);
                return;
            }
            lock (_queueLock)
            {
                _queue = _queue.ContinueWith(done => request(), TaskScheduler.Default);
            }
        }

        #region Files

        /// <summary>
        /// The path without the connection's drive, starting with "\".
        /// </summary>
        internal static string RelativePath(IDeviceConnectionInfo conInfo, string path)
        {
            if (conInfo != null && !string.IsNullOrEmpty(conInfo.Drive) && path.StartsWith(conInfo.Drive, StringComparison.OrdinalIgnoreCase))
            {
                path = path.Substring(conInfo.Drive.Length);
            }
            return "\\" + path.TrimStart('\\');
        }

        /// <summary>
        /// The path as the connection reports it: with the drive in front on a mass-storage
        /// memory ("X:\Music\a.ogg"), without it elsewhere.
        /// </summary>
        private static string DevicePath(IDeviceConnectionInfo conInfo, string path)
        {
            path = RelativePath(conInfo, path);
            return conInfo.ConnectionMode == ConnectionMode.MSC ? conInfo.Drive.TrimEnd('\\') + path : path;
        }

        /// <summary>
        /// Puts a file on the device, as if it were made there.
        /// </summary>
        public FileInfo_ AddFile(IDeviceConnectionInfo conInfo, string path, ulong size)
        {
            FileInfo_ file = new FileInfo_
            {
                ConInfo = conInfo,
                Path = DevicePath(conInfo, path),
                Size = size,
                PUOID = (_nextPuoid++).ToString(),
                CreatedTime = DateTime.Now,
                ModifiedTime = DateTime.Now
            };
            _files.Add(file);
            RaiseFileEvent(EventMode.OnNewObject, file);
            return file;
        }

        /// <summary>
        /// The file at that path on that connection (on any connection where conInfo is null),
        /// with or without the drive; a path may start with "[PUOID]id", which names the file by
        /// its object ID.
        /// </summary>
        private FileInfo_ FindFile(IDeviceConnectionInfo conInfo, string path)
        {
            if (path != null && path.StartsWith(PuoidPrefix))
            {
                string id = path.Substring(PuoidPrefix.Length);
                int end = id.IndexOf('\\');
                if (end > -1)
                {
                    id = id.Substring(0, end);
                }
                return _files.FirstOrDefault(f => (conInfo == null || f.ConInfo == conInfo) && f.PUOID == id);
            }
            return path == null ? null : _files.FirstOrDefault(f => (conInfo == null || f.ConInfo == conInfo)
                && string.Equals(RelativePath(f.ConInfo, f.Path), RelativePath(f.ConInfo, path), StringComparison.OrdinalIgnoreCase));
        }

        private FileInfo_ FindFile(string path)
        {
            return FindFile(null, path);
        }

        /// <summary>
        /// Tells the listeners of a file that was made, deleted or changed. The stand-in phone's
        /// model asks for no direct events (useAddMTPEvent), so FileEvent tells them.
        /// </summary>
        private void RaiseFileEvent(EventMode mode, FileInfo_ file)
        {
            if (FileEvent != null)
            {
                FileEvent(this, new FileServiceEventArgs { EventMode = mode, FileInfo = file });
            }
        }

        public void ListAllFiles(IDeviceConnectionInfo conInfo, EContentsType contentsType, ExecCallback callback)
        {
            ListAllFiles(conInfo, contentsType, callback, true);
        }

        /// <summary>
        /// Reports each file of the connection (Listing), then the end of the listing (Complete).
        /// </summary>
        public void ListAllFiles(IDeviceConnectionInfo conInfo, EContentsType contentsType, ExecCallback callback, bool fromCache)
        {
            Run(() =>
            {
                IsListingProgressed = true;
                List<FileInfo_> files = _files.Where(f => f.ConInfo == conInfo).ToList();
                for (int i = 0; i < files.Count; i++)
                {
                    callback(new CallbackInfo(CallError.Success, CallStatus.Listing, string.Empty, i + 1, files.Count, files[i]));
                }
                IsListingProgressed = false;
                callback(new CallbackInfo(CallError.Success, CallStatus.Complete, string.Empty, files.Count, files.Count, null));
            });
        }

        /// <summary>
        /// Deletes one file and reports DELETE, then RESULT; both carry FILE_NOT_FOUND where the
        /// file is not there and ACCESS_DENIED where the phone refuses to delete it.
        /// </summary>
        public void Delete(IDeviceConnectionInfo conInfo, string path, ExecCallback callback)
        {
            Run(() =>
            {
                FileInfo_ file;
                CallError error = RemoveFile(conInfo, path, out file);
                FileInfo_ reported = file ?? new FileInfo_ { ConInfo = conInfo, Path = path };
                callback(new CallbackInfo(error, CallStatus.DELETE, string.Empty, 1, 1, reported));
                callback(new CallbackInfo(error, CallStatus.RESULT, string.Empty, 1, 1, reported));
            });
        }

        /// <summary>
        /// Deletes one file and reports Succeeded; then Complete, with SomeItemsNotExist where the
        /// file was not there or ACCESS_DENIED where the phone refuses to delete it, carrying the
        /// task.
        /// </summary>
        public void Delete(IDeviceConnectionInfo conInfo, string path, ITaskProvider provider, ExecCallback callback)
        {
            Run(() =>
            {
                FileInfo_ file;
                CallError error = RemoveFile(conInfo, path, out file);
                if (error == CallError.Success)
                {
                    callback(new CallbackInfo(CallError.Success, CallStatus.Succeeded, string.Empty, 1, 1, file) { Provider = provider });
                }
                else if (error == CallError.FILE_NOT_FOUND)
                {
                    error = CallError.SomeItemsNotExist;
                }
                FileInfo_ reported = file ?? new FileInfo_ { ConInfo = conInfo, Path = path };
                callback(new CallbackInfo(error, CallStatus.Complete, string.Empty, 1, 1, reported) { Provider = provider });
            });
        }

        /// <summary>
        /// Removes the file from the device and from its playlists, unless the phone refuses to
        /// delete it.
        /// </summary>
        private CallError RemoveFile(IDeviceConnectionInfo conInfo, string path, out FileInfo_ file)
        {
            file = FindFile(conInfo, path);
            if (file == null)
            {
                return CallError.FILE_NOT_FOUND;
            }
            if (LockedFiles.Contains(file))
            {
                return CallError.ACCESS_DENIED;
            }
            _files.Remove(file);
            string itemPath = RelativePath(file.ConInfo, file.Path);
            foreach (List<string> items in _playlists.Values)
            {
                items.RemoveAll(item => string.Equals(item, itemPath, StringComparison.OrdinalIgnoreCase));
            }
            RaiseFileEvent(EventMode.OnDelObject, file);
            return CallError.None;
        }

        /// <summary>
        /// Renames a file, or a playlist given by its playlist path; reports Rename (and
        /// PlayListChanged for a playlist). A name that another playlist has is refused.
        /// </summary>
        public void RenameDeviceFile(IDeviceConnectionInfo conInfo, string path, string newName, ExecCallback callback)
        {
            Run(() =>
            {
                string oldName = Path.GetFileNameWithoutExtension(path);
                List<string> items;
                if (_playlists.TryGetValue(oldName, out items) && string.Equals(path, PlaylistPath(oldName), StringComparison.OrdinalIgnoreCase))
                {
                    string name = Path.GetExtension(newName) == Path.GetExtension(path) ? Path.GetFileNameWithoutExtension(newName) : newName;
                    if (_playlists.ContainsKey(name) && !string.Equals(name, oldName, StringComparison.OrdinalIgnoreCase))
                    {
                        callback(new CallbackInfo(CallError.ALREADY_EXISTS, CallStatus.Rename, name, 0, 1, new FileInfo_ { ConInfo = conInfo, Path = path }));
                        return;
                    }
                    _playlists.Remove(oldName);
                    _playlists[name] = items;
                    callback(new CallbackInfo(CallError.None, CallStatus.Rename, string.Empty, 1, 1, new FileInfo_ { ConInfo = conInfo, Path = PlaylistPath(name) }));
                    callback(new CallbackInfo(CallError.None, CallStatus.PlayListChanged, string.Empty, 1, 1, null));
                    return;
                }
                FileInfo_ file = FindFile(conInfo, path);
                if (file == null)
                {
                    callback(new CallbackInfo(CallError.FILE_NOT_FOUND, CallStatus.Rename, string.Empty, 0, 0, new FileInfo_ { ConInfo = conInfo, Path = path }));
                    return;
                }
                file.Path = Path.Combine(Path.GetDirectoryName(file.Path) ?? string.Empty, newName);
                file.ModifiedTime = DateTime.Now;
                RaiseFileEvent(EventMode.OnFileChanged, file);
                callback(new CallbackInfo(CallError.None, CallStatus.Rename, string.Empty, 1, 1, file));
            });
        }

        public bool IsDriveReady(IDeviceConnectionInfo conInfo)
        {
            return conInfo != null && conInfo.CanBeBrowsed && Device.DeviceConnectionList.Contains(conInfo);
        }

        /// <summary>
        /// The free and the total bytes of the connection's memory.
        /// </summary>
        public void GetMemorySize(IDeviceConnectionInfo conInfo, ref long free, ref long total)
        {
            DeviceConnection connection = conInfo as DeviceConnection;
            total = connection == null ? 0 : connection.TotalSize;
            long used = _files.Where(f => f.ConInfo == conInfo).Sum(f => (long)f.Size);
            free = Math.Max(0, total - used);
        }

        public void RefreshDeviceCache()
        {
            _cache.Clear();
        }

        public bool CheckExistCache(FileInfo_ fileInfo)
        {
            return _cache.Contains(fileInfo.Path);
        }

        public void AddCacheFile(FileInfo_ fileInfo)
        {
            _cache.Add(fileInfo.Path);
        }

        public void DeleteCacheFile(FileInfo_ fileInfo, EMediaType mediaType, CompareDuplicateCache compare)
        {
            _cache.Remove(fileInfo.Path);
        }

        #endregion

        #region Transfer

        private string DeviceFolder(string folder)
        {
            return string.IsNullOrEmpty(folder) ? "\\" : folder;
        }

        /// <summary>
        /// Puts a copy of a file into a folder of the connection, in place of a file already at
        /// that path.
        /// </summary>
        private FileInfo_ StoreFile(IDeviceConnectionInfo conInfo, string folder, string name, ulong size, string sourcePath)
        {
            FileInfo_ file = new FileInfo_
            {
                ConInfo = conInfo,
                Path = DevicePath(conInfo, Path.Combine(DeviceFolder(folder), name)),
                Size = size,
                PUOID = (_nextPuoid++).ToString(),
                SourcePath = sourcePath,
                CreatedTime = DateTime.Now,
                ModifiedTime = DateTime.Now
            };
            _files.RemoveAll(f => f.ConInfo == conInfo && string.Equals(f.Path, file.Path, StringComparison.OrdinalIgnoreCase));
            _files.Add(file);
            RaiseFileEvent(EventMode.OnNewObject, file);
            return file;
        }

        /// <summary>
        /// Copies a PC file onto the device; null where the PC file is missing, DRM-protected, or
        /// larger than the free memory.
        /// </summary>
        private FileInfo_ ReceiveFile(IDeviceConnectionInfo conInfo, string pcPath, out CallError error)
        {
            error = CallError.SUCCESS;
            if (!File.Exists(pcPath))
            {
                error = CallError.FILE_NOT_FOUND;
                return null;
            }
            if (ProtectedFiles.Contains(pcPath))
            {
                error = CallError.DRMFILE;
                return null;
            }
            long free = 0, total = 0;
            GetMemorySize(conInfo, ref free, ref total);
            long size = new FileInfo(pcPath).Length;
            if (size > free)
            {
                error = CallError.OUTOFSPACE;
                return null;
            }
            return StoreFile(conInfo, null, Path.GetFileName(pcPath), (ulong)size, pcPath);
        }

        /// <summary>
        /// Reports what transferItem gives for each file of a transfer, then endStatus with the
        /// error of the last file that failed and that file's path, or SUCCESS.
        /// </summary>
        private static void Transfer(int count, Func<int, CallbackInfo> transferItem, CallStatus endStatus, ExecCallback callback)
        {
            CallbackInfo failed = null;
            for (int i = 0; i < count; i++)
            {
                CallbackInfo item = transferItem(i);
                if (item.Error != CallError.SUCCESS)
                {
                    failed = item;
                }
                callback(item);
            }
            callback(new CallbackInfo(failed == null ? CallError.SUCCESS : failed.Error, endStatus, string.Empty, count, count, failed == null ? null : failed.FileInfo));
        }

        /// <summary>
        /// Sends PC files to the device: reports each file (itemStatus, or DRMFILE, OUTOFSPACE or
        /// FILE_NOT_FOUND with the PC path), adds it to the playlist where one is named, then
        /// reports endStatus.
        /// </summary>
        private void SendFiles(IDeviceConnectionInfo conInfo, string[] pcPaths, string playlistName, CallStatus itemStatus, CallStatus endStatus, ExecCallback callback)
        {
            Transfer(pcPaths.Length, i =>
            {
                CallError error;
                FileInfo_ file = ReceiveFile(conInfo, pcPaths[i], out error);
                if (file != null && !string.IsNullOrEmpty(playlistName))
                {
                    AddToPlaylist(playlistName, RelativePath(conInfo, file.Path));
                }
                return new CallbackInfo(error, itemStatus, string.Empty, 0, 0, file ?? new FileInfo_ { ConInfo = conInfo, Path = pcPaths[i] });
            }, endStatus, callback);
        }

        public void TransferToDevice(IDeviceConnectionInfo conInfo, string[] pcPaths, ExecCallback callback, bool showProgress)
        {
            Run(() =>
            {
                SendFiles(conInfo, pcPaths, null, CallStatus.AddedItem, CallStatus.COMPLETED, callback);
            });
        }

        public void TransferToDevice(IDeviceConnectionInfo conInfo, string[] pcPaths, ExecCallback callback, bool showProgress, string playlistName)
        {
            Run(() =>
            {
                SendFiles(conInfo, pcPaths, playlistName, CallStatus.AddedItem, CallStatus.COMPLETED, callback);
            });
        }

        public void TransferToDevice(IDeviceConnectionInfo conInfo, string[] pcPaths, useSyncBox syncBox, receiveMetaUI metaUI, ExecCallback callback)
        {
            Run(() =>
            {
                SendFiles(conInfo, pcPaths, null, CallStatus.InProgress, CallStatus.Completed, callback);
            });
        }

        public void TransferToDevice2(IDeviceConnectionInfo conInfo, string[] pcPaths, useSyncBox syncBox, ExecCallback callback)
        {
            Run(() =>
            {
                SendFiles(conInfo, pcPaths, null, CallStatus.InProgress, CallStatus.Completed, callback);
            });
        }

        /// <summary>
        /// Copies device files from one connection, of this phone or another, into a folder of
        /// this phone's connection.
        /// </summary>
        public void TransferDeviceToDevice(IDeviceConnectionInfo source, string[] paths, IDeviceConnectionInfo target, string folder, ExecCallback callback, bool showProgress)
        {
            Run(() =>
            {
                Transfer(paths.Length, i =>
                {
                    FileInfo_ original = source.Parent.Service.FindFile(source, paths[i]);
                    if (original == null)
                    {
                        return new CallbackInfo(CallError.FILE_NOT_FOUND, CallStatus.AddedItem, string.Empty, 0, 0, new FileInfo_ { ConInfo = source, Path = paths[i] });
                    }
                    FileInfo_ copy = StoreFile(target, folder, Path.GetFileName(original.Path), original.Size, original.SourcePath);
                    return new CallbackInfo(CallError.SUCCESS, CallStatus.AddedItem, string.Empty, 0, 0, copy);
                }, CallStatus.COMPLETED, callback);
            });
        }

        /// <summary>
        /// Writes a device file into a PC folder: a copy of its source where that is on the PC and
        /// is not the target itself, otherwise a file of its size; a playlist path gives its entries
        /// as "name.m3u". The report's FileInfo is the PC file, with the device path as its
        /// SourcePath; null, with FILE_NOT_FOUND or WRITE_FAILED, where it is not written.
        /// </summary>
        private FileInfo_ SaveFile(IDeviceConnectionInfo conInfo, string devicePath, string pcPath, out CallError error)
        {
            error = CallError.SUCCESS;
            try
            {
                string name = Path.GetFileNameWithoutExtension(devicePath);
                if (_playlists.ContainsKey(name) && string.Equals(devicePath, PlaylistPath(name), StringComparison.OrdinalIgnoreCase))
                {
                    pcPath = Path.Combine(pcPath, name + ".m3u");
                    File.WriteAllLines(pcPath, _playlists[name]);
                    return new FileInfo_ { ConInfo = conInfo, Path = pcPath, Size = (ulong)new FileInfo(pcPath).Length, SourcePath = devicePath };
                }
                FileInfo_ file = FindFile(conInfo, devicePath);
                if (file == null)
                {
                    error = CallError.FILE_NOT_FOUND;
                    return null;
                }
                if (Directory.Exists(pcPath))
                {
                    pcPath = Path.Combine(pcPath, Path.GetFileName(file.Path));
                }
                if (!string.IsNullOrEmpty(file.SourcePath) && File.Exists(file.SourcePath))
                {
                    if (!string.Equals(Path.GetFullPath(file.SourcePath), Path.GetFullPath(pcPath), StringComparison.OrdinalIgnoreCase))
                    {
                        File.Copy(file.SourcePath, pcPath, true);
                    }
                }
                else
                {
                    using (FileStream stream = File.Create(pcPath))
                    {
                        stream.SetLength((long)file.Size);
                    }
                }
                return new FileInfo_ { ConInfo = conInfo, Path = pcPath, Size = file.Size, PUOID = file.PUOID, SourcePath = file.Path };
            }
            catch (IOException)
            {
                error = CallError.WRITE_FAILED;
                return null;
            }
        }

        private void SaveFiles(DevFileInfo[] files, string folder, CallStatus itemStatus, CallStatus endStatus, ExecCallback callback)
        {
            Transfer(files.Length, i =>
            {
                CallError error;
                FileInfo_ saved = SaveFile(files[i].conInfo, files[i].devicePath, folder, out error);
                return new CallbackInfo(error, itemStatus, string.Empty, 0, 0, saved ?? new FileInfo_ { ConInfo = files[i].conInfo, Path = files[i].devicePath });
            }, endStatus, callback);
        }

        private static DevFileInfo[] ToDevFiles(IDeviceConnectionInfo conInfo, string[] paths)
        {
            return paths.Select(p => new DevFileInfo { conInfo = conInfo, devicePath = p }).ToArray();
        }

        public void TransferToPC(DevFileInfo[] files, ulong totalSize, string folder, ExecCallback callback, bool showProgress)
        {
            Run(() =>
            {
                SaveFiles(files, folder, CallStatus.AddedItem, CallStatus.COMPLETED, callback);
            });
        }

        public void TransferToPC(IDeviceConnectionInfo conInfo, string[] paths, int index, string folder, ExecCallback callback, bool showProgress)
        {
            Run(() =>
            {
                SaveFiles(ToDevFiles(conInfo, paths), folder, CallStatus.AddedItem, CallStatus.COMPLETED, callback);
            });
        }

        public void TransferToPC(IDeviceConnectionInfo conInfo, string[] paths, string folder, ExecCallback callback, bool showProgress, bool overwrite)
        {
            Run(() =>
            {
                SaveFiles(ToDevFiles(conInfo, paths), folder, CallStatus.InProgress, CallStatus.Completed, callback);
            });
        }

        /// <summary>
        /// Saves one device file into a PC folder, which it makes where it is missing, reporting
        /// TransferBegin and then TransferEnd.
        /// </summary>
        public void TransferFileToPCAuto(string devicePath, string pcFolder, EContentsType contentsType, CallbackDelegate callback)
        {
            Run(() =>
            {
                FileInfo_ file = FindFile(devicePath);
                IDeviceConnectionInfo conInfo = file == null ? null : file.ConInfo;
                callback(new CallbackInfo(CallError.PhoneSuccess, CallStatus.TransferBegin, string.Empty, 0, 1, file));
                FileInfo_ saved = null;
                CallError error = CallError.FILE_NOT_FOUND;
                if (file != null)
                {
                    Directory.CreateDirectory(pcFolder);
                    saved = SaveFile(conInfo, devicePath, pcFolder, out error);
                }
                callback(new CallbackInfo(error, CallStatus.TransferEnd, string.Empty, 1, 1, saved ?? new FileInfo_ { Path = devicePath }) { ConInfo = conInfo });
            });
        }

        #endregion

        #region Playlists

        private string PlaylistPath(string name)
        {
            return "\\Playlists\\" + name + ".m3u";
        }

        private FileInfo_ PlaylistFile(string name)
        {
            return new FileInfo_ { ConInfo = Device.DeviceConnectionList.FirstOrDefault(), Path = PlaylistPath(name) };
        }

        /// <summary>
        /// A playlist item as the phone reports it: its path without the drive, with the file's
        /// connection, object ID and size where the file is there.
        /// </summary>
        private FileInfo_ PlaylistItem(string itemPath)
        {
            FileInfo_ file = FindFile(itemPath) ?? new FileInfo_();
            return new FileInfo_ { ConInfo = file.ConInfo, Path = itemPath, PUOID = file.PUOID, Size = file.Size };
        }

        private void AddToPlaylist(string name, string itemPath)
        {
            List<string> items;
            if (!_playlists.TryGetValue(name, out items))
            {
                return;
            }
            items.Add(itemPath);
            if (InsertPlayListItemEvent != null)
            {
                InsertPlayListItemEvent(this, new PlayListItemEventArgs { ItemName = name, ItemPath = itemPath });
            }
        }

        private IEnumerable<string> GetPlaylistItems(string name)
        {
            List<string> items;
            return _playlists.TryGetValue(name, out items) ? items : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Puts a playlist of those files on the device, as if it were made there.
        /// </summary>
        public void AddPlaylist(string name, params FileInfo_[] files)
        {
            NewPlaylist(name);
            _playlists[name].AddRange(files.Select(f => RelativePath(f.ConInfo, f.Path)));
        }

        /// <summary>
        /// Makes an empty playlist; reports Create, then PlayListChanged; a taken or empty name
        /// ends with the error.
        /// </summary>
        public void CreatePlaylist(EContentsType contentsType, string name, ExecCallback callback)
        {
            Run(() =>
            {
                CallError error = NewPlaylist(name);
                callback(new CallbackInfo(error, CallStatus.Create, name, 1, 1, PlaylistFile(name)));
                if (error != CallError.None)
                {
                    return;
                }
                if (CreatePlayListEvent != null)
                {
                    CreatePlayListEvent(this, new PlayListEventArgs { PlaylistName = name, PlaylistPath = PlaylistPath(name) });
                }
                callback(new CallbackInfo(CallError.None, CallStatus.PlayListChanged, name, 1, 1, PlaylistFile(name)));
            });
        }

        /// <summary>
        /// Makes an empty playlist of one media type; reports InProgress, then Completed; a taken
        /// or empty name ends with the error.
        /// </summary>
        public void CreatePlaylist(EContentsType contentsType, string name, EMediaType mediaType, ExecCallback callback)
        {
            Run(() =>
            {
                CallError error = NewPlaylist(name);
                callback(new CallbackInfo(error, CallStatus.InProgress, name, 1, 1, PlaylistFile(name)));
                if (error == CallError.None)
                {
                    callback(new CallbackInfo(CallError.None, CallStatus.Completed, name, 1, 1, PlaylistFile(name)));
                }
            });
        }

        private CallError NewPlaylist(string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return CallError.FILE_NOT_FOUND;
            }
            if (_playlists.ContainsKey(name))
            {
                return CallError.ALREADY_EXISTS;
            }
            _playlists.Add(name, new List<string>());
            return CallError.None;
        }

        /// <summary>
        /// Deletes a playlist (not its files); reports Delete, then PlayListChanged; a missing
        /// playlist ends with FILE_NOT_FOUND.
        /// </summary>
        public void DeletePlaylist(EContentsType contentsType, string name, ExecCallback callback)
        {
            Run(() =>
            {
                CallError error = _playlists.Remove(name) ? CallError.None : CallError.FILE_NOT_FOUND;
                callback(new CallbackInfo(error, CallStatus.Delete, name, 1, 1, PlaylistFile(name)));
                if (error == CallError.None)
                {
                    callback(new CallbackInfo(CallError.None, CallStatus.PlayListChanged, name, 1, 1, PlaylistFile(name)));
                }
            });
        }

        /// <summary>
        /// Reports each playlist (InitPlayList), then PlayListChanged.
        /// </summary>
        public void ListPlaylist(EContentsType contentsType, ExecCallback callback)
        {
            Run(() =>
            {
                List<string> names = _playlists.Keys.ToList();
                for (int i = 0; i < names.Count; i++)
                {
                    callback(new CallbackInfo(CallError.None, CallStatus.InitPlayList, names[i], i + 1, names.Count, PlaylistFile(names[i])));
                }
                callback(new CallbackInfo(CallError.None, CallStatus.PlayListChanged, string.Empty, names.Count, names.Count, null));
            });
        }

        /// <summary>
        /// Reports each item of a playlist (Progress, with the playlist's name as the message), then
        /// End.
        /// </summary>
        public void ListPlaylistItem(EContentsType contentsType, string name, ExecCallback callback)
        {
            Run(() =>
            {
                List<string> items = GetPlaylistItems(name).ToList();
                for (int i = 0; i < items.Count; i++)
                {
                    callback(new CallbackInfo(CallError.None, CallStatus.Progress, name, i + 1, items.Count, PlaylistItem(items[i])));
                }
                callback(new CallbackInfo(CallError.None, CallStatus.End, name, items.Count, items.Count, null));
            });
        }

        /// <summary>
        /// Adds a device file to a playlist; reports Start, Progress, then End; a missing file or
        /// playlist ends with FILE_NOT_FOUND.
        /// </summary>
        public void InsertPlaylistItem(EContentsType contentsType, string name, string path, ExecCallback callback)
        {
            Run(() =>
            {
                callback(new CallbackInfo(CallError.None, CallStatus.Start, name, 0, 1, null));
                FileInfo_ file = FindFile(path);
                if (file == null || !_playlists.ContainsKey(name))
                {
                    callback(new CallbackInfo(CallError.FILE_NOT_FOUND, CallStatus.End, name, 0, 1, null));
                    return;
                }
                string itemPath = RelativePath(file.ConInfo, file.Path);
                AddToPlaylist(name, itemPath);
                callback(new CallbackInfo(CallError.None, CallStatus.Progress, name, 1, 1, PlaylistItem(itemPath)));
                callback(new CallbackInfo(CallError.None, CallStatus.End, name, 1, 1, null));
            });
        }

        /// <summary>
        /// Takes a file out of a playlist; reports DeleteItem with the task, then End; an item that
        /// is not in the playlist ends with FILE_NOT_FOUND.
        /// </summary>
        public void DeletePlaylistItem(EContentsType contentsType, string name, string path, ITaskProvider provider, ExecCallback callback)
        {
            Run(() =>
            {
                FileInfo_ file = FindFile(path);
                string itemPath = file == null ? path : RelativePath(file.ConInfo, file.Path);
                List<string> items;
                bool removed = _playlists.TryGetValue(name, out items) && items.RemoveAll(i => string.Equals(i, itemPath, StringComparison.OrdinalIgnoreCase)) > 0;
                callback(new CallbackInfo(removed ? CallError.None : CallError.FILE_NOT_FOUND, CallStatus.DeleteItem, name, 1, 1, PlaylistItem(itemPath)) { Provider = provider });
                if (removed)
                {
                    callback(new CallbackInfo(CallError.None, CallStatus.End, name, 1, 1, null) { Provider = provider });
                }
            });
        }

        #endregion

        #region Services

        public bool CheckSupportApp(DeviceServiceEnum service)
        {
            return SupportedApps.Contains(service);
        }

        /// <summary>
        /// Registers the data service that GetDataService hands out for its type.
        /// </summary>
        internal void SetDataService<T>(T service)
        {
            _dataServices[typeof(T)] = service;
        }

        public T GetDataService<T>()
        {
            object service;
            return _dataServices.TryGetValue(typeof(T), out service) ? (T)service : default(T);
        }

        /// <summary>
        /// Removes from the name every character listed in trimChars.
        /// </summary>
        public string GetMakeTrimString(string trimChars, string name)
        {
            return new string(name.Where(c => trimChars.IndexOf(c) < 0).ToArray());
        }

        /// <summary>
        /// Opens Windows Explorer at the path (a folder, or a shell path of the device).
        /// </summary>
        public void OpenBrowser(string path)
        {
            System.Diagnostics.Process.Start("explorer.exe", "\"" + path + "\"");
        }

        #endregion
    }
}
