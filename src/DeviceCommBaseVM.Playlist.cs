/*
 * Binds a device view model into the host's main menu and keeps the device's playlists in step
 * with what the device reports. SetMainMenuCommand hides the host's generic "new" entries and
 * binds device commands, and UnloadMainMenuCommand reverses that. Creating and deleting playlists
 * go through Plugin.DeviceHelper, with PlayListProcCallBack as the callback that updates
 * PlaylistList and PlaylistItemMgr by bare playlist name. A new playlist is renamed in two steps:
 * AddtoPlayList puts its tree item into edit mode and stores its path in
 * _renameTargetPlaylistPath, then the Rename callback uses that stored path to find and update it.
 * The _playListFlag field holds back sorting until the next PlayListChanged callback.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.Plugin.DeviceCommonLib.Properties;
using Evvinor.UI.Dialogs;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        /// <summary>
        /// Exceptions are logged and swallowed, so a failure partway through leaves the menu only
        /// partly bound. If SetMemoryMenu is true, the memory menu is also set up with false before
        /// the menu bindings change.
        /// </summary>
        protected void SetMainMenuCommand(bool SetMemoryMenu)
        {
            try
            {
                // Nothing is bound when the plugin is disposed or there is no current device.
                if (Plugin.IsDispose || DevInfo_Current == null) return;

                if (DevInfo_Current != null)
                {
                    // Metadata is still being read on the parent device, and the host itself is
                    // not collecting metadata.
                    if (DevInfo_Current.Parent.CheckWorking(DeviceOperation.GetMetaData) && !Plugin.DeviceHost.IsGetMetaData)
                    {
                        // The wait only applies to connections other than MSC and WIFI, and only
                        // when IsListed is set.
                        if (ConMode != ConnectionMode.MSC && ConMode != ConnectionMode.WIFI && IsListed)
                        {
                            // The null field keeps a second timer from being started while one is
                            // already running.
                            if (_timerWaitForNoOperation == null)
                            {
                                ShowLoadingAnimation = true;
                                // A System.Threading.Timer runs tmWaitForNoOperation at once and
                                // then every 2000 ms on a thread-pool thread. The loading
                                // animation is shown first, and this also turns off
                                // AddPlaylistCommand while it is set.
                                _timerWaitForNoOperation = new System.Threading.Timer(new System.Threading.TimerCallback(tmWaitForNoOperation), null, 0, 2000);
                            }
                        }
                    }
                    else
                    {
                        // When no metadata read is pending, the deleting flag is cleared.
                        IsPLdeleting = false;
                    }
                }

                if (SetMemoryMenu) this.SetMemoryMenu(false);

                // Taking status message ownership here is paired with giving it up in
                // UnloadMainMenuCommand.
                StatusMessageOwner = true;

                // The four generic "new" entries are hidden and the device-specific
                // create-playlist entry is bound and shown in their place. UnloadMainMenuCommand
                // undoes each of these steps.
                Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_NewMusicPlaylist);
                Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_NewPhotoAlbum);
                Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_NewSmartMusicPlaylist);
                Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_NewVideoPlaylist);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList, AddPlaylistCommand);
                Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList);
                // The same resource string is used both as the menu key and as the format pattern,
                // with CheckedDeviceName as its argument.
                Plugin.PluginHost.MainMenu.ChangeDisplayMenuName(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList, string.Format(Res.MNU_DeviceCreateMusicPlayList, CheckedDeviceName));

                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_Copy, CopyCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_Paste, PasteCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_Delete, DelFilesCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_SelectAll, SelecteAllCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_Edit, Res.MNU_DeselectAll, DeSelectAllCommand);

                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ListView, ShowListViewCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ThumbnailView, ShowThumbnailViewCommand);

                // List view starts checked and thumbnail view unchecked. Both are made checkable
                // so their check marks can be toggled later by IsThumbnailViewSelected and
                // ShowThumbnailViewCommand_CanExecute.
                System.Windows.Controls.MenuItem itemList = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);

                if (itemList != null)
                {
                    itemList.IsCheckable = true;
                    itemList.IsChecked = true;
                }

                System.Windows.Controls.MenuItem itemThumbnail = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);

                if (itemThumbnail != null)
                {
                    itemThumbnail.IsCheckable = true;
                    itemThumbnail.IsChecked = false;
                }

                // The increase and decrease items are looked up inside the View sort submenu. Each
                // one is only made checkable if it is found.
                var SortItem = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailSort);
                var incr = Plugin.PluginHost.MainMenu.GetSubMenu(Res.MNU_SortIncrease, SortItem);
                var decr = Plugin.PluginHost.MainMenu.GetSubMenu(Res.MNU_SortDecrease, SortItem);

                if (incr != null)
                {
                    incr.IsCheckable = true;
                }
                if (decr != null)
                {
                    decr.IsCheckable = true;
                }

                // The sort submenu and both of its direction items get their commands bound even
                // when the sort submenu is hidden.
                Plugin.PluginHost.MainMenu.SetMenuCommand(SortItem, ThumbnailSortCommand);

                Plugin.PluginHost.MainMenu.SetMenuCommand(incr, ThumbnailIncreaseSortCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(decr, ThumbnailDecreaseSortCommand);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// The setter stores the value, rebinds both view commands, and sets the two check marks to
        /// opposite values. The check marks are only updated when both menu items are found. No
        /// property-change notification is raised here.
        /// </summary>
        public virtual bool IsThumbnailViewSelected
        {
            get
            {
                return _isThumbnailViewSelected;
            }
            set
            {
                _isThumbnailViewSelected = value;
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ListView, ShowListViewCommand);
                Plugin.PluginHost.MainMenu.SetMenuCommand(Res.MNU_View, Res.MNU_ThumbnailView, ShowThumbnailViewCommand);

                System.Windows.Controls.MenuItem itemList = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);
                System.Windows.Controls.MenuItem itemThumbnail = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);

                if (itemList != null && itemThumbnail != null)
                {
                    if (!_isThumbnailViewSelected)
                    {
                        itemList.IsChecked = true;
                        itemThumbnail.IsChecked = false;
                    }
                    else
                    {
                        itemList.IsChecked = false;
                        itemThumbnail.IsChecked = true;
                    }
                }

            }
        }

        /// <summary>
        /// The command is built once, on first read, and then reused.
        /// </summary>
        public ICommand ShowThumbnailViewCommand
        {
            get
            {
                if (_showThumbnailViewCommand == null)
                {
                    _showThumbnailViewCommand = new RelayCommand(param => ShowThumbnailViewCommand_Execute(param), param => ShowThumbnailViewCommand_CanExecute(param));
                }

                return _showThumbnailViewCommand;
            }
        }

        /// <summary>
        /// Returns true only for photo or video content, on a known connection, with at least one
        /// row, and with a main menu to update. Each time it is evaluated, it also sets the check
        /// marks and shows or hides the sort submenu. Example: photo content over WPD, 3 rows,
        /// thumbnail selected gives list unchecked, thumbnail checked, sort shown, and a result of
        /// true.
        /// </summary>
        public bool ShowThumbnailViewCommand_CanExecute(object sender)
        {
            if ((MyContentsType != EContentsType.MEDIA_PHOTO && MyContentsType != EContentsType.MEDIA_VIDEO) || ConMode == ConnectionMode.UNKNOWN || ConMode == ConnectionMode.None)
                return false;

            // An empty or missing table disables the thumbnail view before any menu state is
            // touched.
            if (ItemsTable == null || ItemsTable.Rows == null || ItemsTable.Rows.Count <= 0)
            {
                return false;
            }

            if (Plugin != null && Plugin.PluginHost != null && Plugin.PluginHost.MainMenu != null)
            {
                System.Windows.Controls.MenuItem itemList = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);
                System.Windows.Controls.MenuItem itemThumbnail = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailView);
                System.Windows.Controls.MenuItem SortItem = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ThumbnailSort);

                if (itemList != null)
                {
                    itemList.IsChecked = !(IsThumbnailViewSelected);
                }

                if (itemThumbnail != null)
                {
                    itemThumbnail.IsChecked = IsThumbnailViewSelected;
                }

                // The sort submenu is only visible while the thumbnail view is the selected one.
                if (IsThumbnailViewSelected)
                    Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_View, Res.MNU_ThumbnailSort);
                else
                    Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_View, Res.MNU_ThumbnailSort);

                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Does nothing in this class; derived classes supply the switch to thumbnail view.
        /// </summary>
        public virtual void ShowThumbnailViewCommand_Execute(object sender)
        {
           
        }

        public ICommand ShowListViewCommand
        {
            get
            {
                if (_showListViewCommand == null)
                {
                    _showListViewCommand = new RelayCommand(param => ShowListViewCommand_Execute(param), param => ShowListViewCommand_CanExecute(param));
                }

                return _showListViewCommand;
            }
        }

        /// <summary>
        /// False when disposed or when the table has no rows. Unlike the thumbnail check,
        /// ItemsTable must not be null here.
        /// </summary>
        public bool ShowListViewCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose)
                return false;

            if (!(ItemsTable.Rows.Count > 0))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Here only the list item is checked; the thumbnail item's check mark is left as it was.
        /// </summary>
        public virtual void ShowListViewCommand_Execute(object sender)
        {
            try
            {
                if (Plugin.IsDispose) return;

                System.Windows.Controls.MenuItem itemList = Plugin.PluginHost.MainMenu.GetCategorySubMenu(Res.MNU_View, Res.MNU_ListView);

                if (itemList != null)
                {
                    itemList.IsChecked = true;
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }

        /// <summary>
        /// Gives up status message ownership, shows the generic entries again, hides and unbinds
        /// the device entry, unbinds the Edit and View commands, and clears SearchText. It then
        /// calls the UnloadPlayerRelocate hook last.
        /// </summary>
        public virtual void UnloadMainMenuCommand()
        {
            try
            {
                if (Plugin.IsDispose) return;

                StatusMessageOwner = false;

                Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewMusicPlaylist);
                Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewPhotoAlbum);
                Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewSmartMusicPlaylist);
                Plugin.PluginHost.MainMenu.ShowMenuCommand(Res.MNU_File, Res.MNU_NewVideoPlaylist);
                Plugin.PluginHost.MainMenu.HideMenuCommand(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_File, Res.MNU_DeviceCreateMusicPlayList);

                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_Edit, Res.MNU_Copy);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_Edit, Res.MNU_Paste);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_Edit, Res.MNU_Delete);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_Edit, Res.MNU_SelectAll);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_Edit, Res.MNU_DeselectAll);

                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_View, Res.MNU_ListView);
                Plugin.PluginHost.MainMenu.UnSetMenuCommand(Res.MNU_View, Res.MNU_ThumbnailView);
                SearchText = string.Empty;

                UnloadPlayerRelocate();
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Hook that does nothing in this class; it runs at the end of UnloadMainMenuCommand.
        /// </summary>
        protected virtual void UnloadPlayerRelocate()
        {

        }

        /// <summary>
        /// After disposal the setter blanks the field without raising a notification or forwarding
        /// the value. Otherwise it stores the value, raises the change, and pushes the value to the
        /// plugin's status bar.
        /// </summary>
        public string StatusBarMessage {
            get {
                return _statusBarMessage;
            }
            set {
                try
                {
                    if (Plugin.IsDispose)
                    {
                        _statusBarMessage = string.Empty;
                        return;
                    }

                    _statusBarMessage = value;
                    OnPropertyChanged("StatusBarMessage");
                    Plugin.StatusBarMessage = value;
                }
                catch (Exception e)
                {
                    THNRLogger.Log(e.Message);
                }
            }
        }

        /// <summary>
        /// Callback for device playlist operations. It returns true once a status without an error
        /// has been handled. It returns false when the plugin is disposed, when the device reports
        /// an error (which is logged), when a created path has no extension, or when an exception
        /// is caught. Example: Delete with path "/Music/Road.m3u" removes the playlist and item
        /// manager named "Road".
        /// </summary>
        private bool PlayListProcCallBack(CallbackInfo info)
        {
            try
            {

                if (Plugin.IsDispose) return false;

                if (info.Error == CallError.None)
                {
                    string playlistname;
                    if (info.Status == CallStatus.Delete)
                    {
                        playlistname = Path.GetFileNameWithoutExtension(info.FileInfo.Path);
                        // Both collections are keyed by the bare file name. After removing the
                        // playlist, the selection is cleared.
                        PlaylistList.Remove(FindPluginPlaylist(playlistname));
                        PlaylistItemMgr.Remove(FindPlaylistItemMgr(playlistname));
                        OnPlaylistSelected(null, false);

                        THNRLogger.Log("Delete PlayList", LOG_LEVEL.INFO);

                    }
                    else if (info.Status == CallStatus.Create)
                    {
                        // A Create result whose path has no extension is rejected and returns
                        // false.
                        if (string.IsNullOrEmpty(Path.GetExtension(info.FileInfo.Path)))
                            return false;

                        AddtoPlayList(info.FileInfo.Path, CallStatus.Create);

                        THNRLogger.Log("Create PlayList", LOG_LEVEL.INFO);
                    }
                    else if (info.Status == CallStatus.InitPlayList)
                    {
                        // Initial listing adds every non-empty path as a static playlist.
                        if (!string.IsNullOrEmpty(info.FileInfo.Path))
                        {
                            AddtoPlayList(info.FileInfo.Path, CallStatus.InitPlayList);
                        }

                    }
                    else if (info.Status == CallStatus.Rename)
                    {
                        // The playlist is found by the old path stored in
                        // _renameTargetPlaylistPath, not by the new path. If no playlist has that
                        // path, pl is null and the catch logs and returns false.
                        playlistname = Path.GetFileNameWithoutExtension(info.FileInfo.Path);
                        var pl = FindPluginPlaylistPath(_renameTargetPlaylistPath);
                        pl.Name = playlistname;
                        pl.FullPath = info.FileInfo.Path;

                        //재생목록 이름까지 정보 업데이트
                        var pli = FindPlaylistItemMgr(Path.GetFileNameWithoutExtension(_renameTargetPlaylistPath));
                        if (pli != null) pli.PlaylistName = playlistname;

                        // The field is cleared so a later rename does not match this playlist
                        // again.
                        _renameTargetPlaylistPath = string.Empty;

                        PlaylistSort();

                        // The cached menu items are dropped so they are rebuilt with the new name.
                        if (PlaylistMenuItems != null)
                        {
                            PlaylistMenuItems.Clear();
                            PlaylistMenuItems = null;
                        }

                        // Queued at ApplicationIdle, so selecting the renamed playlist runs after
                        // pending dispatcher work. It uses the new full path.
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, (Action)delegate { EditPlaylist(pl.FullPath); });
                    }
                    else if (info.Status == CallStatus.PlayListChanged)
                    {
                        // When the flag is set, AddToPlayListTable skipped sorting; the first
                        // change notification clears the flag and sorts once.
                        if (_playListFlag)
                        {
                            _playListFlag = false;
                            PlaylistSort();
                        }

                        if (PlaylistMenuItems != null)
                        {
                            PlaylistMenuItems.Clear();
                            PlaylistMenuItems = null;
                        }
                    }
                    return true;
                }
                else
                {
                    THNRLogger.Log(info.ErrorMessage, LOG_LEVEL.ERROR);
                    return false;
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
                return false;
            }
        }

        /// <summary>
        /// The first parameter holds a playlist path. The playlist entry and its item manager are
        /// both named by the file name without extension. An item manager is added even when the
        /// playlist name was already listed.
        /// </summary>
        public void AddtoPlayList(string PlayListName, Evvinor.Interface.Device.CallStatus Status)
        {
            try
            {
                if (Plugin.IsDispose) return;

                string newPlaylistName = AddToPlayListTable(PlayListName, EPlaylistType.Static);
                PlayListItemManager _PlaylistItemMgr = new PlayListItemManager(Path.GetFileNameWithoutExtension(PlayListName));
                PlaylistItemMgr.Add(_PlaylistItemMgr);

                // Only a playlist created here (not by an external drag-and-drop) is selected and
                // put into edit mode. Its path is remembered so the Rename callback can find it.
                if (Status == CallStatus.Create && !PlayListExternalDND)
                {
                    Plugin.PluginHost.PluginTree.SelectPlaylist((IPlugin)Plugin, newPlaylistName);
                    IPluginTreeItem newPlItem = Plugin.PluginHost.PluginTree.GetPluginPlaylistVM(Plugin, newPlaylistName);

                    if (newPlItem != null && newPlItem.DataContext != null)
                    {
                        newPlItem.IsInEditMode = true;
                        IPluginPlaylist selectedPlaylist = newPlItem.DataContext as IPluginPlaylist;

                        // A tree item whose data context is not a playlist is left in edit mode
                        // with no rename target recorded.
                        if (selectedPlaylist == null) return;

                        _renameTargetPlaylistPath = selectedPlaylist.FullPath;
                    }
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        protected ConnectionMode ConMode
        {
            get
            {
                return _connectionMode;
            }

            set
            {
                _connectionMode = value;
            }
        }

        protected DeviceType DeviceType
        {
            get
            {
                return _deviceType;
            }

            set
            {
                _deviceType = value;
            }
        }

        /// <summary>
        /// The list comes from the plugin when it implements IPlaylistFramework, and is null when
        /// disposed or otherwise. The Find methods and GetNewPlaylistTitle iterate it without a
        /// null check, so they need a live plugin that supports playlists.
        /// </summary>
        public ObservableCollection<IPluginPlaylist> PlaylistList
        {
            get
            {
                if (Plugin.IsDispose)
                    return null;

                IPlaylistFramework p = this.Plugin as IPlaylistFramework;

                if (p != null)
                {
                    return p.PlaylistList;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Created lazily and shared by every static playlist. It holds rename and delete, each
        /// item passing itself to its command, which reads the tree item from its DataContext.
        /// </summary>
        public ContextMenu UserPlaylistContextMenu
        {
            get
            {
                if (_userPlaylistContextMenu == null)
                {
                    _userPlaylistContextMenu = new ContextMenu();
                    MenuItem rename = new MenuItem { Header = Res.MNU_Rename, Command = RenamePlaylistCommand };
                    MenuItem delete = new MenuItem { Header = Res.MNU_Delete, Command = DeletePlaylistCommand };
                    rename.CommandParameter = rename;
                    delete.CommandParameter = delete;
                    _userPlaylistContextMenu.Items.Add(rename);
                    _userPlaylistContextMenu.Items.Add(delete);
                }
                return _userPlaylistContextMenu;
            }
        }

        public ICommand AddPlaylistCommand
        {
            get
            {
                if (_addPlaylistCommand == null)
                {
                    _addPlaylistCommand = new RelayCommand(param => AddPlaylistCommand_Execute(param), param => AddPlaylistCommand_CanExecute(param));
                }

                return _addPlaylistCommand;
            }
        }

        /// <summary>
        /// Enabled only when the device supports music playlists, playlists are listed, and no
        /// loading animation is showing.
        /// </summary>
        public bool AddPlaylistCommand_CanExecute(object sender)
        {
            if (IsSupportMusicPlayList && _listPlayList && !ShowLoadingAnimation) return true;
            else return false;
        }

        /// <summary>
        /// Picks a free title and asks the device to create the playlist. The result arrives in
        /// PlayListProcCallBack with Create status. The action is then recorded with the host's
        /// CRMManager.
        /// </summary>
        public void AddPlaylistCommand_Execute(object sender)
        {
            try
            {
                if (Plugin.IsDispose) return;

                string playListName = GetNewPlaylistTitle(Res.MNU_NewMusicPlaylist);
                Plugin.DeviceHelper.CreatePlaylist(EContentsType.MEDIA_AUDIO, playListName, PlayListProcCallBack);

                Plugin.PluginHost.CRMManager.AddAction(CRM_Category.DMUSIC, DMusicAction.AddedPlaylist, true);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Builds the entry from the bare file name. Static playlists share
        /// UserPlaylistContextMenu. The entry is added only if no playlist has that name yet, and
        /// the name is returned either way. Sorting is skipped while _playListFlag is set.
        /// </summary>
        public string AddToPlayListTable(string PlayListPath, EPlaylistType Etype)
        {
            string name = Path.GetFileNameWithoutExtension(PlayListPath);
            PluginPlaylist p = new PluginPlaylist(name, Etype);

            if (p.PlaylistType == EPlaylistType.Static) p.ContextMenu = UserPlaylistContextMenu;

            p.FullPath = PlayListPath;

            if (FindPluginPlaylist(name) == null) PlaylistList.Add(p);
            if (!_playListFlag) PlaylistSort();

            return name;
        }

        /// <summary>
        /// Tries Title, then "Title (2)", "Title (3)" and so on, one more candidate than there are
        /// playlists, so a free one is always found. Example: "New" and "New (2)" exist, Count is
        /// 2: i=0 and i=1 are taken, i=2 returns "New (3)". There is never a "(1)".
        /// </summary>
        public string GetNewPlaylistTitle(string Title)
        {
            for (int i = 0; i < PlaylistList.Count + 1; i++)
            {
                string temp = Title;
                if (i != 0) temp += " (" + (i + 1) + ")";

                if (FindPluginPlaylist(temp) == null) return temp;
            }

            return Res.MNU_NewMusicPlaylist;
        }
        /// <summary>
        /// First playlist whose name equals the title exactly, using a case-sensitive ordinal
        /// comparison. Null when none matches.
        /// </summary>
        private PluginPlaylist FindPluginPlaylist(string title)
        {
            foreach (PluginPlaylist p in PlaylistList)
            {
                if (p.Name.Equals(title))
                    return p;
            }

            return null;
        }

        /// <summary>
        /// The item manager of the playlist that holds the row's file, or null. Items are kept as
        /// the playlist listing stored them: by PUOID on WPD, else by path, which on a drive does
        /// not start with the drive ("X:") that the row's path has.
        /// </summary>
        private PlayListItemManager FindPlaylistItemMgrContainItem(DataRow row)
        {
            string id = ConMode == ConnectionMode.WPD ? row["PUOID"].ToString() : GetFilePath(row);
            // Example: "E:\Music\a.mp3" also matches an item stored as "\Music\a.mp3". A PUOID
            // without a colon at index 1 is compared only as it is.
            string idWithoutDrive = id.Length > 1 && id[1] == ':' ? id.Substring(2) : id;
            foreach (PlayListItemManager _pli in PlaylistItemMgr)
            {
                foreach (PlayListItem item in _pli.iteminPlaylist)
                {
                    if (item.ID == id || item.ID == idWithoutDrive)
                        return _pli;
                }
            }
            return null;
        }

        /// <summary>
        /// Selects the playlist at that path in the plugin tree, once its rename has finished.
        /// </summary>
        private void EditPlaylist(string path)
        {
            PluginPlaylist playlist = FindPluginPlaylistPath(path);
            if (playlist != null)
                Plugin.PluginHost.PluginTree.SelectPlaylist(Plugin, playlist.Name);
        }

        /// <summary>
        /// First playlist whose full path is exactly equal, case-sensitive. Null when none matches.
        /// </summary>
        private PluginPlaylist FindPluginPlaylistPath(string path)
        {
            foreach (PluginPlaylist p in PlaylistList)
            {
                if (p.FullPath.Equals(path))
                    return p;
            }

            return null;
        }

        /// <summary>
        /// True only when two or more playlists share the title; a single match counts as not
        /// duplicated.
        /// </summary>
        private bool FindDuplicatedPlaylistName(string title)
        {
            int cnt = 0;
            foreach (PluginPlaylist p in PlaylistList)
            {
                if (p.Name.Equals(title))
                    cnt++;
            }

            if (cnt < 2)
                return false;
            else
                return true;
        }

        /// <summary>
        /// First item manager with exactly that name, or null.
        /// </summary>
        private PlayListItemManager FindPlaylistItemMgr(string title)
        {
            foreach (PlayListItemManager _pli in PlaylistItemMgr)
            {
                if (_pli.PlaylistName.Equals(title))
                    return _pli;
            }
            return null;
        }

        public ICommand AddPhotoAlbumCommand
        {
            get
            {
                if (_addPhotoAlbumCommand == null)
                {
                    _addPhotoAlbumCommand = new RelayCommand(param => AddPhotoAlbumCommand_Execute(param), param => AddPhotoAlbumCommand_CanExecute(param));
                }

                return _addPhotoAlbumCommand;
            }
        }

        /// <summary>
        /// Enabled when photo albums are supported and playlists are listed; its Execute does
        /// nothing in this class.
        /// </summary>
        public bool AddPhotoAlbumCommand_CanExecute(object sender)
        {
            if (IsSupportPhotoAlbum && _listPlayList) return true;
            else return false;
        }

        public void AddPhotoAlbumCommand_Execute(object sender)
        {
        }

        public ICommand AddVideoPlayListCommand
        {
            get
            {
                if (_addVideoPlayListCommand == null)
                {
                    _addVideoPlayListCommand = new RelayCommand(param => AddVideoPlayListCommand_Execute(param), param => AddVideoPlayListCommand_CanExecute(param));
                }

                return _addVideoPlayListCommand;
            }
        }

        /// <summary>
        /// Enabled when video playlists are supported and playlists are listed; its Execute does
        /// nothing in this class.
        /// </summary>
        public bool AddVideoPlayListCommand_CanExecute(object sender)
        {
            if (IsSupportVideoPlayList && _listPlayList) return true;
            else return false;
        }

        public void AddVideoPlayListCommand_Execute(object sender)
        {
        }

        public ICommand DeletePlaylistCommand
        {
            get
            {
                if (_deletePlaylistCommand == null)
                {
                    _deletePlaylistCommand = new RelayCommand(param => DeletePlaylistCommand_Execute(param), param => DeletePlaylistCommand_CanExecute(param));
                }

                return _deletePlaylistCommand;
            }
        }

        /// <summary>
        /// The parameter is the context menu item itself. Its DataContext is the tree item, whose
        /// DataContext is the playlist. AllSongs and anything that is not a playlist cannot be
        /// deleted.
        /// </summary>
        public bool DeletePlaylistCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose)
                return false;

            MenuItem item = sender as MenuItem;

            if (item != null)
            {
                IPluginTreeItem selectedPluginTreeItem = item.DataContext as IPluginTreeItem;
                if (selectedPluginTreeItem != null)
                {
                    IPluginPlaylist selectedPlaylist = selectedPluginTreeItem.DataContext as IPluginPlaylist;

                    if (selectedPlaylist != null && selectedPlaylist.PlaylistType != EPlaylistType.AllSongs)
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Unless the saved setting skips the question, a delete dialog is shown and a false
        /// DialogResult cancels. The device deletes by playlist name as audio content, and the
        /// removal happens in PlayListProcCallBack with Delete status.
        /// </summary>
        public void DeletePlaylistCommand_Execute(object sender)
        {
            if (Plugin.IsDispose)
                return;

            if (!Settings.Default.DoNotAskLaterPlayList)
            {
                DeletePlayListDialog dialog = new DeletePlayListDialog();
                dialog.DataContext = new DeletePlayListDialogVM(Res.MSG_PlayListDelete);

                EvvinorPopupFrame.Show(Application.Current.MainWindow, dialog, Res.MNU_Delete);

                if (!dialog.DialogResult)
                    return;
            }

            MenuItem item = sender as MenuItem;

            if (item != null)
            {
                IPluginTreeItem selectedPluginTreeItem = item.DataContext as IPluginTreeItem;

                if (selectedPluginTreeItem != null)
                {
                    IPluginPlaylist selectedPlaylist = selectedPluginTreeItem.DataContext as IPluginPlaylist;

                    if (selectedPlaylist != null)
                        Plugin.DeviceHelper.DeletePlaylist(EContentsType.MEDIA_AUDIO, selectedPlaylist.Name, PlayListProcCallBack);
                }
            }
        }

        public ICommand RenamePlaylistCommand
        {
            get
            {
                if (_renamePlaylistCommand == null)
                {
                    _renamePlaylistCommand = new RelayCommand(param => RenamePlaylistCommand_Execute(param), param => RenamePlaylistCommand_CanExecute(param));
                }

                return _renamePlaylistCommand;
            }
        }

        /// <summary>
        /// Returns false only when disposed, when the tree item's data is not a playlist, or for
        /// AllSongs. Unlike delete, a sender that is not a MenuItem, or a tree item with no
        /// DataContext, gives true. Example: a null sender returns true.
        /// </summary>
        public bool RenamePlaylistCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose)
                return false;

            MenuItem item = sender as MenuItem;

            if (item != null)
            {
                IPluginTreeItem selectedPluginTreeItem = item.DataContext as IPluginTreeItem;
                if (selectedPluginTreeItem != null && selectedPluginTreeItem.DataContext != null)
                {
                    IPluginPlaylist selectedPlaylist = selectedPluginTreeItem.DataContext as IPluginPlaylist;

                    if (selectedPlaylist == null)
                        return false;

                    if (selectedPlaylist.PlaylistType == EPlaylistType.AllSongs)
                    {
                        return false;
                    }
                }
            }
            return true;
        }

    }
}
