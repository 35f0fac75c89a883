/*
 * Handles the playlist side of a device view model: renaming playlists inline, copying a playlist
 * to a PC folder, building an "add to playlist" menu from the device's playlists, and sorting the
 * playlist list. Device work is asynchronous: calls into Plugin.DeviceHelper report back through
 * callbacks that receive CallbackInfo with Start, Progress, DeleteItem and End statuses. Listing
 * callbacks fill a per-playlist PlayListItemManager cache. Binding then resolves each cached ID or
 * path to a row of ItemsTable and copies it into _PlayListItemsTable, which backs the playlist
 * item view. Shared fields such as _globalPlaylistAddProvider, _isPlaylistItmeListing,
 * IsPLdeleting and _playlistNameForSaveToPC carry state from a command to the callbacks that
 * finish it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.UI.Controls;
using Evvinor.UI.Dialogs;
using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
		#region RenameCommand_Execute_CanExecute

	    /// <summary>
	    /// Passes the name to the device helper along with the characters that Windows file names
	    /// reserve, and returns whatever the helper produces; the rename handler treats an empty
	    /// result as a name that cannot be used.
	    /// </summary>
	    private string CheckPlaylistName(string playlistname)
	    {
	        string before = playlistname;
			playlistname = Plugin.DeviceHelper.GetMakeTrimString("\"\\/:*?<>|", before);
	        return playlistname;
	    }

        //UI에 표시할 인덱스 찾기
		private int GetInsertItemIndex(IPluginPlaylist playlist)
	    {
	        // Walks PlaylistList in order and counts entries until the first whose name sorts
	        // after the given one, which is the position that keeps a name-sorted list sorted.
	        // Example: names A, C, E and a new playlist D give 2; an empty list gives 0, and a
	        // name after all entries gives the count.
	        int inserIndex = 0;
            
            foreach (var item in PlaylistList)
            {
		        // string.CompareTo is culture-sensitive, so this position follows a culture-aware
		        // ordering of names rather than an ordinal one.
		        if (playlist.Name.CompareTo(item.Name) < 0)
		        {
		            break;
		        }
                inserIndex++;
            }

            return inserIndex;
	    }

        /// <summary>
        /// Serves both halves of an inline rename: a context MenuItem only switches its tree item
        /// into edit mode, while the EditableTextChangedEventArgs raised when editing ends carries
        /// the old and new text and triggers the actual rename on the device. Any other sender type
        /// is ignored, and exceptions are logged rather than propagated.
        /// </summary>
        public void RenamePlaylistCommand_Execute(object sender)
        {
            try
            {
                // Returns early once the plugin is disposed, so no device or UI work starts after
                // disposal.
                if (Plugin.IsDispose)
                {
                    return;
                }
                if(sender is MenuItem)
                {
                    MenuItem mitem = sender as MenuItem;
                    if (mitem != null)
                    {
                        IPluginTreeItem item = mitem.DataContext as IPluginTreeItem;
                        if (item != null)
                        {
                            item.IsInEditMode = true;
                        }
                    }
                }
                else if (sender is EditableTextChangedEventArgs)
                {
                    EditableTextChangedEventArgs eArgs = sender as EditableTextChangedEventArgs;
                    if (eArgs == null)
                    {
                        return;
                    }
                    // Unchanged text or a null on either side means no rename, and the name is
                    // left as it is.
                    if (eArgs.OldValue == eArgs.NewValue ||
                        eArgs.OldValue == null ||
                        eArgs.NewValue == null)
                    {
                        return;
                    }
                    
                    EditableTextBlock eBlock = eArgs.Source as EditableTextBlock;
                    if (eBlock != null)
                    {
                        IPluginTreeItem item = eBlock.DataContext as IPluginTreeItem;
                        if (item == null)
                        {
                            return;
                        }

                        PluginPlaylist pl = item.DataContext as PluginPlaylist;
                        if (pl == null)
                        {
                            return;
                        }
                        // The playlist's device path is kept in a field of the class; the
                        // empty-name branch below resets it to empty.
                        _renameTargetPlaylistPath = pl.FullPath;
                        //playlist 형식 체크 후 DB 에 들어 있나 확인
                        if (!string.IsNullOrEmpty(eArgs.NewValue))
                            eArgs.NewValue = CheckPlaylistName(eArgs.NewValue);
                        // An empty name after cleaning cannot be used: the old name is put back
                        // and the playlist is reselected in the plugin tree.
                        if (eArgs.NewValue == "")
                        {
                            pl.Name = eArgs.OldValue;
                            Plugin.PluginHost.PluginTree.SelectPlaylist(Plugin, pl.Name);
                            _renameTargetPlaylistPath = string.Empty;
                            //cannot use
                        }
                        else
                        {
                            string newName = string.Empty;
                            // Only a name not already taken by another playlist is sent to the
                            // device; Handled is set on this path alone.
                            if (!FindDuplicatedPlaylistName(eArgs.NewValue))
                            {
                                eArgs.Handled = true;
                                // Builds the new path in the same folder with the same extension.
                                // Path.GetDirectoryName returns "\\" for a file at the device
                                // root, and that is cleared so the result is "\\New.m3u" rather
                                // than a doubled separator. Example: "\\Music\\Old.m3u" renamed to
                                // "New" gives "\\Music\\New.m3u", and only the file name "New.m3u"
                                // is passed to RenameDeviceFile, which reports to
                                // PlayListProcCallBack.
                                string dirPath = Path.GetDirectoryName(_renameTargetPlaylistPath);
                                if (dirPath.Length == 1 && dirPath == "\\")
                                    dirPath = string.Empty;
                                newName = dirPath + "\\" + eArgs.NewValue + Path.GetExtension(_renameTargetPlaylistPath);
                                Plugin.DeviceHelper.RenameDeviceFile(DevInfo_Internal, _renameTargetPlaylistPath, Path.GetFileName(newName), new ExecCallback(PlayListProcCallBack));
                            }
                            else
                            {
                                // Photo content calls its playlists albums, so the duplicate-name
                                // message uses whichever term fits the current content type.
                                string tileFormat = Res.MNU_PlaylistName;
                                if (MyContentsType == EContentsType.Photo)
                                {
                                    tileFormat = Res.MNU_AlbumName;
                                }
                                string Msg = string.Format(Res.MSG_AlreadyInUse, tileFormat);
                                EvvinorMessageBox.Show(Msg, Res.MNU_Notify);
                                if (pl == null) return;
                                // The old name is restored and the text block is put back into
                                // edit mode, so the user can type another name at once.
                                pl.Name = eArgs.OldValue;
                                eBlock.Focus(); //포커스 이동
                                eBlock.IsInEditMode = true;
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
		#endregion

		#region SaveToPCPlaylistCommand_Execute_CanExecute

        /// <summary>
        /// Created on first access and then cached, so bindings always see the same command
        /// instance.
        /// </summary>
        public ICommand SaveToPCPlayListCommand
        {
            get 
            {
                if (_saveToPCPlayListCommand == null)
                {
                    _saveToPCPlayListCommand = new RelayCommand(SaveToPCPlaylistCommand_Execute, SaveToPCPlaylistCommand_CanExecute);
                }
                return _saveToPCPlayListCommand;
            }
        }

        /// <summary>
        /// [SaveToPC PlaylistCommand_CanExecute]
        /// 저장할 재생목록이 있는가
        /// </summary>
        /// <param name="sender"></param>
        /// <returns></returns>
        public bool SaveToPCPlaylistCommand_CanExecute(object sender)
        {
            // Besides answering, this records the playlist's full path in
            // _playlistNameForSaveToPC, which SaveToPCPlaylistCommand_Execute uses instead of its
            // own sender; Execute therefore relies on this check having run for the same menu item
            // first.
            if (Plugin.IsDispose)
            {
                return false;
            }

            MenuItem mitem = sender as MenuItem;
            if (mitem != null)
            {
                IPluginTreeItem item = mitem.DataContext as IPluginTreeItem;
                if (item != null)
                {
                    if (item.DataContext == null)
                    {
                        return false;
                    }
                    IPluginPlaylist playlist = item.DataContext as IPluginPlaylist;
                    if (playlist == null)
                    {
                        return false;
                    }
                    // Enabled only when the cached item manager for this playlist name exists and
                    // reports items; a playlist with no manager stays disabled.
                    PlayListItemManager lists = FindPlaylistItemMgr(playlist.Name);
                    _playlistNameForSaveToPC = playlist.FullPath;
                    if (lists != null && lists.IsHaveItem)
                    {
                        return true;
                    }
                    return false;
                }
            }
            return false;
        }
	    /// <summary>
        /// [SaveToPC PlaylistCommand_Execute]
        /// 선택된 재생목록을 저장한다.
        /// </summary>
        /// <param name="sender"></param>
        public void SaveToPCPlaylistCommand_Execute(object sender)
        {
            try
            {
                if (Plugin.IsDispose)
                {
                    return;
                }
                // GetSaveDirectory fills strPath and result through ref parameters; a false result
                // ends the command before any dialog is shown.
                string strPath = string.Empty;
                IOpenFolderDialog fDlg = Plugin.PluginHost.CommonDialog.OpenFolderDlg;
                bool result = true;
                GetSaveDirectory(ref strPath, ref result);
                if (!result)
                {
                    return;
                }
                // The folder is created up front so the dialog can open on it; if creation fails
                // with one of the listed I/O, permission, argument or format errors, the error is
                // logged and the command stops.
                if (!System.IO.Directory.Exists(strPath))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(strPath);
                    }
                    catch (System.IO.IOException ex)
                    {
                        THNRLogger.Log(ex.ToString());
                        return;
                    }
                    catch (System.UnauthorizedAccessException ex)
                    {
                        THNRLogger.Log(ex.ToString());
                        return;
                    }
                    catch (System.ArgumentException ex)
                    {
                        THNRLogger.Log(ex.ToString());
                        return;
                    }
                    catch (System.NotSupportedException ex)
                    {
                        THNRLogger.Log(ex.ToString());
                        return;
                    }
                }
                // Only after the user confirms the dialog is the chosen folder stored and the
                // transfer started; cancelling leaves the stored folder as it was.
                fDlg.SelectedPath = strPath;
                if (fDlg.ShowDialog() == true)
                {
                    //저장경로를 추가로 저장함
					SetSaveDirectory(fDlg.SelectedPath);
                    // Sends a one-element array holding the playlist path that the CanExecute
                    // check recorded; progress is reported to Callback_Progress.
                    Plugin.DeviceHelper.TransferToPC(DevInfo_Current, new string[] { _playlistNameForSaveToPC }, 0, fDlg.SelectedPath, new ExecCallback(Callback_Progress),true);
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
	    #endregion

	    #region PlaylistMenu_Enable
        /// <summary>
        /// Lazily created like the other commands. Its Execute does nothing, so only CanExecute
        /// matters here, deciding whether the playlist menu is enabled.
        /// </summary>
        public ICommand PlaylistMenuEnable
        {
	        get
	        {
	            if (_PlaylistMenuEnable == null)
	            {
	                _PlaylistMenuEnable = new RelayCommand(PlaylistMenuEnable_Execute, PlaylistMenuEnable_CanExecute);
	            }
	            return _PlaylistMenuEnable;
	        }
	    }

        public virtual bool PlaylistMenuEnable_CanExecute(object sender)
        {
            // True only when at least one playlist menu item exists and at least one item is
            // selected; a null collection in either place counts as empty.
            if (_playlistMenuItems != null && _playlistMenuItems.Count > 0)
            {
                if (SelectedItems != null && SelectedItems.Count > 0)
                {
                    return true;
                }
                else
                {
	                return false;
                }
            }
            else
            {
                return false;
            }
        }
        public virtual void PlaylistMenuEnable_Execute(object sender)
        {
        }
        #endregion

	    #region PlaylistMenuItmes
        /// <summary>
        /// Built on first read from the current PlaylistList.
        /// </summary>
        public ObservableCollection<MenuItem> PlaylistMenuItems
        {
            get 
            {
                if (_playlistMenuItems == null)
                {
                    _playlistMenuItems = new ObservableCollection<MenuItem>();
                    _playlistMenuItems = GetPlaylistMenuItems();
                }   
                return _playlistMenuItems;
            }
            set
            {
                // The setter clears the old collection before replacing it, so anything still
                // holding the old instance sees it empty; the change notification then makes
                // bindings pick up the new one.
                if (_playlistMenuItems != null)
                {
                    _playlistMenuItems.Clear();
                    _playlistMenuItems = null;
                }
                _playlistMenuItems = value;
                OnPropertyChanged("PlaylistMenuItems");
            }
        }

        /// <summary>
        /// Produces one menu item per entry of type EPlaylistType.Playlist and skips other playlist
        /// types. Each item runs AddToPlaylistCommand with its playlist as the command parameter,
        /// which is what AddToPlaylistCommand_Execute receives as sender. A null PlaylistList
        /// yields an empty collection.
        /// </summary>
        public ObservableCollection<MenuItem> GetPlaylistMenuItems()
        {
            ObservableCollection<MenuItem> items = new ObservableCollection<MenuItem>();
            if (PlaylistList != null)
            {
                MenuItem item;
                foreach (IPluginPlaylist playlist in PlaylistList)
                {
                    if (playlist.PlaylistType == EPlaylistType.Playlist)
                    {
                        item = new MenuItem();
                        item.Header = playlist.Name;
                        item.DataContext = playlist;
                        item.Command = AddToPlaylistCommand;
                        item.CommandParameter = playlist;
                        items.Add(item);
                    }
                }
            }
            return items;
        }
	    #endregion

	    #region AddToPlaylist
        public ICommand AddToPlaylistCommand
        {
            get
            {
                if (_addToPlaylistCommand == null)
                {
                    _addToPlaylistCommand = new RelayCommand(AddToPlaylistCommand_Execute, AddToPlaylistCommand_CanExecute);
                }
                return _addToPlaylistCommand;
            }
        }
	    /// <summary>
	    /// Always enabled; the Execute side checks its parameter itself.
	    /// </summary>
	    public bool AddToPlaylistCommand_CanExecute(object sender)
        {
            return true;
        }
	    #endregion

        /// <summary>
        /// Adds every selected row to the playlist passed as the menu item's command parameter. The
        /// parameter must be a PluginPlaylist and each selected item a DataRowView; otherwise the
        /// cast fails and the error is logged.
        /// </summary>
        public void AddToPlaylistCommand_Execute(object sender)
	    {
	        try
	        {
	            if (Plugin.IsDispose)
	            {
	                return;
	            }
                IPluginPlaylist playlist = sender as PluginPlaylist;
                if (playlist == null)
                    return;
                // The selection is copied first, so later changes to SelectedItems during the
                // inserts do not affect the loop, and its count sizes the progress task.
                IList selectedListTmp = new List<DataRowView>();
                foreach (DataRowView item in SelectedItems)
                {
                    selectedListTmp.Add(item);
                }
                // Sets up the shared add progress with Max equal to the number of rows; each End
                // reported to PlayListItemCallBack advances it by one.
                SetPlaylistAddProvider(selectedListTmp.Count);

                // Only these connection modes show the loading animation here. It is turned off
                // when the add progress reaches its maximum, or when an error arrives and no add
                // task exists.
                if (ConMode == ConnectionMode.WPD || ConMode == ConnectionMode.PCPUSH || ConMode == ConnectionMode.D2DWiFi)
                {
                    ShowLoadingAnimation = true;
                }
                // Empties the target playlist's cached items and marks the cache for update, so it
                // is rebuilt from the device instead of staying stale after the insert.
                if (PlaylistItemMgr != null)
                    ClearPlaylistItemMgr(FindPlaylistItemMgr(playlist.Name), selectedListTmp.Count, true);
	            
	            foreach(DataRowView drv in selectedListTmp)
	            {
                    // Each row is inserted with its Position column as a string and with the
                    // playlist's name, not its path.
                    InsertPlayListItem(drv.Row, drv.Row["Position"].ToString(), playlist.Name);
                }
	        }
	        catch (Exception e)
	        {
	            THNRLogger.Log(e.Message);
	        }
	    }
	    /// <summary>
        /// [Playlist Item Listing]
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool PlayListItemListingCallBack(CallbackInfo info)
        {
            // Receives one Progress call per item of a playlist being listed, with the playlist
            // name carried in ErrorMessage. It returns true when the device reported no error, and
            // false on error, disposal or exception.
            try
            {
                if (Plugin.IsDispose)
                {
                    return false;
                }
                if (info.Error == CallError.None)
                {
                    if (info.Status == CallStatus.Progress)
                    {
                        // The manager is looked up by that name, marked as up to date and
                        // non-empty, and given one new item keyed by the device object ID on WPD
                        // or by the file path otherwise.
                        PlayListItemManager lists = FindPlaylistItemMgr(info.ErrorMessage);
                            lists.IsNeedUpdate = false;
                            lists.IsHaveItem = true;
                            PlayListItem newItem = null;
                            if(ConMode == ConnectionMode.WPD)
                            {
                                newItem = new PlayListItem(info.FileInfo.PUOID, string.Empty);
                                lists.iteminPlaylist.Add(newItem);
                            }
                            else
                            {
                                newItem = new PlayListItem(info.FileInfo.Path, string.Empty);
                                lists.iteminPlaylist.Add(newItem);
                            }
                    }
                    else if (info.Status == CallStatus.End)
                    {
                        // End clears the listing flag and animation. It then queues binding of the
                        // currently selected playlist on the application dispatcher, so the table
                        // that feeds the view is changed on the UI thread.
                        if (_isPlaylistItmeListing)
                        {
                            _isPlaylistItmeListing = false;
                            ShowLoadingAnimation = false;
                        }

                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (SelectedPlaylist != null)
                                BindPlaylistItemtoTable(SelectedPlaylist.Name);
                        }));
                    }
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
                return false;
            }
        }
	    /// <summary>
	    /// Copies the cached items of the named playlist into _PlayListItemsTable by passing each
	    /// stored ID or path through SetPlayListView, then refreshes the contents info when the
	    /// table has rows. An empty name or a missing cache adds nothing.
	    /// </summary>
	    private void BindPlaylistItemtoTable(string PlaylistName)
	    {
	        if (string.IsNullOrEmpty(PlaylistName))
	            return;
	        PlayListItemManager list = FindPlaylistItemMgr(PlaylistName);
	        if (list != null && list.iteminPlaylist != null)
	        {
	            foreach (PlayListItem item in list.iteminPlaylist)
	            {
	                SetPlayListView(item.ID);
	            }
                if (_PlayListItemsTable != null && _PlayListItemsTable.Rows.Count > 0)
                    SetContentsInfo();
	        }
	    }
	    /// <summary>
	    /// Resets a playlist's cache so it gets listed again. When adding, the playlist is known to
	    /// have items afterwards. When removing, it becomes empty only if the number removed equals
	    /// the number cached: 3 cached and 3 removed gives false, 3 cached and 2 removed gives
	    /// true. A null manager or item list is ignored.
	    /// </summary>
	    private void ClearPlaylistItemMgr(PlayListItemManager PlaylistManager, int itemCount,bool itemAdd)
        {
            if (PlaylistManager == null || PlaylistManager.iteminPlaylist == null)
                return;
            //temp refresh info
            PlaylistManager.IsNeedUpdate = true;
            if (itemAdd)
            {
                PlaylistManager.IsHaveItem = true;
            }
            else
            {
                if (PlaylistManager.iteminPlaylist.Count == itemCount)
                    PlaylistManager.IsHaveItem = false;
                else
                    PlaylistManager.IsHaveItem = true;
            }
            // Clearing comes last because the removal case compares against the cached count
            // before it is emptied.
            PlaylistManager.iteminPlaylist.Clear();
        }
        /// <summary>
        /// 재생목록 추가, 삭제.
        /// </summary>
        /// <param name="info"></param>
        /// <returns></returns>
        private bool PlayListItemCallBack(CallbackInfo info)
        {
            // Handles results of adding and deleting items. Progress binds the reported item into
            // the view. DeleteItem removes it and advances the delete progress. End either
            // advances the add progress or finishes a listing. On a device error the add progress
            // is still advanced, so failed items count toward its maximum and the task can still
            // complete.
            try
            {
                if (Plugin.IsDispose)
                {
                    return false;
                }
                if (info.Error == CallError.None)
                {
                    if (info.Status == CallStatus.Start)
                    {
                        THNRLogger.Log("Create PlayList", LOG_LEVEL.INFO);
                    }
                    else if (info.Status == CallStatus.Progress)
                    {
                        // WPD items are identified by device object ID and other modes by path,
                        // the same keys the listing cache stores.
                        if (ConMode == ConnectionMode.WPD)
                        {
                            SetPlayListView(info.FileInfo.PUOID);
                        }
                        else
                        {
                            SetPlayListView(info.FileInfo.Path);
                        }
                    }
                    else if (info.Status == CallStatus.DeleteItem)
                    {
                        if (SelectedPlaylist != null)
                        {
                            // The row is removed from the view only when the playlist being
                            // deleted from is the one currently selected.
                            if (_deleteFileTargetPlaylistName == SelectedPlaylist.Name)
                            {
                                if (ConMode == ConnectionMode.WPD) 
                                    DeletePlayListView(info.FileInfo.PUOID);
                                else
                                    DeletePlayListView(info.FileInfo.Path);
                            }
                        }
                        if (info.Provider != null)
                        {
                            // Each deleted item counts as one step; after the second of five, the
                            // label reads "  2/5".
                            info.Provider.Current++;
                            info.Provider.UnitFormat = "  " + info.Provider.Current + "/" + info.Provider.Max;
                            // At the last item, the title names the content type, the deleting
                            // flag and the animation are cleared, pending row removals are
                            // committed with AcceptChanges, and the task is completed and
                            // deregistered. A content type outside the five listed keeps its
                            // earlier title.
                            if (info.Provider.Current == info.Provider.Max)
                            {
                                if (MyContentsType == EContentsType.Music)
                                {
                                    info.Provider.Title = string.Format(Res.MSG_DevPLItemDeleteComplete, CheckedDeviceName, Res.MNU_Music);
                                }
                                else if (MyContentsType == EContentsType.Photo)
                                {
                                    info.Provider.Title = string.Format(Res.MSG_DevPLItemDeleteComplete, CheckedDeviceName, Res.MNU_Photo);
                                }
                                else if (MyContentsType == EContentsType.Video)//GTS를 적용전이라 Video타입으로
                                {
                                    info.Provider.Title = string.Format(Res.MSG_DevPLItemDeleteComplete, CheckedDeviceName, Res.MNU_Video);
                                }
                                else if (MyContentsType == EContentsType.EBook)
                                {
                                    info.Provider.Title = string.Format(Res.MSG_DevPLItemDeleteComplete, CheckedDeviceName, Res.MNU_EBOOK);
                                }
                                else if (MyContentsType == EContentsType.Ringtone)
                                {
                                    info.Provider.Title = string.Format(Res.MSG_DevPLItemDeleteComplete, CheckedDeviceName, Res.MNU_Ringtones);
                                }

                                IsPLdeleting = false;

                                ShowLoadingAnimation = false;
                                
                                _PlayListItemsTable.AcceptChanges();
                                info.Provider.Complete();
                                Plugin.PluginHost.ProgressManager.DeRegisterTask(info.Provider);
                            }
                        }
                    }
                    else if (info.Status == CallStatus.End)
                    {
                        // While an add task exists, each End counts one added item;
                        // EndPlaylistAddProvider is posted to the dispatcher so the progress
                        // changes on the UI thread.
                        if (_globalPlaylistAddProvider != null)
                        {
                            Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(EndPlaylistAddProvider));
                        }
                        else
                        {
                            // With no add task, End closes a listing, and the contents info is
                            // refreshed unless a delete is in progress.
                            if (_isPlaylistItmeListing)
                            {
                                _isPlaylistItmeListing = false;
                                ShowLoadingAnimation = false;
                            }
                            THNRLogger.Log("PlayList_End", LOG_LEVEL.INFO);
                            if (_PlayListItemsTable != null)
                            {
                                if (!IsPLdeleting)
                                    SetContentsInfo();
                            }
                        }
                    }
                    return true;
                }
                // Error path: the add task still advances so it can reach its maximum; with no add
                // task, only the animation is stopped.
                if (_globalPlaylistAddProvider != null)
                {
                    Application.Current.Dispatcher.BeginInvoke(new NoParamTimerDelegete(EndPlaylistAddProvider));
                }
                else
                {
                    ShowLoadingAnimation = false;
                }
                return false;
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
                return false;
            }

        }
        
        /// <summary>
        /// Reuses the existing add task if one is still present and resets it for nMax items. The
        /// label starts at the next item number, so for 4 items it reads "  1/4" before any item
        /// completes. The title always uses the music resource, whatever the content type.
        /// </summary>
        private void SetPlaylistAddProvider(int nMax)
        {
            try
            {
                if (Plugin.IsDispose)
                {
                    return;
                }

                if (_globalPlaylistAddProvider == null)
                    _globalPlaylistAddProvider = new TaskProvider();
                _globalPlaylistAddProvider.Min = 0;
                _globalPlaylistAddProvider.Current = 0;
                _globalPlaylistAddProvider.IsShowValue = false;
                _globalPlaylistAddProvider.IsShowAbortButton = false;
                _globalPlaylistAddProvider.Max = nMax;
                _globalPlaylistAddProvider.UnitFormat = "  " + (_globalPlaylistAddProvider.Current + 1) + "/" + _globalPlaylistAddProvider.Max;
                _globalPlaylistAddProvider.Title = string.Format(Res.MSG_DevPLItemAdding, CheckedDeviceName, Res.MNU_Music);
                Plugin.PluginHost.ProgressManager.RegisterTask(_globalPlaylistAddProvider);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
        /// <summary>
        /// Called once per End, success or error, while adding. After Max calls (for example the
        /// third of three, giving "  3/3") the task is completed, deregistered and set to null,
        /// which sends later End callbacks down the listing branch of PlayListItemCallBack.
        /// </summary>
        private void EndPlaylistAddProvider()
        {
            try
            {
                if (Plugin.IsDispose)
                {
                    return;
                }
                _globalPlaylistAddProvider.Current++;
                _globalPlaylistAddProvider.UnitFormat = "  " + _globalPlaylistAddProvider.Current + "/" + _globalPlaylistAddProvider.Max;
                if (_globalPlaylistAddProvider.Current == _globalPlaylistAddProvider.Max)
                {
                    ShowLoadingAnimation = false;
                    _globalPlaylistAddProvider.Title = string.Format(Res.MSG_DevPLItemAddComplete, CheckedDeviceName, Res.MNU_Music);
                    _globalPlaylistAddProvider.Complete();
                    Plugin.PluginHost.ProgressManager.DeRegisterTask(_globalPlaylistAddProvider);
                    _globalPlaylistAddProvider = null;
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
        
        /// <summary>
        /// Trims the ID or path, then looks it up as a device object ID when connected over WPD.
        /// </summary>
        private void SetPlayListView(string FullPath)
        {
            FullPath = FullPath.Trim();
            BindingTable(FullPath, true);
        }        
        /// <summary>
        /// Removes the row for a deleted item from _PlayListItemsTable. WPD and VDLNASERVER rows
        /// are found by PUOID through a filter expression. MTP and mass storage rows are found by
        /// the table's two-part key of file path and drive tag, "in" or "out_add1". Other modes and
        /// unmatched items remove nothing.
        /// </summary>
        private void DeletePlayListView(string FullPath)
        {
            try 
            {
                if (Plugin.IsDispose)
                {
                    return;
                }
                DataRow row = null;
                if (ConMode == ConnectionMode.WPD || ConMode == ConnectionMode.VDLNASERVER)
                {
                    // The ID is passed through EscapeFilterValue before being placed inside quotes
                    // in the DataTable filter; only the first match is used.
                    DataRow[] foundRows = _PlayListItemsTable.Select("PUOID='" + EscapeFilterValue(FullPath) + "'");
                    int count = foundRows.GetLength(0);

                    if (count != 0)
                        row = foundRows[0];
                }
                else if (ConMode == ConnectionMode.MTP || ConMode == ConnectionMode.MassStorage)
                {
                    // The device profile value read here decides the path scheme: the value "2.1"
                    // selects resolution by storage marker or drive root, and any other value
                    // selects drive-letter prefixes.
                    string _contents_version = Plugin.DeviceHelper.Device.GetPropertyValueFromProfile("Contents", 131105);
                    if (_contents_version != null && _contents_version == "2.1")
                    {
                        string Drive = string.Empty;
                        string Item = string.Empty;
                        // The marker is removed, the whole path is lowercased by ToLower, and the
                        // rest is joined to the drive of that storage. Example:
                        // "External\\Music\\a.mp3" gives Drive "out_add1" and Item made of
                        // DevInfo_External.Drive followed by "music\\a.mp3".
                        if (FullPath.ToLower().Contains("external\\"))
                        {
                            FullPath = FullPath.ToLower().Replace("external\\", "");
                            FullPath.Trim();
                            Drive = "out_add1";
                            Item = string.Format("{0}{1}", DevInfo_External.Drive, FullPath);
                        }
                        else if (FullPath.ToLower().Contains("internal\\"))
                        {
                            FullPath = FullPath.ToLower().Replace("internal\\", "");
                            FullPath.Trim();
                            Drive = "in";
                            Item = string.Format("{0}{1}", DevInfo_Internal.Drive, FullPath);
                        }
                        else
                        {
                            // With no marker, the text up to and including the first backslash is
                            // taken as the drive root, so "E:\\Music\\a.mp3" gives "E:\\". A root
                            // matching the internal drive means "in". Anything else means
                            // "out_add1", including a path without a backslash, where index -1
                            // gives an empty root.
                            string DrivePath = string.Empty;
                            int index = FullPath.IndexOf("\\");
                            DrivePath = FullPath.Remove(index+1);
                            if (DrivePath == DevInfo_Internal.Drive)
                                Drive = "in";
                            else
                                Drive = "out_add1"; //External SD or USB
                            Item = FullPath;
                        }
                        row = _PlayListItemsTable.Rows.Find(new object[] { Item, Drive });
                    }
                    else
                    {
                        // Drive.Remove(2) keeps the first two characters, such as "E:", so a path
                        // like "\\Music\\a.mp3" becomes "E:\\Music\\a.mp3"; the internal key is
                        // tried before the external one.
                        row = _PlayListItemsTable.Rows.Find(new object[] { string.Format("{0}{1}", DevInfo_Internal.Drive.Remove(2), FullPath), "in" });
                        if (row == null)
                        {
                            row = _PlayListItemsTable.Rows.Find(new object[] { string.Format("{0}{1}", DevInfo_External.Drive.Remove(2), FullPath), "out_add1" });
                        }
                    }

                }
                
                if (row != null)
                    _PlayListItemsTable.Rows.Remove(row);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Finds the library row in ItemsTable for one item and appends a copy of it to
        /// _PlayListItemsTable. The lookup follows the same rules as DeletePlayListView, except
        /// that WPD can also look up by path when IsPUOID is false, and missing internal or
        /// external device info stops the lookup. Other connection modes find nothing.
        /// </summary>
        private void BindingTable(string FullPath, bool IsPUOID)
        {
            if (Plugin.IsDispose)
            {
                return;
            }
            DataRow row = null;
            if (ConMode == ConnectionMode.WPD)
            {
                if (IsPUOID)
                {
                    DataRow[] foundRows = ItemsTable.Select("PUOID='" + EscapeFilterValue(FullPath) + "'");
                    int count = foundRows.GetLength(0);

                    if (count != 0)
                        row = foundRows[0];
                }
                else
                {
                    // By path, the internal storage key is tried first and the external one
                    // second.
                    row = ItemsTable.Rows.Find(new object[] { FullPath, "in" });
                    if (row == null)
                    {
                        row = ItemsTable.Rows.Find(new object[] { FullPath, "out_add1" });
                    }
                }
            }
            else if (ConMode == ConnectionMode.MTP || ConMode == ConnectionMode.MassStorage)
            {
                string _contents_version = Plugin.DeviceHelper.Device.GetPropertyValueFromProfile("Contents", 131105);

                if (_contents_version != null && _contents_version == "2.1")
                {
                    string Drive = string.Empty;
                    string Item = string.Empty;

                    if (FullPath.ToLower().Contains("external\\"))
                    {
                        if (DevInfo_External == null)
                        {
                            Debug.Assert(false, "DevInfo_External == null");
                            return;
                        }
                        FullPath = FullPath.ToLower().Replace("external\\", "");
                        FullPath.Trim();
                        Drive = "out_add1";
                        Item = string.Format("{0}{1}", DevInfo_External.Drive, FullPath);
                    }
                    else if (FullPath.ToLower().Contains("internal\\"))
                    {
                        if (DevInfo_Internal == null)
                        {
                            Debug.Assert(false, "DevInfo_Internal == null");
                            return;
                        }
                        FullPath = FullPath.ToLower().Replace("internal\\", "");
                        FullPath.Trim();
                        Drive = "in";
                        Item = string.Format("{0}{1}", DevInfo_Internal.Drive, FullPath);
                    }
                    else
                    {
                        string DrivePath = string.Empty;
                        int index = FullPath.IndexOf("\\");
                        DrivePath = FullPath.Remove(index + 1);
                        if (DevInfo_Internal != null && DrivePath == DevInfo_Internal.Drive)
                            Drive = "in";
                        else
                            Drive = "out_add1"; //External SD or USB
                        Item = FullPath;
                    }
                    row = ItemsTable.Rows.Find(new object[] { Item, Drive });
                }
                else
                {
                    row = ItemsTable.Rows.Find(new object[] { string.Format("{0}{1}", DevInfo_Internal.Drive.Remove(2), FullPath), "in" });
                    if (row == null)
                    {
                        if (DevInfo_External != null)
                        {
                            row = ItemsTable.Rows.Find(new object[] { string.Format("{0}{1}", DevInfo_External.Drive.Remove(2), FullPath), "out_add1" });
                        }
                    }
                }
            }

            // Values are copied in a fixed column order that must match the column layout of
            // _PlayListItemsTable. If the table's key already holds this item, Add throws and the
            // error is only logged, so the row is not added a second time.
            if (row != null)
            {
                try
                {
                    _PlayListItemsTable.Rows.Add(new object[] {
                                                                        row["IsListing"],
                                                                        row["LinkError"],
                                                                        row["PlayState"],
                                                                        row["FileName"],
                                                                        row["FileSize"],
                                                                        row["Title"],
                                                                        row["Artist"],
                                                                        row["Album"],
                                                                        row["Genre"],
                                                                        row["PlayTime"],
                                                                        row["Position"],
                                                                        row["FilePath"],
                                                                        row["OriPlayTime"],
                                                                        row["VolumeInfo"],
                                                                        row["PUOID"]
                        
                                                                        });
                }
                catch (Exception ex)
                {
                    THNRLogger.Log(ex.Message);
                }
    
            }
        }

		/// <summary>
		/// Returns the ID without the part from its last '$' onward, so "ABC$01" gives "ABC". With
		/// no '$', or with a '$' only at the first character, the ID is returned unchanged.
		/// </summary>
		private string GetHardwareID(string hardwareID)
		{
			string sub_hardwareID = hardwareID;
			int hardwareIDLastIdx = hardwareID.LastIndexOf('$');
			if (hardwareIDLastIdx > 0)
			{
				sub_hardwareID = hardwareID.Substring(0, hardwareIDLastIdx);
			}
			return sub_hardwareID;
		}
        /// <summary>
        /// Empty hook that derived view models can override to fill the status bar.
        /// </summary>
        protected virtual void SetStatusBarInfo()
        {
        }
		
		//observableCollection<T>를 정렬한다.
		public void PlaylistSort()
		{
			// Orders PlaylistList by playlist type, highest value first, and by name within each
			// type.
			if (Plugin.IsDispose)
			{
				return;
			}
			// The second sort, OrderByDescending, starts a new primary sort instead of adding a
			// tie-breaker. Because LINQ ordering is stable, the name order from the first sort
			// survives inside each type group.
			IOrderedEnumerable<IPluginPlaylist> orderList = PlaylistList.OrderBy(x => x.Name);
			IOrderedEnumerable<IPluginPlaylist> sortPlayList = orderList.OrderByDescending(x => (int)x.PlaylistType);
			// The sorted result is a lazy query over PlaylistList itself, so it is copied into a
			// separate collection before PlaylistList is cleared; enumerating it after the clear
			// would yield nothing.
			ObservableCollection<IPluginPlaylist> tmpPlayList = new ObservableCollection<IPluginPlaylist>();
			foreach (IPluginPlaylist p in sortPlayList)
			{
				IPluginPlaylist pp = p as IPluginPlaylist;
				tmpPlayList.Add(pp);
			}
			// Clearing and refilling keeps the same collection instance, so existing bindings stay
			// attached and receive a reset followed by one add per playlist.
			PlaylistList.Clear();
			foreach (IPluginPlaylist pps in tmpPlayList)
			{
				IPluginPlaylist pp = pps as IPluginPlaylist;
				PlaylistList.Add(pp);
			}
		}
    }
}
