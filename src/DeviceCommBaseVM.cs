/*
 * Holds the shared state and commands of a device content view model, split over partial class
 * files, for photo, video, e-book and playlist lists on a connected device. Commands are created
 * on first read and cached. They cover list and thumbnail view switching, ascending and descending
 * thumbnail sorting, and stopping or reloading photo metadata. UseViewEMemoryType picks which
 * connection info GetCurrentConnectionInfo returns. ItemsTable is the bound data table, and each
 * read of it also updates HeaderCheckEnable. Two timer callbacks wait for a device sync to finish
 * or for modem listing to begin, then hide the loading animation and call DataLoading(false).
 */
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.DeviceDataService;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Metadata;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.UI.Controls;
using Microsoft.Win32;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        protected abstract string[] MakeDataColumns { get; }

        private RelayCommand _stopLoadPhotoMetaData;
        private RelayCommand _reLoadPhotoMetaData;

        #region integrated from DeviceCommonLib
        private RelayCommand _ListViewCheckedCommand;
        private RelayCommand _ThumnailViewCheckedCommand;

        /// <summary>
        /// Starts as ascending. The SortType setter keeps the View menu check marks in step with
        /// this value.
        /// </summary>
        private ListSortDirection _SortType = ListSortDirection.Ascending;
        private RelayCommand _thumbnailIncreaseSortCommand;
        private RelayCommand _thumbnailDecreaseSortCommand;
        private RelayCommand _thumbnailSortCommand;

        private IList<PlayListItemManager> _playlistItemMgr;

        protected UI.Controls.MultiDragListView _mdListView = null;
        public string[] _eBookSelectedFiles;

        private Visibility _openProperties = Visibility.Collapsed;
        private RelayCommand _SelectFileNotPCSaveCommand;
        private RelayCommand _addFilesCommand;
        private RelayCommand _addFolderCommand;
        private RelayCommand _delFilesCommand;
        private RelayCommand _saveFilesCommand;
        private RelayCommand _noticeCommand;
        private RelayCommand _ViewInWindowsExplorerCommand;
        private RelayCommand _selecteAllCommand;
        private RelayCommand _deSelectAllCommand;
        private RelayCommand _copyCommand;
        private RelayCommand _pasteCommand;
        private RelayCommand _viewPropertiesCommand;
        private RelayCommand _reLoadClickCommand;
        private RelayCommand _MemorySelectCommand_File;
        private RelayCommand _PreviewMouseLeftButtonDownCommand;
        string _externalMemoryDirveName = string.Empty;
        string _internalMemoryDirveName = string.Empty;
        string _internalMemoryDirveName_2 = string.Empty;
        string _internalMemoryDirveName_3 = string.Empty;

        BackgroundWorker bgwSearch = null;

        /// <summary>
        /// The getter swaps a null backing list for a new empty one, so reads never return null.
        /// Assigning null here only resets the list to empty on the next read.
        /// </summary>
        protected List<EBookMetadata> EBookDownloadFolderMetaList
        {
            get
            {
                if (_eBookMetaList == null) _eBookMetaList = new List<EBookMetadata>();
                return _eBookMetaList;
            }
            set { _eBookMetaList = value; }
        }

        /// <summary>
        /// Returns null once the plugin is disposed, even if a service was cached earlier.
        /// Otherwise the first read resolves the IEBook data service through DeviceCenter for the
        /// host's current device and caches it for later reads.
        /// </summary>
        private IEBook EBookDataService
        {
            get
            {
                if (this.Plugin.IsDispose)
                    return null;

                if (_eBookDataService == null)
                    _eBookDataService = this.Plugin.PluginHost.DeviceCenter.GetDeviceHelper(this.Plugin.DeviceHost.DeviceHelper.Device).GetDataService<IEBook>();
                return _eBookDataService;
            }
        }

        private System.Collections.IList _selectedItems;
        private RelayCommand _itemSelectionChangedCommand;
        private RelayCommand _showThumbnailViewCommand;
        private RelayCommand _showListViewCommand;

        private ContextMenu _userPlaylistContextMenu = null;

        private RelayCommand _addPlaylistCommand;
        private RelayCommand _addPhotoAlbumCommand;
        private RelayCommand _addVideoPlayListCommand;
        private RelayCommand _deletePlaylistCommand;
        private RelayCommand _renamePlaylistCommand;
        private RelayCommand _saveToPCPlayListCommand;
        private RelayCommand _PlaylistMenuEnable;
        private RelayCommand _addToPlaylistCommand;

        /// <summary>
        /// Each read touches the disk. It takes the root of the system folder path, for example
        /// "C:\" from "C:\Windows\system32", then appends "Temp" to get "C:\Temp". It creates that
        /// folder if it is missing and returns "C:\Temp\" with a trailing backslash, so callers can
        /// append a file name directly.
        /// </summary>
        protected string TempFolderPath
        {
            get
            {
                string strPath = Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
                strPath += "Temp";
                if (!Directory.Exists(strPath))
                    Directory.CreateDirectory(strPath);

                return strPath += "\\";
            }
        }
        private string[] arrTempDropFiles;
        private RelayCommand _ReadToPlayInfoCancel;
        private RelayCommand _refreshCommand;
        #endregion

        public bool PluginLoaded
        {
            get { return this._plugInLoaded; }
            set { this._plugInLoaded = value; }
        }

        public bool NeedMTPPhotoMetadata
        {
            get { return _needMTPPhotoMetadata; }
            set { _needMTPPhotoMetadata = value; }
        }
        /// <summary>
        /// The setter logs the value before and after the change and always raises a change
        /// notification, even when the value is unchanged.
        /// </summary>
        public bool PhotoThumbnailLoading
        {
            get
            { return _photoThumbnailLoading; }
            set
            {
                THNRLogger.OutputDebugString(string.Format("[jordan] - PhotoThumbnailLoaded Changed - before {0}", _photoThumbnailLoading));
                _photoThumbnailLoading = value;
                THNRLogger.OutputDebugString(string.Format("[jordan] - PhotoThumbnailLoaded Changed - after {0}", _photoThumbnailLoading));
                OnPropertyChanged("PhotoThumbnailLoading");
            }
        }
        /// <summary>
        /// The getter logs every read. The setter raises no notification of its own; instead it
        /// drives VisibilityIsMTPMode, which does. True maps to Visible and false maps to Hidden,
        /// so the status bar keeps its layout space rather than collapsing.
        /// </summary>
        public bool ShowThumbnailStatusBar
        {
            get
            {
                THNRLogger.OutputDebugString("[jordan] ShowThumbnailStatusBar get : value => " + _showThumbnailStatusBar.ToString());
                return _showThumbnailStatusBar;
            }
            set
            {
                _showThumbnailStatusBar = value;
                THNRLogger.OutputDebugString("[jordan] ShowThumbnailStatusBar set : value => " + _showThumbnailStatusBar.ToString());
                if (_showThumbnailStatusBar)
                {
                    VisibilityIsMTPMode = Visibility.Visible;
                }
                else
                {
                    VisibilityIsMTPMode = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// True only when the count of files whose metadata has been read equals the listed file
        /// count. For example, 40 of 40 gives true, and 39 of 40 gives false.
        /// </summary>
        private bool CheckAvailableDelete
        {
            get
            {
                if (this._GetMetaDataFile == this._ListFileCnt)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// True only when the content type is PHOTO and the connection mode is MTP. Every other
        /// combination returns false.
        /// </summary>
        bool IsMTPPhoto
        {
            get
            {
                if (MyContentsType == EContentsType.PHOTO && ConMode == ConnectionMode.MTP)
                {
                    return true;
                }

                return false;
            }
        }

        public bool UserStoppedMetadataLoading
        {
            get
            {
                return _userStoppedMetadataLoading;
            }
            set
            {
                _userStoppedMetadataLoading = value;
            }
        }

        public Visibility VisibilityIsMTPMode
        {
            get { return _VisibilityIsMTPMode; }
            set
            {
                _VisibilityIsMTPMode = value;
                OnPropertyChanged("VisibilityIsMTPMode");
            }
        }

        public bool UseAddMTPEvent
        {
            get { return _useAddMTPEvent; }
        }

        /// <summary>
        /// Selects which stored connection info GetCurrentConnectionInfo returns. Setting it always
        /// raises a change notification.
        /// </summary>
        public EMemoryType UseViewEMemoryType
        {
            get { return _UseViewMemorytype; }
            set
            {
                _UseViewMemorytype = value;
                OnPropertyChanged("UseViewEMemoryType");
            }
        }

        /// <summary>
        /// Created on first read and cached, so every binding shares one command instance. The same
        /// pattern is used by every command property below.
        /// </summary>
        public ICommand StopLoadPhotoMetaData
        {
            get
            {
                if (_stopLoadPhotoMetaData == null) _stopLoadPhotoMetaData = new RelayCommand(StopLoadPhotoMetaData_Exec, StopLoadPhotoMetaData_CanExec);
                return _stopLoadPhotoMetaData;
            }
        }

        /// <summary>
        /// Sets the stop flag first and then stops the metadata thread. The flag stays true until
        /// ReLoadPhotoMetaData_Exec clears it.
        /// </summary>
        public void StopLoadPhotoMetaData_Exec(object sender)
        {
            UserStoppedMetadataLoading = true;
            this.StopMetaDataThread();
        }

        /// <summary>
        /// Stopping is always allowed, whatever the device state.
        /// </summary>
        public bool StopLoadPhotoMetaData_CanExec(object sender)
        {
            return true;
        }

        public ICommand ReLoadPhotoMetaData
        {
            get
            {
                if (_reLoadPhotoMetaData == null) _reLoadPhotoMetaData = new RelayCommand(ReLoadPhotoMetaData_Exec, ReLoadPhotoMetaData_CanExec);
                return _reLoadPhotoMetaData;
            }
        }

        /// <summary>
        /// Does nothing unless NeedMTPPhotoMetadata is set. It clears the user-stop flag before
        /// calling GetMetaData, so the new load no longer reports a user stop.
        /// </summary>
        public void ReLoadPhotoMetaData_Exec(object sender)
        {
            if (NeedMTPPhotoMetadata)
            {
                UserStoppedMetadataLoading = false;
                this.GetMetaData();
            }
        }

        /// <summary>
        /// Returns false when there is no current device info or it has no parent. While the parent
        /// is busy with a Sync operation, reloading is allowed only if Plugin.IsGetMetaData is
        /// true; in every other case it is allowed. For example, a syncing parent with
        /// IsGetMetaData false gives false.
        /// </summary>
        public bool ReLoadPhotoMetaData_CanExec(object sender)
        {
            bool bPossible = true;
            if (DevInfo_Current != null && DevInfo_Current.Parent != null)
            {
                if (DevInfo_Current.Parent.CheckWorking(DeviceOperation.Sync))
                {
                    if (!Plugin.IsGetMetaData)
                    {
                        bPossible = false;
                    }
                }
            }
            else
            {
                bPossible = false;
            }

            return bPossible;
        }

        /// <summary>
        /// Timer callback that waits for the device's Sync operation to end. While the sync is
        /// running it does nothing and leaves the timer alone. Once the sync has ended, the first
        /// callback disposes the timer and clears the field, so the loading animation is hidden
        /// only once. When the host lists from root, the animation is hidden through the host;
        /// otherwise it is hidden through this view model's own flag. A null DeviceHost returns
        /// early and skips DataLoading.
        /// </summary>
        private void tmWaitForNoOperation(object obj)
        {
            if (this.DevInfo_Current == null || this.DevInfo_Current.Parent == null)
                return;

            if (!this.DevInfo_Current.Parent.CheckWorking(DeviceOperation.Sync))
            {
                if (_timerWaitForNoOperation != null)
                {
                    _timerWaitForNoOperation.Dispose();
                    _timerWaitForNoOperation = null;

                    if (this.Plugin.DeviceHost == null)
                    {
                        return;
                    }

                    if (this.Plugin.DeviceHost.IsListingFromRoot)
                        this.Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(false);
                    else
                        this.ShowLoadingAnimation = false;
                }

                // The timer state decides whether list loading is also ended. DataLoading(false)
                // runs when the state is "DataLoading" and the sync is idle, even if the timer was
                // already cleared.
                string objstring = obj as string;
                if (objstring == "DataLoading")
                {
                    this.DataLoading(false);
                }
            }
        }

        /// <summary>
        /// Timer callback that acts only while DeviceHost reports modem listing. The timer is
        /// disposed and the animation hidden only once. After that, GetDeviceInformation and
        /// DataLoading(false) still run on every callback that sees modem listing, even after the
        /// timer field is null.
        /// </summary>
        private void tmWaitForModemMemory(object obj)
        {
            if (this.Plugin.DeviceHost != null &&
                this.Plugin.DeviceHost.IsModemListing == true)
            {
                if (_timerWaitForModemMemory != null)
                {
                    _timerWaitForModemMemory.Dispose();
                    _timerWaitForModemMemory = null;

                    if (this.Plugin.DeviceHost.IsListingFromRoot)
                        this.Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(false);
                    else
                        this.ShowLoadingAnimation = false;
                }

                GetDeviceInformation();


                this.DataLoading(false);
            }

        }

        #region integrated from DeviceCommonLib

        #region Common_Command_Property

        /// <summary>
        /// 리스트 보기 체크 상태변화시 이벤트
        /// </summary>
        public ICommand ListViewCheckedCommand
        {
            get
            {
                if (_ListViewCheckedCommand == null)
                {
                    _ListViewCheckedCommand = new RelayCommand(ListViewCheckedCommand_Execute,
                        _ => true);
                }
                return _ListViewCheckedCommand;
            }
        }

        public virtual void ListViewCheckedCommand_Execute(object sender)
        {
        }

        /// <summary>
        /// 썸네일 보기 체크 상태변화시 이벤트
        /// </summary>
        public ICommand ThumnailViewCheckedCommand
        {
            get
            {
                if (_ThumnailViewCheckedCommand == null)
                {
                    _ThumnailViewCheckedCommand = new RelayCommand(ThumnailViewCheckedCommand_Execute,
                        _ => true);
                }
                return _ThumnailViewCheckedCommand;
            }
        }

        public virtual void ThumnailViewCheckedCommand_Execute(object sender)
        {
        }

        #endregion

        #region ThumbInfoSortProperty
        /// <summary>
        /// 썸네일 정렬을 위한 프로퍼티
        /// </summary>
        public ListSortDirection SortType
        {
            get { return _SortType; }
            set
            {
                // The menu check marks are synced only while the plugin exists and is not
                // disposed. Ascending checks the increase item; any other value checks the
                // decrease item. If either menu item is missing, both check marks stay as they
                // are. The field is stored and the change raised in every case.
                if (this.Plugin != null && !this.Plugin.IsDispose)
                {
                    MenuItem tempParentMenu = this.Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailSort);
                    MenuItem increaseMenu = this.Plugin.PluginHost.MainMenu.GetSubMenu(Res.MNU_SortIncrease, tempParentMenu);
                    MenuItem decreaseMenu = this.Plugin.PluginHost.MainMenu.GetSubMenu(Res.MNU_SortDecrease, tempParentMenu);

                    if (increaseMenu != null && decreaseMenu != null)
                    {
                        if (value == ListSortDirection.Ascending)
                        {
                            increaseMenu.IsChecked = true;
                            decreaseMenu.IsChecked = false;
                        }
                        else
                        {
                            increaseMenu.IsChecked = false;
                            decreaseMenu.IsChecked = true;
                        }
                    }
                }
                _SortType = value;
                OnPropertyChanged("SortType");
            }
        }

        /// <summary>
        /// 썸네일 정렬 오름차순 커맨드
        /// </summary>
        public ICommand ThumbnailIncreaseSortCommand
        {
            get
            {
                // The null-coalescing assignment builds the command on first read; later reads
                // return the cached instance.
                return _thumbnailIncreaseSortCommand ?? 
                    (_thumbnailIncreaseSortCommand = new RelayCommand(_ => ThumbnailIncreaseSort_Executed(), _ => ThumbnailIncreaseSort_CanExecuted()));
            }
        }

        /// <summary>
        /// 썸네일 정렬 오름차순 실행가능 여부 명령
        /// </summary>
        /// <returns>실행가능</returns>
        public bool ThumbnailIncreaseSort_CanExecuted()
        {
            // Ascending sort is enabled only while the thumbnail view is selected. The descending
            // command below uses the same rule.
            return IsThumbnailViewSelected;
        }

        /// <summary>
        /// 썸네일 정렬 오름차순 실행 커맨드
        /// </summary>
        public virtual void ThumbnailIncreaseSort_Executed()
        {
        }

        /// <summary>
        /// 썸네일 정렬 내림차순 커맨드
        /// </summary>
        public ICommand ThumbnailDecreaseSortCommand
        {
            get
            {
                return _thumbnailDecreaseSortCommand ??
                    (_thumbnailDecreaseSortCommand = new RelayCommand(_ => ThumbnailDecreaseSort_Executed(), _ => ThumbnailDecreaseSort_CanExecuted()));
            }
        }

        /// <summary>
        /// 썸네일 정렬 내림차순 실행가능 여부 명령
        /// </summary>
        /// <returns>실행가능</returns>
        public bool ThumbnailDecreaseSort_CanExecuted()
        {
            return IsThumbnailViewSelected;
        }

        /// <summary>
        /// 썸네일 정렬 내림차순 실행 커맨드
        /// </summary>
        public virtual void ThumbnailDecreaseSort_Executed()
        {
        }

        /// <summary>
        /// 썸네일 정렬 메뉴 클릭시 커맨드
        /// </summary>
        public ICommand ThumbnailSortCommand
        {
            get
            {
                return _thumbnailSortCommand ??
                    (_thumbnailSortCommand = new RelayCommand(_ => ThumbnailSort_Executed(), _ => ThumbnailSort_CanExecuted()));
            }
        }

        /// <summary>
        /// 썸네일 정렬 메뉴 클릭 실행 커맨드
        /// </summary>
        public void ThumbnailSort_Executed()
        {
            
        }

        /// <summary>
        /// 썸네일 정렬 메뉴 클릭 실행 가능 여부 명령
        /// </summary>
        /// <returns>실행가능</returns>
        public bool ThumbnailSort_CanExecuted()
        {
            // Sorting is disabled for any content type other than PHOTO or VIDEO. A table with 0
            // rows also disables it, while a null table skips that check and falls through to the
            // thumbnail view test. For example, PHOTO with an empty table gives false.
            if (MyContentsType != EContentsType.PHOTO && MyContentsType != EContentsType.VIDEO)
            {
                return false;
            }

            if (ItemsTable != null && ItemsTable.Rows.Count <= 0)
                return false;

            return IsThumbnailViewSelected;
        }
        #endregion

        #endregion

        /// <summary>
        /// 카테고리 분류를 위한 프로퍼티
        /// </summary>
        public IList<PlayListItemManager> PlaylistItemMgr
        {
            get
            {
                // Created empty on first read. The property has no setter, so the same list
                // instance is kept for the object's lifetime.
                if (_playlistItemMgr == null)
                    _playlistItemMgr = new List<PlayListItemManager>();
                return _playlistItemMgr;
            }
        }

        protected IDeviceConnectionInfo GetCurrentConnectionInfo()
        {
            IDeviceConnectionInfo ret = null;
            // Maps the viewed memory type to its stored connection info. Whole prefers the
            // internal connection and falls back to the external one when the internal one is
            // null. Any other value returns null, because the switch has no default case, and
            // DevInfo_Ringtone is never returned here.
            switch (this.UseViewEMemoryType)
            {
                case EMemoryType.Internal:
                    ret = this.DevInfo_Internal;
                    break;
                case EMemoryType.Internal_Add2:
                    ret = this.DevInfo_Internal_2;
                    break;
                case EMemoryType.Internal_Add3:
                    ret = this.DevInfo_Internal_3;
                    break;
                case EMemoryType.External_Add1:
                    ret = this.DevInfo_External;
                    break;
                case EMemoryType.Whole:
                    if (this.DevInfo_Internal == null)
                        ret = DevInfo_External;
                    else
                        ret = this.DevInfo_Internal;
                    break;
            }

            return ret;
        }
        
        public string BatActionID { get; set; }

        /// <summary>
        /// The setter always raises a change notification. The ItemsTable getter calls it on every
        /// read, so each read of ItemsTable also raises HeaderCheckEnable.
        /// </summary>
        public bool HeaderCheckEnable
        {
            get { return _HeaderCheckEnable; }
            set
            {
                _HeaderCheckEnable = value;
                OnPropertyChanged("HeaderCheckEnable");
            }
        }

        private ITaskProvider _globalProvider { get; set; }


        List<string> BATDeleteTotalList = null;
        int BATFileSendCount = 0;

        #region Play Progress
        /// <summary>
        /// These flags, like IsItemsAdded and IsPlaylistLoaded, raise no change notification, so
        /// bindings to them do not refresh on their own.
        /// </summary>
        public bool IsListed
        {
            get
            {
                return _isListed;
            }

            set
            {
                _isListed = value;
            }
        }

        public bool IsItemsAdded
        {
            get
            {
                return _isItemsAdded;
            }
            set
            {
                _isItemsAdded = value;
            }
        }

        public bool IsPlaylistLoaded
        {
            get
            {
                return _isPlaylistLoaded;
            }
            set
            {
                _isPlaylistLoaded = value;
            }
        }

        /// <summary>
        /// Raises a change notification on every set, so a bound progress bar redraws each time it
        /// is set.
        /// </summary>
        public int ProgressbarforReadyToPlay
        {
            get { return _progressbarforReadyToPlay; }
            set
            {
                _progressbarforReadyToPlay = value;
                OnPropertyChanged("ProgressbarforReadyToPlay");
            }
        }

        public string TitleAsAMediaType
        {
            get { return _titleAsAMediaType; }
            set
            {
                _titleAsAMediaType = value;
                OnPropertyChanged("TitleAsAMediaType");
            }
        }
        #endregion

        /// <summary>
        /// The getter creates the table on demand only when not listing from root. In root listing
        /// it returns null until the table is set.
        /// </summary>
        public System.Data.DataTable ItemsTable
        {
            get
            {
                if (this._itemsTable == null)
                    if (!this.Plugin.DeviceHost.IsListingFromRoot)
                    {
                        this._itemsTable = new DataTable("DataTable1");
                    }
                // Every read also syncs HeaderCheckEnable with the view's row count: no table or
                // 0 rows turn the header checkbox off, and 1 or more turn it on.
                if (this._itemsTable == null || this._itemsTable.DefaultView.Count == 0)
                    HeaderCheckEnable = false;
                else
                    HeaderCheckEnable = true;
                
                return _itemsTable;
            }
            
            // Assigning the same object as MusicTable keeps the current backing table and only
            // raises the notification, which makes bindings refresh. Any other value, including
            // null, replaces the backing table.
            set
            {
                if (this.MusicTable == value)
                {
                    OnPropertyChanged("ItemsTable");
                }
                else
                {
                    _itemsTable = value;
                    OnPropertyChanged("ItemsTable");
                }
            }
        }

        #region Indivisual

        private ContextMenu _memorymenu;
        private IPluginPlaylist _playedPlaylist = null;
        ConnectionMode _connectionMode = ConnectionMode.None;
        DeviceType _deviceType = DeviceType.None;
        /// <summary>
        /// Most members reach the host, menus and device center through this plugin. PluginHost is
        /// a shortcut that reads Plugin.PluginHost on every call.
        /// </summary>
        protected DevicePluginBase Plugin { get; set; }
        protected PluginHost PluginHost { get { return Plugin.PluginHost; } }


        #region ManagerType
        private ManagerType _managerType;
        #endregion

        protected EContentsType MyContentsType { get; set; }

        #region Device Information
        
        private int _curSelectedItems = 0;
        string _deleteFileTargetPlaylist = string.Empty;
        private Action<IEnumerable<string>> _fileRegisterCallback;
        private object _callbackParam = null;
        

        /// <summary>
        /// Read by ReLoadPhotoMetaData_CanExec and tmWaitForNoOperation, which check its Parent for
        /// a running Sync operation.
        /// </summary>
        protected IDeviceConnectionInfo DevInfo_Current { get; set; }
        /// <summary>
        /// GetCurrentConnectionInfo chooses among this property and the second internal, third
        /// internal and external connections, based on UseViewEMemoryType.
        /// </summary>
        protected IDeviceConnectionInfo DevInfo_Internal { get; set; }
        protected IDeviceConnectionInfo DevInfo_Internal_2 { get; set; }   // Internal (2nd instance)
        protected IDeviceConnectionInfo DevInfo_Internal_3 { get; set; }   // Internal (3rd instance)
        protected IDeviceConnectionInfo DevInfo_External { get; set; }
        protected IDeviceConnectionInfo DevInfo_Ringtone { get; set; }
        ISyncJob EBookJob { get; set; }
        #endregion

        #endregion
    }
}
