/*
 * Handles drag and drop for a device view model's playlists, in both directions. Drop either sends
 * files from another plugin to the device or, when this plugin is current, adds rows already in
 * ItemsTable to the named playlist. DragOver hands podcast and phonebook payloads to their own
 * device plugins, then accepts the drag only for folders or files that IsValidMediaType allows.
 * PlayListDrag offers the rows of _PlayListItemsTable and removes them through RemovePlayListItem,
 * which uses FindItem. SetDownloadProvider must run before EndDownloadProvider, because only
 * SetDownloadProvider creates _taskProviderForMTP and subscribes its Aborted handler.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Resources;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.Podcast;
using Evvinor.Interface.Util;
using Evvinor.Locale.Resources;
using Evvinor.MVVM;
using Evvinor.UI.Controls;


namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase,
                                             IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation,
                                             IViewProperties, IViewInWindowsExplorer
    {
        #region Part of windows explorer view - Drag(As Drag source), Drop(As Drop Target)

        #region Drop (As Drop Target)

        /// <summary>
        ///     Handles drop action for items of playlist
        /// </summary>
        /// <param name="dropInfo">playlist object info to drop</param>
        public void Drop(DropInfo dropInfo, IPluginPlaylist playlist)
        {
            // Any exception in the drop is logged by message only and then swallowed, so a drop
            // that fails partway leaves whatever transfers or insertions already ran.
            try
            {
                if (Plugin.IsDispose) return;
                // Only NORMAL playlists accept files; every other type falls to the else branch
                // and refuses the drop.
                var check = (playlist.PlaylistType == EPlaylistType.NORMAL);

                if (check)
                {
                    // A null DragInfo means the drag started outside this application. Dropping
                    // onto the same visual it came from is ignored.
                    if (dropInfo.DragInfo == null || dropInfo.DragInfo.VisualSource != dropInfo.VisualTarget)
                    {
                        var data = dropInfo.Data as DataObject;
                        if (data != null && data.ContainsFileDropList())
                        {
                            // The drop list is kept in the _arrDropFiles field rather than a
                            // local, so its contents outlive this call.
                            _arrDropFiles = new string[data.GetFileDropList().Count];
                            data.GetFileDropList().CopyTo(_arrDropFiles, 0);

							// When another plugin is current, the files come from outside this
							// device's view and must be transferred to the device under the
							// playlist's name.
							if (Plugin.PluginHost.PluginTree.CurrentPlugin != Plugin)
                            {
                                // Media DnD. it can call either music/video plugin
                                ExternalPlayListTitle = playlist.Name;
                                // The internal memory is the target whenever DevInfo_Internal
                                // exists; external memory is used only when there is no internal
                                // one.
                                PlayListExternalDND = true;
                                if (DevInfo_Internal != null)
                                Plugin.DeviceHelper.TransferToDevice(DevInfo_Internal, _arrDropFiles,
                                                                    new ExecCallback(Callback_Progress), true, playlist.Name);
								else
                                Plugin.DeviceHelper.TransferToDevice(DevInfo_External, _arrDropFiles,
                                                                    new ExecCallback(Callback_Progress), true, playlist.Name);
                                // The playlist is marked stale so its items are read again from
                                // the device.
                                var playlistItemMgr = FindPlaylistItemMgr(playlist.Name);
                                if (playlistItemMgr != null) playlistItemMgr.IsNeedUpdate = true;
                            }
                            else
                            {
                                // Media D&D. Change order of playlist items inside my playlist.
                                SetPlaylistAddProvider(_arrDropFiles.GetLength(0));
                                // sEMType is the Position code used with FilePath as the
                                // ItemsTable key. It stays empty if PlaylistItemMgr is null.
                                string sEMType = string.Empty;

                                // Refresh playlist pages
                                if (this.ConMode != ConnectionMode.USB && this.ConMode != ConnectionMode.WLAN)
                                {
                                    // The loading animation is turned on only for connection modes
                                    // other than USB and WLAN.
                                    ShowLoadingAnimation = true;
                                }
                                if (PlaylistItemMgr != null)
                                {
                                    // If item already exists, remove duplicated item.
                                    ClearPlaylistItemMgr(FindPlaylistItemMgr(playlist.Name), 0, true);
                                    // The first lookup uses "out_add1" when the view shows
                                    // External_Add1, and "in" otherwise.
                                    if (this.UseViewEMemoryType == EMemoryType.External_Add1) sEMType = "out_add1";
                                    else sEMType = "in";
                                }
                                foreach (string sPath in _arrDropFiles)
                                {
                                    // Each file is looked up first under the current code. If it
                                    // is missing there, the other memory's code is tried.
                                    DataRow curRow = ItemsTable.Rows.Find(new object[] { sPath, sEMType });
                                    if (curRow != null)
                                    {
                                        this.InsertPlayListItem(curRow, curRow["Position"].ToString(), playlist.Name);
                                    }
                                    else
                                    {
                                        // The flip is not undone, so later files start from the
                                        // memory that held the previous miss. For example,
                                        // starting at "in", a file found only under "out_add1"
                                        // leaves sEMType at "out_add1" for the next file. An empty
                                        // code flips to "in".
                                        if (sEMType == "in") sEMType = "out_add1";
                                        else sEMType = "in";
                                        curRow = ItemsTable.Rows.Find(new object[] { sPath, sEMType });
                                        if (curRow != null)
                                        {
                                            this.InsertPlayListItem(curRow, curRow["Position"].ToString(), playlist.Name);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // D&D for Auto Playlist, Favourite Photo Playlist, Favourite Video Playlist, Preset Playlist
                    var arg = dropInfo as DropInfo;
                    if (arg != null)
                    {
                        // Non-NORMAL playlists show the no-drop cursor and add nothing.
                        arg.Effects = DragDropEffects.None;
                    }
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }

        }

        #endregion

        #region Drag (As Drag Source)

        /// <summary>
        /// A new TaskProvider with a 0–100 range and an abort button replaces any earlier one, and
        /// its Aborted event is wired to the cancel handler.
        /// </summary>
        public void SetDownloadProvider(string title)
        {
            // bAbortDownload is true while the download runs; the Aborted handler sets it back to
            // false.
            bAbortDownload = true;
            if (_taskProviderForMTP != null)
                _taskProviderForMTP = null;
            if (_taskProviderForMTP == null) _taskProviderForMTP = new TaskProvider();
            _taskProviderForMTP.Title = title;
            _taskProviderForMTP.Max = 100;
            _taskProviderForMTP.IsShowAbortButton = true;
            _taskProviderForMTP.Aborted += _taskProviderForMTP_Aborted;
        }

        public void EndDownloadProvider(string Title)
        {
            // This does nothing unless SetDownloadProvider created a provider first. An empty
            // title leaves the current title unchanged.
            if (_taskProviderForMTP != null)
            {
                if (!string.IsNullOrEmpty(Title))
                    _taskProviderForMTP.Title = Title;
                // Unsubscribing here keeps a finished or cancelled provider from calling the abort
                // handler again.
                _taskProviderForMTP.Aborted -= _taskProviderForMTP_Aborted;
            }
        }

        // Download Cancel
        public void _taskProviderForMTP_Aborted(ITaskProvider obj)
        {
            bAbortDownload = false;
            string sCancelPopUpMsg = string.Empty;
            // The cancel message is built by filling the content-type label into
            // MSG_CancelPodcast. For any other content type it stays empty, so EndDownloadProvider
            // keeps the old title.
            switch (MyContentsType)
            {
                default:
                    break;
                case EContentsType.MUSIC:
                    sCancelPopUpMsg = string.Format(Res.MSG_CancelPodcast, Res.MNU_Music + " " +
                                                                                                 Res.MNU_PlayBack);
                    break;
                case EContentsType.VIDEO:
                    sCancelPopUpMsg = string.Format(Res.MSG_CancelPodcast, Res.MNU_Video + " " +
                                                                                                 Res.MNU_PlayBack);
                    break;
                case EContentsType.PHOTO:
                    sCancelPopUpMsg = string.Format(Res.MSG_CancelPodcast, Res.MNU_Photoview);
                    break;
            }

            EndDownloadProvider(sCancelPopUpMsg);
        }

        // Download Finish
        public void _taskProviderForMTP_Completed(ITaskProvider obj)
        {
            // An empty title keeps the provider's last title and only detaches the abort handler.
            EndDownloadProvider(string.Empty);
        }

        #endregion

        /// <summary>
        /// Returns true when the file's media type has at least one of five flags set. For example,
        /// a type carrying only PHOTO counts 1 and passes, while a type with none of these flags
        /// counts 0 and fails.
        /// </summary>
        protected bool CheckIsMediaFile(string path)
        {
            // A disposed plugin treats every path as non-media.
            if (Plugin.IsDispose) return false;
            var numberOfSupportedType = 0;
            EMediaType type = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(path);

            numberOfSupportedType = ((type & EMediaType.MUSIC) > 0) ? 1 : 0;
            numberOfSupportedType += ((type & EMediaType.PHOTO) > 0) ? 1 : 0;
            numberOfSupportedType += ((type & EMediaType.VIDEO) > 0) ? 1 : 0;
            numberOfSupportedType += ((type & EMediaType.VIDEO_OTHER) > 0) ? 1 : 0;
            numberOfSupportedType += ((type & EMediaType.EBOOK) > 0) ? 1 : 0;
            return numberOfSupportedType > 0;
        }

        public void DragOver(DropInfo dropInfo)
        {
            if (Plugin.IsDispose) return;
            var dragdropdata = dropInfo.Data as DataObject;
            bool isMedia = false;

            // Only DataObject payloads are handled. Anything else leaves the drop effects as they
            // were.
            if (dragdropdata == null) return;
            PodcastDataObject pcData = dragdropdata.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;
            SendPodcastChannel pcChannelData = dragdropdata.GetData(typeof(SendPodcastChannel)) as SendPodcastChannel;

            // Podcast data, as an item or a whole channel, is handed to the device plugin whose
            // name matches the podcast title. This happens only if the device supports the podcast
            // app.
            if ((pcData != null) || (pcChannelData != null))
            {
                bool isSupportPodcast = (Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.PODCAST));
                if (isSupportPodcast)
                {
                    foreach (IDevicePlugin item in Plugin.DeviceHost.DevicePluginList)
                    {
                        // The first matching plugin decides the drag. If none matches, the checks
                        // below still run.
                        var polugin = item;
                        if ((polugin as IPlugin).PluginName.Equals(Res.MNU_PodcastMainTitle))
                        {
                            (polugin as IPlugin).DragOver(dropInfo);
                            return;
                        }
                    }
                }
            }
            else
            {
                var dataObject = dropInfo.Data as DataObject;
                if (dataObject != null)
                {
                    // A drag-info object from the namespace literal below is forwarded to the
                    // phonebook device plugin, provided the device supports that app.
                    var dragInfo = dataObject.GetData(typeof(IDragInfoObject)) as IDragInfoObject;
                    if (dragInfo != null)
                    {
                        // MTP sync('Phone copy to device') command task perform in Phonebook plugin, because companion Model and connection mode.
                        var isDragInfoPhonebokLib = dragInfo.GetType().Namespace == "Evvinor.Plugin.Phonebook";
                        if (isDragInfoPhonebokLib && Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.PHONEBOOK))
                        {
                            foreach (IDevicePlugin item in Plugin.DeviceHost.DevicePluginList)
                            {
                                var device = item;
                                if ((device as IPlugin).PluginName.Equals(Res.MNU_Phonebook))
                                {
                                    (device as IPlugin).DragOver(dropInfo);
                                    return;
                                }
                            }
                        }
                    }
                }
            }

            // A payload that sets the IsCheckContentsType option to false skips this plugin's
            // content-type filtering and uses the host's generic file drag-over.
            if (dragdropdata.GetDataPresent(DragDropOptions.IsCheckContentsType.Name))
            {
                bool accept = (bool)dragdropdata.GetData(DragDropOptions.IsCheckContentsType.Name);

                if (accept == false)
                {
                    Plugin.PluginHost.DragDropHelper.OnFileDragOver(dropInfo, Plugin.PluginHost.FileFormatManager);
                    return;
                }
            }
            
            // One folder or one acceptable file is enough to accept the whole drag; the remaining
            // files are not checked.
            var dropFiles = dragdropdata.GetFileDropList();
            foreach (var file in dropFiles)
            {
                if (Directory.Exists(file))
                {
                    isMedia = true;
                    break;
                }

                // If the target is not a MultiDragListView, the file is judged against every
                // supported media kind, not just this plugin's own contents type.
                var ifactualNotUseSourceBuilList = !(dropInfo.ActualDropTarget.ToString().Contains("Evvinor.UI.Controls.MultiDragListView"));
                if (IsValidMediaType(file, ifactualNotUseSourceBuilList))
                {
                    isMedia = true;
                    break;
                }
            }

            // Accepted drags get their effects from the host helper for this plugin's contents
            // type; otherwise the drop is refused.
            if (isMedia)
                Plugin.PluginHost.DragDropHelper.OnFileDragOver(dropInfo, Plugin.PluginHost.FileFormatManager, this.MyContentsType);
            else
                dropInfo.Effects = DragDropEffects.None;
        }

        /// <summary>
        ///     Check Supported files by Plugins for Music, Video, Photo and eBook
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private bool IsValidMediaType(string fileName, bool isIgnoreCurrentPlugin)
        {
            // The media type comes from the host's format table, but the extension is read
            // separately so music extensions can be rejected one by one.
            EMediaType mediaType = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(fileName);
            // Lower the extension.
            string lowerExt = string.Empty;

            // A path FileInfo cannot parse, or a name with no extension, is rejected.
            try
            {
                lowerExt = new FileInfo(fileName).Extension.ToLower();
                if (string.IsNullOrEmpty(lowerExt)) return false;
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
                return false;
            }


            // Music is checked first. A music file whose extension is in _notSupportMusicExtension
            // is refused even if a video, photo or ebook flag would also match.
            if (_isSupportMusic &&
                ((mediaType & EMediaType.MUSIC) == EMediaType.MUSIC) &&
                (MyContentsType == EContentsType.MUSIC || isIgnoreCurrentPlugin))
            {
                if (_notSupportMusicExtension.Contains(lowerExt))
                {
                    return false;
                }
                // Allow supported music extensions
                return true;
            }
            // && binds tighter than ||, so this is three independent checks. Each requires the
            // device to support the kind, the type to carry the full flag, and either a matching
            // contents type or isIgnoreCurrentPlugin. For example, a photo file in a music view
            // with isIgnoreCurrentPlugin false fails all three.
            if (_isSupportVideo &&
               ((mediaType & EMediaType.VIDEO) == EMediaType.VIDEO) &&
               (MyContentsType == EContentsType.VIDEO || isIgnoreCurrentPlugin) ||

               _isSupportPhoto &&
               ((mediaType & EMediaType.PHOTO) == EMediaType.PHOTO) &&
               (MyContentsType == EContentsType.PHOTO || isIgnoreCurrentPlugin) ||

               _isSupportEbook &&
               ((mediaType & EMediaType.EBOOK) == EMediaType.EBOOK) &&
               (MyContentsType == EContentsType.EBOOK || isIgnoreCurrentPlugin))
            {
                return true;
            }
            return false;
        }

        private string[] CheckSktFeaturePhoneMusicTransfer(string[] TransferFiles)
        {
            // Without a current device the input array is returned unchanged. A disposed plugin
            // returns null.
            if (Plugin.IsDispose) return null;
            var skippedFiles = new List<string>();
            var type = EMediaType.MUSIC;

            if (DevInfo_Current != null)
            {
                // Filtering applies only when phone info was read and the operator string contains
                // the fixed marker, compared in upper case.
                if (DevInfo_Current.Parent.PhoneInfoHelper.PhoneInfoElements.Count > 0 &&
                           DevInfo_Current.Parent.Operator.ToUpper().Contains("SKT"))
                {
                    foreach( var filenname in TransferFiles)
                    {
                    // A music file is kept only if its type equals one of the four listed values
                    // exactly; any other music type is dropped by continue. Non-music files are
                    // always kept.
                    type = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(filenname);
                        if ((type & EMediaType.MUSIC) == EMediaType.MUSIC)
                        {
                            switch (type)
                            {
                                case EMediaType.MUSIC_MP3:
                                case EMediaType.MUSIC_OGG:
                                case EMediaType.MUSIC_QCHD:
                                case EMediaType.MUSIC_AAC:
                                    break;
                                default:
                                    continue;
                            }
                        }

                        skippedFiles.Add(filenname);
                    }
                    return skippedFiles.ToArray();
                }

                return TransferFiles;
            }

            return TransferFiles;
        }

        /// <summary>
        /// The ItemsTable row of the file at that path in that memory. The memory is an EMemoryType
        /// name where isMemoryTypeName is true ("Internal"), else a Position code ("in"); Whole
        /// takes the file in whichever memory holds it.
        /// </summary>
        private DataRow FindItem(string filePath, string memoryType, bool isMemoryTypeName)
        {
            // With no items table there is nothing to search, so the result is null.
            if (ItemsTable == null)
                return null;

            // Enum.Parse throws for a name that is not an EMemoryType member, so callers must pass
            // a valid name when isMemoryTypeName is true.
            string position = isMemoryTypeName
                ? GetStringMemoryType((EMemoryType)Enum.Parse(typeof(EMemoryType), memoryType))
                : memoryType;
            // A non-empty position uses the table's two-column primary key (FilePath, Position).
            if (!string.IsNullOrEmpty(position))
                return ItemsTable.Rows.Find(new object[] { filePath, position });

            // With no position, the path is escaped before it goes into the filter string, and the
            // first matching row in any memory is returned.
            DataRow[] rows = ItemsTable.Select("FilePath='" + EscapeFilterValue(filePath) + "'");
            return rows.Length > 0 ? rows[0] : null;
        }

        /// <summary>
        /// Takes the row's file out of the named playlist on the device; with updateView the
        /// playlist's view drops it too once the device reports it. MTP devices name the file by
        /// its PUOID.
        /// </summary>
        private void RemovePlayListItem(DataRow row, string playlistName, bool updateView)
        {
            // After disposal no device command is issued.
            if (Plugin.IsDispose)
                return;

            // The target name is recorded so the deletion callback knows which playlist view to
            // update.
            if (updateView)
                _deleteFileTargetPlaylistName = playlistName;

            string path = row["FilePath"].ToString();
            // On MTP the row's PUOID is put in front of the path after a "[PUOID]" marker, so the
            // device can identify the object.
            if (ConMode == ConnectionMode.MTP)
                path = "[PUOID]" + row["PUOID"].ToString() + path;
            Plugin.DeviceHelper.DeletePlaylistItem(EContentsType.PLD, playlistName, path, null, PlayListItemCallBack);
            // The playlist's items are read again from the device when it is next selected.
            PlayListItemManager itemmgr = FindPlaylistItemMgr(playlistName);
            if (itemmgr != null) itemmgr.IsNeedUpdate = true;
        }

        public void PlayListDrag(DragInfo dragInfo, IPluginPlaylist playlist)
        {
            if (Plugin.IsDispose) return;
            var playlistProperty = new PlaylistProperty(playlist.Name, EContentsType.MUSIC, playlist.PlaylistType);

            // An empty playlist table cannot start a drag, so the drag is refused.
            if (_PlayListItemsTable.Rows.Count > 0)
            {
                Plugin.PluginHost.DragDropHelper.OnStarPlaylistDrag<DataRow>(dragInfo, playlistProperty,
                                                                   _PlayListItemsTable.Rows,
                                                                   i =>
                                                                   {
                                                                       // Each offered row is turned into its file path for
                                                                       // the drag payload.
                                                                       DataRow row = (DataRow)i;
                                                                       return GetFilePath(row);
                                                                   },
                                                                   GetThumbnail,
                                                                   (arg, fileObj) =>
                                                                       {
                                                                           // This callback removes the dragged files from the
                                                                           // source playlist. It locks on the
                                                                           // PlayListItemManager type while it walks the
                                                                           // dropped paths.
                                                                           lock (typeof(PlayListItemManager))
                                                                           {
                                                                               foreach (string filePath in arg.GetFileDropList())
                                                                               {
                                                                                   // Rows are looked up in the memory the view
                                                                                   // currently shows, by its EMemoryType name. Paths
                                                                                   // without a row are skipped.
                                                                                   DataRow row =
                                                                                       FindItem(filePath,
                                                                                           UseViewEMemoryType.ToString(), true);
                                                                                   if (row == null) continue;
                                                                                   PlayListItemManager curPlaylistItemMgr =
                                                                                       FindPlaylistItemMgrContainItem(row);
                                                                                   if (curPlaylistItemMgr != null)
                                                                                   {
                                                                                       // Files are never removed from the All Music and All
                                                                                       // Video lists. Otherwise the file is removed from
                                                                                       // the playlist being dragged, not from the list that
                                                                                       // FindPlaylistItemMgrContainItem returned, which
                                                                                       // only gates the call.
                                                                                       if (curPlaylistItemMgr.PlaylistName !=
                                                                                                RESID.MNU_Music_AllMusics &&
                                                                                                curPlaylistItemMgr.PlaylistName !=
                                                                                                RESID.MNU_Video_AllVideo)
                                                                                           Plugin.InvokeAST(
                                                                                               RemovePlayListItem, row,
                                                                                               playlist.Name, true);
                                                                                   }
                                                                               }
                                                                           }
                                                                       });
            }
            else
            {
                dragInfo.Effects = DragDropEffects.None;
            }
        }

        /// <summary>
        /// Only the top level of sDir is scanned; subfolders are not entered. Accepted files are
        /// added to the caller's collection.
        /// </summary>
        private void DirSearch(string sDir, ref StringCollection fileList)
        {
            try
            {
                // Each file must pass IsValidMediaType with isIgnoreCurrentPlugin true, so any
                // media kind the device supports counts, not only this plugin's kind.
                if (Plugin.IsDispose) return;
                string lowerExt = string.Empty;

                foreach (string file in Directory.GetFiles(sDir))
                {
                    if (!IsValidMediaType(file, true)) continue;

                    EMediaType type = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(file);
                    // Music files are then checked again for an empty or unsupported extension.
                    // All other accepted files are added without this check.
                    if ((type & EMediaType.MUSIC) == EMediaType.MUSIC)
                    {
                        lowerExt = new FileInfo(file).Extension.ToLower();
                        if (!lowerExt.Equals(string.Empty) && !_notSupportMusicExtension.Contains(lowerExt))
                        {
                            fileList.Add(file);
                        }
                    }
                    else
                    {
                        fileList.Add(file);
                    }
                }
            }
            catch (Exception e)
            {
                // An exception is logged in full and stops the scan, but files already added stay
                // in the list.
                EvvinorLogger.Log(e.ToString());
            }
        }

        #endregion
    }
}
