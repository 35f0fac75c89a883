/*
 * Builds and tears down a device browsing view-model, and gates when its list may be loaded. The
 * constructor chooses the connection mode and reads an MTP option from the model database. It then
 * subscribes to sync completion, binds a shared item table when listing from root, and records
 * which apps the device supports. DeviceDisconnected reverses this setup: it aborts progress
 * tasks, stops playback, detaches handlers and shuts down the ebook service. DataLoading refreshes
 * the device cache and can defer loading through polling timers or stop at a privacy-lock check
 * before reloading. The two playlist handlers keep the playlist table and its item managers in
 * step with device notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Text;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

using Evvinor.MVVM;


using Evvinor.Interface.Device;
using Evvinor.Interface.DeviceDataService;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Sync;
using Evvinor.Interface.Util;

using Evvinor.Common.Util;

using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDragSource, IDropTarget, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {

        private bool _plugInLoaded = false;

        /// <summary>
        /// Starts true, and DataLoading sets the NeedMTPPhotoMetadata property back to true
        /// whenever an MTP photo view is refreshed.
        /// </summary>
        private bool _needMTPPhotoMetadata = true;     

        private bool _photoThumbnailLoading = false;
        private bool _showThumbnailStatusBar = false;
        private bool _userStoppedMetadataLoading = false;
        private Visibility _VisibilityIsMTPMode = Visibility.Collapsed;

        /// <summary>
        /// Set to true only by the constructor, in MTP mode, when the model property
        /// "useAddMTPEvent" equals "true" ignoring case.
        /// </summary>
        private bool _useAddMTPEvent = false;

        public EMemoryType _UseViewMemorytype = EMemoryType.Whole;
        /// <summary>
        /// Success and failure counters for the device side and the PC side; InitListFlag zeroes
        /// only the PC pair.
        /// </summary>
        private int _FailCnt_Device = 0;
        private int _SuccessCnt_Device = 0;
        private int _FailCnt_PC = 0;
        private int _SuccessCnt_PC = 0;
        private int _ListFileCnt = 0;
        private int _GetMetaDataFile = 0;

        private bool _isSupportMusic = false;
        private bool _isSupportPhoto = false;
        private bool _isSupportVideo = false;
        private bool _isSupportEbook = false;
        /// <summary>
        /// Pipe-separated list of extensions, each with a leading dot.
        /// </summary>
        private string _notSupportMusicExtension = ".mmf|.ma2|.ma3|.ma5";
       
        private bool _isShowPlayListTable = false;
        private bool bRefresh = false;
        private bool _isPlaylistItmeListing = false;

        /// <summary>
        /// If this is non-null at disconnect, it is given the playlist-add cancel title, aborted
        /// and deregistered from the progress manager.
        /// </summary>
        private Evvinor.Interface.MainUI.ITaskProvider _globalPlaylistAddProvider = null;

        /// <summary>
        /// When the host lists from root, the constructor binds one of the host's shared tables
        /// here, chosen by content type; otherwise it stays null in this code.
        /// </summary>
        protected DataTable _itemsTable = null;

        /// <summary>
        /// InsertPlayListItemEvent appends rows to this table in a fixed 15-column order copied
        /// from ItemsTable.
        /// </summary>
        protected DataTable _PlayListItemsTable = null;
        public bool _playListFlag = false;
        public bool _listPlayList = false;
        private bool _isListed = false;
        private bool _isItemsAdded = false;
        private bool _isPlaylistLoaded;
        private int _progressbarforReadyToPlay = 0;
        private string _titleAsAMediaType = string.Empty;
        private bool _HeaderCheckEnable = false;

        protected List<EBookMetadata> _eBookMetaList = null;

        private Evvinor.Interface.DeviceDataService.IEBook _eBookDataService = null;
        /// <summary>
        /// Created by DataLoading with a 2000 ms period; while it is non-null, further DataLoading
        /// calls do not start another wait.
        /// </summary>
        private Timer _timerWaitForNoOperation = null;
        /// <summary>
        /// Created once by DataLoading in Obex mode with a 5000 ms period; the null check keeps a
        /// second timer from being started.
        /// </summary>
        private Timer _timerWaitForModemMemory = null;
        private int _deleteSuccessCnt = 0;
        private string _nomediaFolder = string.Empty;

        private bool _UIUpdate = false;
        private List<object[]> listForRetryDelete = null;

        private string _strDriveName_PC = string.Empty;
        private bool IsDeviceToDevicePaste = false;

        private Visibility _ListViewVisibility = Visibility.Visible;
        private Visibility _EmptyViewVisibility = Visibility.Collapsed;
        private Visibility _reLoadViewVisibility = Visibility.Collapsed;

        #region Button content (FOLDER)
        /// <summary>
        /// Localized captions for the add-file buttons of each content type.
        /// </summary>
        private string _MusicAddFileContent = Evvinor.Locale.Resources.Res.MNU_AddMusic;
    
        private string _PhotoAddFileContent = Evvinor.Locale.Resources.Res.MNU_AddPhoto;

        private string _VideoAddFileContent = Evvinor.Locale.Resources.Res.MNU_AddVideo;
       
        private string _EBookAddFileContent = Evvinor.Locale.Resources.Res.MSG_Ebook_Add;
        
        private string _RingToneAddFileContent = Evvinor.Locale.Resources.Res.MNU_AddRingtone;

        #endregion

        #region MemorySelect Properties
        // 접속된 메모리들의 목록 
        private ObservableCollection<MenuItem> _ConnectedMemory = null;
        /// <summary>
        /// Fields behind the memory-selection tool, recording which internal and external memories
        /// exist.
        /// </summary>
        private string _addMemoryPosiotion = string.Empty;
        private bool _isExistInternalMemory = false;
        private bool _isExistInternalMemory_2 = false;
        private bool _isExistInternalMemory_3 = false;
        private bool _isExistExternalMemory = false;
        private bool _isShowMemorySelectTool = false;
        private bool _filterPendingFlag = false;
        #endregion

        private string _searchText = string.Empty;

        private bool _bDragAndDropContextOpened = false;	

        /// <summary>
        /// Disposed in DeviceDisconnected when it is present.
        /// </summary>
        private Timer _timerListLoad = null;

        /// <summary>
        /// Free and total sizes of internal and external memory; InitListFlag resets all four to 0.
        /// </summary>
        private long _inFreeSzie = 0;
        private long _inTotalSize = 0;
        private long _exFreeSzie = 0;
        private long _exTotalSize = 0;

        private int _listCount = 0;
        /// <summary>
        /// Starts at -1, so no row is selected.
        /// </summary>
        private int _selectedIndex = -1;
        private object _selectedItem = null;

        private string _localThumbnailFolder = string.Empty;

        #region MTP Metadata 관련 변수
        /// <summary>
        /// Created unsignaled in the constructor; each Set releases a single waiter and then resets
        /// automatically.
        /// </summary>
        private AutoResetEvent _waitMTPTransfer = null;
        private Thread _getMetaDataThread = null;
        #endregion

        #region Ebook
        private ulong _eBookCheckScanCount;
        /// <summary>
        /// Disposed and nulled in DeviceDisconnected, but only when the ebook data service is still
        /// present.
        /// </summary>
        private Timer _eBookScanTimer;
        #endregion

        private bool _isAllSelected = false;

        public bool StatusMessageOwner = true;

        public bool _isThumbnailViewSelected = true;

        #region Player
        private string _statusBarMessage = "";
        #endregion

        protected bool IsSupportMusicPlayList = false;
        private bool IsSupportPhotoAlbum = false;
        private bool IsSupportVideoPlayList = false;
        private string _renameTargetPlaylistPath = string.Empty;

#region Playlist
        private string _playlistNameForSaveToPC = string.Empty;

        private ObservableCollection<MenuItem> _playlistMenuItems = null;
        private bool IsPLdeleting = false;

        private bool PlayListExternalDND = false;

        public Evvinor.Interface.MainUI.ITaskProvider _taskProviderForMTP = null;
#endregion

        protected bool bAbortDownload = true;
        
        private string ExternalPlayListTitle = string.Empty;

#region Drag/Drop
        private string[] _arrDropFiles = null;
        private bool IsDeviceToDeviceDrop = false;

        private List<string> _listDragDropFiles = null;
#endregion 

        private bool _showLoadingAnimation = false;
        private string _DeviceName = "";
        private bool flagBreakGetMetadata = false;

        #region Metadata
        private ReadytoPlayInfo _Info = null;
        #endregion

        #region BAT Tests
        /// <summary>
        /// Public switch plus counters and a text buffer for the BAT test run.
        /// </summary>
        public bool IsBATTestMode = false;

        private int BATSuccessCount = 0;
        private int BATProgressCount = 0;
        private int BATTotalCount = 0;
        private long BATTotalValidFileSize = 0;

        public StringBuilder BATStringBuilder = null;
        #endregion

        private bool isDeleteAllPlaylist = false;
        private bool isAddAllPlaylist = false;
        private bool isAddTolist = false;

        private bool isFirstListPlaylist = false;
        
        /// <summary>
        /// Second AutoResetEvent, used for playlist listing.
        /// </summary>
        private AutoResetEvent _waitListPlaylistEvent = null;

        /// <summary>
        /// The body is wrapped in a try that only logs, so a failure partway leaves the later
        /// fields at their defaults.
        /// </summary>
        public DeviceCommBaseVM(Evvinor.Interface.Framework.DevicePluginBase plugin, EContentsType myContentsType)
        {
            try
            {
                this.Plugin = plugin;
                MyContentsType = myContentsType;

                // Created first, so it exists even if a later step throws.
                _waitMTPTransfer = new AutoResetEvent(false);

                // Firmware views always use MSC, whatever connections the device reports.
                if (MyContentsType == Evvinor.Interface.Multimedia.EContentsType.Firmware)
                    ConMode = ConnectionMode.MSC;
                else
                {
                    IDeviceConnectionInfo primary = null;
                    IDeviceConnectionInfo secondary = null;

                    // Skips connections that cannot be browsed, and keeps the last browsable
                    // primary and the last browsable secondary it finds.
                    foreach (var device in Plugin.DeviceHost.DeviceHelper.Device.DeviceConnectionList)
                    {
                        if (device.CanBeBrowsed)
                        {
                            if (device.VolumeInfo == VolumeInfo.Primary)
                                primary = device;
                            else if (device.VolumeInfo == VolumeInfo.Secondary)
                                secondary = device;
                        }
                    }

                    // Primary wins over secondary; if neither was found, ConMode keeps the value
                    // it already had.
                    if (primary != null)
                        ConMode = primary.ConnectionMode;
                    else if (secondary != null)
                        ConMode = secondary.ConnectionMode;
                     
                }

                if (ConMode == ConnectionMode.MTP)
                {
                    // The model database is only consulted in MTP mode.
                    string useEventStr = Plugin.DeviceHost.DeviceHelper.Device.GetModelDBProperty("useAddMTPEvent");

                    // Null or empty leaves the flag false, and ToLower lets "True" or "TRUE"
                    // enable it.
                    if (!string.IsNullOrEmpty(useEventStr) && useEventStr.ToLower().Equals("true"))
                    {
                        _useAddMTPEvent = true;
                    }                    
                }
                
                // Called only after ConMode is settled, because the view depends on it.
                ViewChangeByConnectionMode();

                // Subscribed here and removed again in DeviceDisconnected.
                Plugin.DeviceHost.MultimediaSync.FileSyncCompleted += new FileSyncEventHandler(MultimediaSync_FileSyncCompleted);

                // Table index by type: Music 0, Image 1, Video 2, Ebook 3. Any other type leaves
                // _itemsTable unset.
                if (plugin.DeviceHost.IsListingFromRoot)
                {
                    if (MyContentsType == Evvinor.Interface.Multimedia.EContentsType.Music)
                    {
                        _itemsTable = Plugin.DeviceHost.ItemTable[0];
                    }
                    else if (MyContentsType == Evvinor.Interface.Multimedia.EContentsType.Image)
                    {
                        _itemsTable = Plugin.DeviceHost.ItemTable[1];
                    }
                    else if (MyContentsType == Evvinor.Interface.Multimedia.EContentsType.Video)
                    {
                        _itemsTable = Plugin.DeviceHost.ItemTable[2];
                    }
                    else if (MyContentsType == Evvinor.Interface.Multimedia.EContentsType.Ebook)
                    {
                        _itemsTable = Plugin.DeviceHost.ItemTable[3];
                    }
                }

                // Runs after the item table has been chosen.
                SetColumnSet();

                // Support flags for the four media apps, each queried separately from the device
                // helper.
                _isSupportMusic = Plugin.DeviceHelper.CheckSupportApp(Evvinor.Interface.Framework.DeviceServiceEnum.Music);
                _isSupportVideo = Plugin.DeviceHelper.CheckSupportApp(Evvinor.Interface.Framework.DeviceServiceEnum.Video);
                _isSupportPhoto = Plugin.DeviceHelper.CheckSupportApp(Evvinor.Interface.Framework.DeviceServiceEnum.Photo);
                _isSupportEbook = Plugin.DeviceHelper.CheckSupportApp(Evvinor.Interface.Framework.DeviceServiceEnum.Ebook);
                
            }
            catch (Exception e) { THNRLogger.Log(e.Message); }

            // Sits outside the try, so MTP mode still hides the bound element (default Collapsed)
            // even if construction threw.
            if (ConMode == ConnectionMode.MTP)
            {
                VisibilityIsMTPMode = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Runs the teardown steps in order; the first exception is logged and ends the teardown,
        /// so any later steps are skipped.
        /// </summary>
        protected void DeviceDisconnected()
        {
            try
            {
                if (_timerListLoad != null)
                    _timerListLoad.Dispose();

                // Each progress task is retitled with a cancel message before Abort, then
                // deregistered so the progress manager drops it.
                if (_globalProvider != null)
                {
                    _globalProvider.Title = Evvinor.Locale.Resources.Res.MSG_DevFileDeleteCancel;
                    _globalProvider.Abort();
                    Plugin.PluginHost.ProgressManager.DeRegisterTask(_globalProvider);
                }

                if (_globalPlaylistAddProvider != null)
                {
                    _globalPlaylistAddProvider.Title = Evvinor.Locale.Resources.Res.MSG_DevPLItemAddCancel;
                    _globalPlaylistAddProvider.Abort();
                    Plugin.PluginHost.ProgressManager.DeRegisterTask(_globalPlaylistAddProvider);
                }

                //Stop Play
                PlayStop(false);

                //Remove Event 
                EventUnregister();

                // Removing a handler that was never added is a no-op for C# events, so these lines
                // are harmless on any mode.
                Plugin.DeviceHelper.FileEvent -= DeviceHelper_FileEvent;
                Plugin.DeviceHost.MultimediaSync.FileSyncCompleted -= MultimediaSync_FileSyncCompleted;
                Plugin.DeviceHelper.Device.AddableConnectionEvent -= AddableConnection_Event;

                // The playlist create and insert handlers are detached only for Music views.
                if (MyContentsType == EContentsType.Music)
                {
                    Plugin.DeviceHelper.CreatePlayListEvent -= DeviceHelper_CreatePlayListEvent;
                    Plugin.DeviceHelper.InsertPlayListItemEvent -= DeviceHelper_InsertPlayListItemEvent;
                }

                // The scan timer is disposed before DeInit; with no data service, neither step
                // runs.
                if (_eBookDataService != null)
                {
                    if (_eBookScanTimer != null)
                    {
                        _eBookScanTimer.Dispose();
                        _eBookScanTimer = null;
                    }

                    _eBookDataService.DeInit();
                    _eBookDataService = null;
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        #region Event Register
        /// <summary>
        /// Empty hook for subclasses to detach their own handlers; DeviceDisconnected calls it
        /// after stopping playback.
        /// </summary>
        protected virtual void EventUnregister()
        {
        }

        /// <summary>
        /// Handles a playlist-created notification, and does nothing unless the device supports the
        /// Playlist app.
        /// </summary>
        protected void DeviceHelper_CreatePlayListEvent(object sender, PlayListEventArgs e)
        {
            try
            {
                if (Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.Playlist))
                {
                    // For an unknown path, a Music row and a manager named by the file name
                    // without extension are added, so "\Music\Road.m3u" gives "Road". For a known
                    // path, the items of the manager found by e.PlaylistName are cleared instead.
                    if (FindPluginPlaylistPath(e.PlaylistPath) == null)
                    {
                        String fileName = AddToPlayListTable(e.PlaylistPath, EPlaylistType.Music);
                        var pim = new PlayListItemManager(Path.GetFileNameWithoutExtension(e.PlaylistPath));

                        PlaylistItemMgr.Add(pim);
                    }
                    else
                    {
                        // 플레이 리스트 목록을 모두 제거한다. 
                        if(PlaylistItemMgr!=null)
                        ClearPlaylistItemMgr(FindPlaylistItemMgr(e.PlaylistName), 0, true);
                    }
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }

        /// <summary>
        /// Copies a newly inserted device item into the playlist table, but only when it targets
        /// the playlist currently selected.
        /// </summary>
        protected void DeviceHelper_InsertPlayListItemEvent(object sender, PlayListItemEventArgs e)
        {
            try
            {
                if (SelectedPlaylist != null)
                {
                    // The name comparison uses string.Equals, which is case-sensitive.
                    if (SelectedPlaylist.Name.Equals(e.ItemName))
                    {
                        DataRow dr = null;

                        string uoid = string.Empty;
                        // In other connection modes dr stays null, so nothing is added.
                        if (ConMode == ConnectionMode.MSC || ConMode == ConnectionMode.LocalPC || ConMode == ConnectionMode.MTP)
                        {
                            // For a path such as "[PUOID]12AB\song.mp3", the first backslash
                            // segment without its prefix gives the id "12AB".
                            if (e.ItemPath.StartsWith("[PUOID]"))
                            {
                                String[] arItems = e.ItemPath.Split(new char[] { '\\' });
                                uoid = arItems[0].Replace("[PUOID]", "");


                                // Single quotes are doubled so the id stays a literal inside the
                                // DataTable.Select filter; only the first match is used.
                                DataRow[] drs = ItemsTable.Select("PUOID = '" + uoid.Replace("'", "''") + "'");
                                if (drs != null && drs.GetLength(0) > 0)
                                {
                                    dr = drs[0];
                                }
                            }
                            else
                            {
                                // Rows.Find with two values needs a two-part primary key made of
                                // the path and a location tag. The "in" row is tried first, then
                                // "out_add1".
                                dr = ItemsTable.Rows.Find(new object[] { e.ItemPath, "in" });
                                if (dr == null)
                                {
                                    dr = ItemsTable.Rows.Find(new object[] { e.ItemPath, "out_add1" });
                                }
                            }
                        }

                        if (dr != null)
                        {

                            // The row is only copied while IsListing is true, and the value order
                            // must match the columns of _PlayListItemsTable.
                            if (Convert.ToBoolean(dr["IsListing"]))
                            {
                                _PlayListItemsTable.Rows.Add(new object[] 
                                { 
                                dr["IsListing"],
                                dr["LinkError"],
                                dr["PlayState"],
                                dr["FileName"],
                                dr["FileSize"],
                                dr["Title"],
                                dr["Artist"],
                                dr["Album"],
                                dr["Genre"],
                                dr["PlayTime"],
                                dr["Position"],
                                dr["FilePath"],
                                dr["OriPlayTime"],
                                dr["VolumeInfo"],
                                dr["PUOID"]
                                });

                            }

                            //	PUOID 가 있을 경우 PlayListItemMgr에서 IsNeedUpdate 을 True 로 세팅, 그렇지 않을 경우는 prev 상태의 PlayListItemMgr을 가지고 Write Playlist 하게 되는 이슈 
                            PlayListItemManager pim = FindPlaylistItemMgr(e.ItemName);

                            // The manager is flagged for update whenever a row was found, even if
                            // IsListing kept it out of the table.
                            if (pim != null)
                                pim.IsNeedUpdate = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }
        #endregion

        #region Others
        /// <summary>
        /// Resets the listing counters, the playlist flags, the memory sizes and the loaded state
        /// before a new listing.
        /// </summary>
        public void InitListFlag()
        {
            _listCount = 0;
            _FailCnt_PC = 0;
            _SuccessCnt_PC = 0;
            _playListFlag = false;
            _isShowPlayListTable = false;
            _listPlayList = false;

            // Dispatcher.Invoke blocks until the UI thread has cleared PlaylistList, so that clear
            // is finished before the managers are cleared.
            Application.Current.Dispatcher.Invoke(DispatcherPriority.Normal,
                new Action(() =>
                {
                    if (PlaylistList != null)
                        PlaylistList.Clear();
                })
                );

            if (PlaylistItemMgr != null)
                PlaylistItemMgr.Clear();

            _inFreeSzie = 0;
            _inTotalSize = 0;
            _exFreeSzie = 0;
            _exTotalSize = 0;
            IsPlaylistLoaded = false;
        }

        /// <summary>
        /// Clears the tables, then reads device information through the Windows Mobile path or the
        /// general one.
        /// </summary>
        public void InitConnectionInfo()
        {
            ClearDataTable();

            if (ConMode == ConnectionMode.WindowsMobile)
                GetDeviceInformationWM();
            else
                GetDeviceInformation();
        }

        /// <summary>
        /// Refreshes the device cache, may defer through a timer or stop at the privacy check, then
        /// reloads either the root list or this view's own list.
        /// </summary>
        public void DataLoading(bool IsRefresh)
        {
            try
            {
                this.Plugin.DeviceHelper.RefreshDeviceCache();

                // A disposed plugin stops here, after the cache refresh has already run.
                if (this.Plugin.IsDispose)
                    return;

                SetStatusOfListed();

                // An Obex connection whose modem listing is unfinished starts a 5 s poll, first
                // tick immediate, and returns. Once that timer exists, later calls fall through.
                if (ConMode == ConnectionMode.Obex && !Plugin.DeviceHost.IsModemListing)
                {
                    if (_timerWaitForModemMemory == null)
                    {
                        if (Plugin.DeviceHost.IsListingFromRoot)
                        {
                            // At root the host's animation is shown via BeginInvoke, which queues
                            // the work without waiting; otherwise this view's own flag is used.
                            Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                            {
                                Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(true);
                            }));
                        }
                        else
                        {
                            ShowLoadingAnimation = true;
                        }
                        
                        _timerWaitForModemMemory = new Timer(new TimerCallback(tmWaitForModemMemory), "DataLoading", 0, 5000);
                        return;
                    }
                }


                // For connections other than local or MSC, a running receive operation defers
                // loading with a 2 s poll. Local and MSC connections hide the animation and forget
                // the timer.
                if (ConMode != ConnectionMode.LocalPC && ConMode != ConnectionMode.MSC)
                {
                    if (DevInfo_Current.Parent.CheckWorking(DeviceOperation.ReceiveOperation))
                    {
                        if (_timerWaitForNoOperation == null)
                        {
                            if (Plugin.DeviceHost.IsListingFromRoot)
                                Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(true);
                            else
                                ShowLoadingAnimation = true;
                            _timerWaitForNoOperation = new Timer(new TimerCallback(tmWaitForNoOperation), "DataLoading", 0, 2000);
                            return;
                        }
                    }
                }
                else
                {
                    ShowLoadingAnimation = false;
                    _timerWaitForNoOperation = null;
                }

                bool isPhonebook = false;
                isPhonebook = DevInfo_Current.Parent.IsUsedPhoneinfo();

                // The privacy lock is checked for Image and Video, and for Music only when phone
                // info is not in use.
                if (MyContentsType == EContentsType.Image || MyContentsType == EContentsType.Video || (MyContentsType == EContentsType.Music && !isPhonebook))
                {
                    //폴더 터치 진입시 잠금 상태 Check.
                    if (Plugin.DeviceHost.CheckPrivacyLock(PrivacyLockType.FilesBy) != LockResponseInfo.Ok)
                    {
                        // If the lock is not Ok, the tree returns to the host plugin, the host is
                        // marked as canceled and nothing is loaded.
                        Plugin.PluginHost.PluginTree.GotoPlugin(Plugin.DeviceHost);
                        Plugin.DeviceHost.IsPrivacyLockCanceled = true;
                        return;
                    }
                    else
                    {
                        Plugin.DeviceHost.IsPrivacyLockCanceled = false;
                    }
                }

                // A refresh of an MTP photo view asks for its metadata again.
                if (IsRefresh && IsMTPPhoto)
                {
                    NeedMTPPhotoMetadata = true;
                }

                if (Plugin.DeviceHost.IsListingFromRoot)
                {
                    ReLoadListDataRoot(IsRefresh);
                }
                else
                {
                    ReLoadListData(IsRefresh);
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        //화면에 표출된 ebook 정보를 저장함
        private void AddEBookDownloadFolderMetaList(EBookMetadata eMeta)
        {
            // Null input is ignored, and an entry whose FileName is already in the list is not
            // added again.
            if (eMeta == null) return;

            bool isSameFile = false;

            // The loop checks every entry even after a match is found; the comparison uses string
            // ==, which is ordinal.
            foreach (EBookMetadata fileName in EBookDownloadFolderMetaList)
            {
                if (fileName.FileName == eMeta.FileName)
                    isSameFile = true;
            }

            if (!isSameFile)
                EBookDownloadFolderMetaList.Add(eMeta);
        }
        #endregion
    }
}
