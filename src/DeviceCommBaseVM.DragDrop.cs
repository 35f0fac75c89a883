/*
 * Handles drag and drop for a device view. Drop first hands podcast data or phonebook drag sources
 * to the matching device plugin. Otherwise it takes the dropped file list, either from the PC or
 * from another device view, and filters it. It then transfers the files, creates a playlist, or
 * picks a memory through the memory menu. callback receives transfer status to drive the loading
 * animation and the playlist flags. On the drag side, StartDrag passes SetDropSource to the drag
 * helper, and SetDropSource copies this view's connection info and selected rows into
 * SourceConnectionInfo.CreateInstInfo. A device-to-device Drop on another view reads those values,
 * so it depends on SetDropSource having run during the drag.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Evvinor.Plugin.DeviceCommonLib
{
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
    using System.Windows.Controls;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System;
    using System.Data;
    using System.IO;
    using System.Windows.Media;

    public abstract partial class DeviceCommBaseVM : ViewModelBase, GongSolutions.Wpf.DragDrop.IDropTarget, GongSolutions.Wpf.DragDrop.IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        /// <summary>
        /// Drop target entry point called by the drag-drop library. It returns nothing, and any
        /// exception is logged by message and swallowed, so a failed drop leaves no visible error.
        /// The handlers are tried in this order: podcast plugin, phonebook plugin, then the
        /// file-drop list.
        /// </summary>
        public void Drop(DropInfo dropInfo)
        {
            try
            {
                if (this.Plugin.IsDispose == true) return;
                // A drop onto the same visual element the drag started from is ignored, so
                // rearranging rows inside this list never starts a transfer to the device.
                if (dropInfo.DragInfo != null && dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget)
                {
                    return;
                }

                DataObject dragData = dropInfo.Data as DataObject;

                // Both lookups use the null-conditional operator, so data that is not a DataObject
                // gives two nulls and falls into the else branch below.
                PodcastDataObject podcastData = dragData?.GetData(PodcastDataObject.DataObjectKey) as PodcastDataObject;
                SendPodcastChannel podcastSendChannel = dragData?.GetData(typeof(SendPodcastChannel)) as SendPodcastChannel;

                if (podcastData != null || podcastSendChannel != null)
                {
                    // Podcast data goes to the first device plugin whose name equals the localized
                    // podcast menu title. If the service is unsupported or no plugin matches, the
                    // method does not return here and goes on to the file-drop handling.
                    if (Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.Podcast))
                    {
                        foreach (IDevicePlugin dPlugin in Plugin.DeviceHost.DevicePluginList)
                        {
                            if (dPlugin.PluginName.Equals(Res.MNU_PodcastMainTitle))
                            {
                                dPlugin.Drop(dropInfo);
                                return;
                            }
                        }
                    }
                }
                else
                {
                    // The same drop data is cast again here. It only matters when it carries an
                    // IDragInfoObject, which SetDropSource stores for drags that come from view
                    // models.
                    DataObject dropPIMDataObj = dropInfo.Data as DataObject;
                    if (dropPIMDataObj != null)
                    {
                        IDragInfoObject dIObj = dropPIMDataObj.GetData(typeof(IDragInfoObject)) as IDragInfoObject;
                        if (dIObj != null)
                        {
                            // The phonebook route is chosen by comparing the namespace string of
                            // the drag source's runtime type, and only when the device supports
                            // the contacts service.
                            if (dIObj.GetType().Namespace == "Evvinor.Plugin.Phonebook" && Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.Contacts))
                            {
                                foreach (IDevicePlugin dPlugin in Plugin.DeviceHost.DevicePluginList)
                                {
                                    if (dPlugin.PluginName.Equals(Res.MNU_Phonebook))
                                    {
                                        dPlugin.Drop(dropInfo);
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }

                // Everything below needs a file-drop list; other drop data that reached this point
                // is ignored.
                if ((dragData != null) && (dragData.ContainsFileDropList()))
                {
                    // A null result means the source type is unknown, and the negated test below
                    // treats that the same as a drop from the PC.
                    System.Nullable<DragFromType> dragFromType = Plugin.PluginHost.DragDropHelper.GetDropSourceType(dropInfo);

                    if (!(dragFromType.HasValue && (dragFromType == DragFromType.Device)))
                    {
                        StringCollection colList = dragData.GetFileDropList();
                        StringCollection testCol = new StringCollection();

                        EMediaType fileMType = EMediaType.None;
                        string ext = string.Empty;
                        foreach (string item in colList)
                        {
                            // If GetAttributes throws, for example for a path that no longer
                            // exists, the catch logs the error and skips only that entry; the
                            // other dropped items are still processed.
                            FileAttributes attr = FileAttributes.Normal;

                            try
                            {
                                attr = File.GetAttributes(item);

                                if ((attr & FileAttributes.Directory) == FileAttributes.Directory)
                                {
                                    // A folder is expanded through DirSearch only when it is the
                                    // single dropped item. A folder dropped together with other
                                    // items is skipped without a message.
                                    if (colList.Count == 1)
                                    {
                                        DirSearch(item.ToString(), ref testCol);
                                    }
                                }
                                else if (IsValidMediaType(item.ToString(), true))
                                {
                                    fileMType = Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(item.ToString());
                                    // The media type is tested as a bit flag, so a type that
                                    // combines Audio with other flags still counts as audio.
                                    if ((fileMType & EMediaType.Audio) == EMediaType.Audio)     // Audio File
                                    {
                                        // The extension is lowercased before the lookup, e.g.
                                        // "C:\a\Song.MP3" gives ".mp3". Audio with no extension,
                                        // or with an extension listed in
                                        // _notSupportMusicExtension, is left out of testCol.
                                        ext = new FileInfo(item.ToString()).Extension.ToLower();
                                        if (!ext.Equals(string.Empty))
                                        {
                                            if (!_notSupportMusicExtension.Contains(ext))       // Supports
                                            {
                                                testCol.Add(item.ToString());
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Valid non-audio media is accepted without any extension
                                        // check.
                                        testCol.Add(item.ToString());
                                    }
                                }
                            }
                            catch (Exception er)
                            {
                                EvvinorLogger.Log(er.ToString());
                                continue;
                            }
                        }
                        // testCol keeps the order in which items were accepted, so the array
                        // passed on keeps that order.
                        arrTempDropFiles = new string[testCol.Count];
                        testCol.CopyTo(arrTempDropFiles, 0);

                        // _arrDropFiles is the list used by the ringtone transfer below; the PC
                        // playlist transfers also take it.
                        _arrDropFiles = CheckSktFeaturePhoneMusicTransfer(arrTempDropFiles);

                        // Ringtone views skip the memory menu. GetDeviceInformationForRingtone
                        // runs first so DevInfo_Ringtone is filled before the transfer starts.
                        if (MyContentsType == EContentsType.Ringtone)   // ringtone(single file)
                        {
                            this.GetDeviceInformationForRingtone();
                            Plugin.DeviceHelper.TransferToDevice(DevInfo_Ringtone, _arrDropFiles, Callback_Progress, true);
                        }
                        else
                        {
                            // The memory menu is rebuilt before its Items.Count is read by the
                            // branches below.
                            this.SetMemoryMenu(false);

                            if (dragData.GetDataPresent(typeof(PlaylistProperty)))
                            {
                                PlaylistProperty p = dragData.GetData(typeof(PlaylistProperty)) as PlaylistProperty;
                                if (p != null)
                                {
                                    // Only manual playlists are accepted; any other playlist type
                                    // ends the drop with nothing transferred.
                                    if (p.PlaylistType != EPlaylistType.Manual)
                                        return;

                                    if (p.ContentsType == EContentsType.Music)
                                    {
                                        bool hasPlaylistPlaylistManagement = Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.AudioPlaylist);
                                        if (hasPlaylistPlaylistManagement)
                                        {
                                            // The name returned by CheckPlaylistName is used for
                                            // the new playlist. If it is null or empty, no
                                            // playlist is created and the CRM action is not
                                            // logged, but the files are still transferred with
                                            // that title.
                                            string newPlayListFileTitle = CheckPlaylistName(p.Title);
                                            if (!string.IsNullOrEmpty(newPlayListFileTitle))
                                            {
                                                this.ExternalPlayListTitle = newPlayListFileTitle;
                                                this.PlayListExternalDND = true;
                                                this.Plugin.DeviceHelper.CreatePlaylist(EContentsType.Music, newPlayListFileTitle, PlayListProcCallBack);
                                                Plugin.PluginHost.CRMManager.AddAction(CRM_Category.Music, DMusicAction.DragandDropInMusic, true);
                                            }
                                            // The loading animation is only shown for modes other
                                            // than Offline and Storage; callback clears it on
                                            // completion or error.
                                            if (ConMode != ConnectionMode.Offline && ConMode != ConnectionMode.Storage)
                                            {
                                                this.ShowLoadingAnimation = true;
                                            }
                                            // Internal memory is preferred; external is used only
                                            // when there is no internal connection info.
                                            if (DevInfo_Internal != null)
                                            { this.Plugin.DeviceHelper.TransferToDevice(DevInfo_Internal, _arrDropFiles, Callback_Progress, true, newPlayListFileTitle); }
                                            else
                                            { this.Plugin.DeviceHelper.TransferToDevice(DevInfo_External, _arrDropFiles, Callback_Progress, true, newPlayListFileTitle); }

                                            // If a manager exists for the new playlist, it is
                                            // flagged so its items are refreshed.
                                            PlayListItemManager plMgr = FindPlaylistItemMgr(newPlayListFileTitle);
                                            if (plMgr != null)
                                            {
                                                plMgr.IsNeedUpdate = true;
                                            }


                                        }
                                        else
                                        {
                                            // By De Morgan this is true when the menu has exactly
                                            // one item or the view is not set to Whole, so the
                                            // memory is chosen automatically. With two or more
                                            // items and the Whole view, the user picks from the
                                            // opened menu. Example: 3 items and Whole opens the
                                            // menu; 3 items and Internal selects automatically.
                                            if (!(Memorymenu.Items.Count != 1
                                                && UseViewEMemoryType == EMemoryType.Whole))
                                            {
                                                // The flag is set before the memory command runs, on
                                                // every path that executes
                                                // MemorySelectCommand_File_Execute from a drop.
                                                _bDragAndDropContextOpened = true;
                                                if (DevInfo_Internal != null)
                                                {
                                                    // "in" selects internal memory and "out_add1"
                                                    // external. Internal is used whenever
                                                    // DevInfo_Internal exists.
                                                    this.MemorySelectCommand_File_Execute("in");
                                                }
                                                else
                                                {
                                                    this.MemorySelectCommand_File_Execute("out_add1");
                                                }
                                            }
                                            else if (Memorymenu.Items.Count >= 2)
                                            {
                                                Memorymenu.IsOpen = true;
                                            }
                                        }
                                    }
                                    else if (p.ContentsType == EContentsType.Photo)
                                    {
                                        // When photo albums are supported, the playlist is only
                                        // looked up by title. Without album support the memory
                                        // menu opens only if it has more than one item, and a
                                        // single-item menu does nothing.
                                        if (IsSupportPhotoAlbum)
                                        {
                                            var plugPl = FindPluginPlaylist(p.Title);
                                        }
                                        else
                                        {
                                            if (Memorymenu.Items.Count > 1)
                                            {
                                                Memorymenu.IsOpen = true;
                                            }
                                        }
                                    }
                                    else if (p.ContentsType == EContentsType.Video)
                                    {
                                        if (IsSupportVideoPlayList)
                                        {
                                            var plugPl = FindPluginPlaylist(p.Title);
                                        }
                                        else
                                        {
                                            if (Memorymenu.Items.Count > 1)
                                            {
                                                Memorymenu.IsOpen = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The drop target is recognised by the type name in its ToString
                                // text, so a drop on the list control itself follows this branch.
                                if (dropInfo.ActualDropTarget.ToString().Contains("Evvinor.UI.Controls.MultiDragListView"))
                                {
                                    if (!(Memorymenu.Items.Count != 1
                                        && UseViewEMemoryType == EMemoryType.Whole))
                                    {
                                        _bDragAndDropContextOpened = true;
                                        // With several menu items and a view other than Whole, the
                                        // memory the view currently shows is used. If that view
                                        // type is none of the four listed, no command runs.
                                        if (Memorymenu.Items.Count > 1)
                                        {
                                            if (UseViewEMemoryType == EMemoryType.Internal)
                                            {
                                                this.MemorySelectCommand_File_Execute("in");
                                            }
                                            else if (UseViewEMemoryType == EMemoryType.Internal_Add2)
                                            {
                                                this.MemorySelectCommand_File_Execute("in_2");
                                            }
                                            else if (UseViewEMemoryType == EMemoryType.Internal_Add3)
                                            {
                                                this.MemorySelectCommand_File_Execute("in_3");
                                            }
                                            else if (UseViewEMemoryType == EMemoryType.External_Add1)
                                            {
                                                this.MemorySelectCommand_File_Execute("out_add1");
                                            }
                                        }
                                        else
                                        {
                                            // With at most one menu item, the memory falls back to
                                            // internal when a connection exists, else external.
                                            if (DevInfo_Internal != null)
                                            {
                                                this.MemorySelectCommand_File_Execute("in");
                                            }
                                            else
                                            {
                                                this.MemorySelectCommand_File_Execute("out_add1");
                                            }
                                        }
                                    }
                                    else if (Memorymenu.Items.Count >= 2)
                                    {
                                        Memorymenu.IsOpen = true;
                                    }
                                }
                                else if (Memorymenu.Items.Count == 1)
                                {
                                    _bDragAndDropContextOpened = true;
                                    if (DevInfo_Internal != null)
                                    {
                                        this.MemorySelectCommand_File_Execute("in");
                                    }
                                    else
                                    {
                                        this.MemorySelectCommand_File_Execute("out_add1");
                                    }
                                }
                                else if (Memorymenu.Items.Count >= 2)
                                {
                                    Memorymenu.IsOpen = true;
                                }
                            }
                        }
                    }
                    else if (dragFromType.HasValue && dragFromType == DragFromType.Device)
                    {
                        // The device-to-device flag is set here and is cleared when the playlist
                        // drop is refused or after the source file lists have been split below.
                        IsDeviceToDeviceDrop = true;
                        // The file list is read twice, once to size the array and once to copy
                        // into it.
                        string[] tempDropFile = new string[dragData.GetFileDropList().Count];
                        dragData.GetFileDropList().CopyTo(tempDropFile, 0);
                        _arrDropFiles = CheckSktFeaturePhoneMusicTransfer(tempDropFile);
                        if (MyContentsType == EContentsType.Ringtone)   // ringtone(single file)
                        {
                            // Ringtone drops from another device go through AddFilesCommand_Exec
                            // rather than a direct transfer. The context flag is set first.
                            GetDeviceInformationForRingtone();
                            _bDragAndDropContextOpened = true;
                            AddFilesCommand_Exec();
                        }
                        else
                        {
                            SetMemoryMenu(false);

                            if (dragData.GetDataPresent(typeof(PlaylistProperty)))
                            {
                                PlaylistProperty p = dragData.GetData(typeof(PlaylistProperty)) as PlaylistProperty;
                                if (p != null)
                                {
                                    // A refused non-manual playlist must clear
                                    // IsDeviceToDeviceDrop before returning, or the flag would
                                    // still be set for the next drop.
                                    if (p.PlaylistType != EPlaylistType.Manual)
                                    {
                                        IsDeviceToDeviceDrop = false;
                                        return;
                                    }

                                    // Only a music playlist is made again on this device; the
                                    // files of a photo or video playlist go through the memory
                                    // menu, as without the playlist service.
                                    if (p.ContentsType == EContentsType.Music || p.ContentsType == EContentsType.Photo || p.ContentsType == EContentsType.Video)
                                    {
                                        // Photo and Video always fail this test, so they go to the
                                        // memory-menu branch further down.
                                        bool hasPlaylistPlaylistManagement = p.ContentsType == EContentsType.Music && Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.AudioPlaylist);
                                        if (hasPlaylistPlaylistManagement)
                                        {
                                            System.Collections.IList sourceSelectedItems = null;
                                            IDeviceConnectionInfo sourceIntDevInfo = null;
                                            IDeviceConnectionInfo sourceExtDevInfo = null;
                                            // The flag was set at the start of this branch, so the
                                            // source selection and connections come from the
                                            // SourceConnectionInfo that SetDropSource filled on
                                            // the drag side.
                                            if (IsDeviceToDeviceDrop == true)
                                            {
                                                sourceSelectedItems = SourceConnectionInfo.CreateInstInfo.SelectedItems;
                                                sourceIntDevInfo = SourceConnectionInfo.CreateInstInfo.DevInfo_Internal;
                                                sourceExtDevInfo = SourceConnectionInfo.CreateInstInfo.DevInfo_External;
                                            }

                                            // If the source has the same internal and external
                                            // connection objects as this view, the drop is onto
                                            // the same device. The selection is cleared, the flag
                                            // reset, and nothing is transferred.
                                            if (sourceIntDevInfo == DevInfo_Internal && sourceExtDevInfo == DevInfo_External)
                                            {
                                                _mdListView.UnselectAll();
                                                IsDeviceToDeviceDrop = false;
                                                return;
                                            }
                                                

                                            List<string> armDropFileList_INT = new List<string>();
                                            List<string> armDropFileList_EXT = new List<string>();
                                            DataRowView item = null;
                                            // Selected rows are walked from last to first and
                                            // split by their Position column. Example: rows with
                                            // Position "in", "out_add1", "in" put two paths, in
                                            // reverse order, into the internal list and one into
                                            // the external list.
                                            for (int i = sourceSelectedItems.Count - 1; i >= 0; i--)
                                            {
                                                item = sourceSelectedItems[i] as DataRowView;
                                                if (item.Row["Position"].ToString() == "in")
                                                {
                                                    armDropFileList_INT.Add(item.Row["FilePath"].ToString());
                                                }
                                                else
                                                {
                                                    armDropFileList_EXT.Add(item.Row["FilePath"].ToString());
                                                }
                                            }

                                            // The flag is cleared once the source data has been
                                            // read, before any transfer starts.
                                            if (IsDeviceToDeviceDrop == true)
                                            {
                                                IsDeviceToDeviceDrop = false;
                                            }



                                            // Unlike the PC path, the source playlist title is
                                            // used as given, without passing through
                                            // CheckPlaylistName.
                                            this.ExternalPlayListTitle = p.Title;
                                            this.PlayListExternalDND = true;
                                            this.Plugin.DeviceHelper.CreatePlaylist(EContentsType.Music, p.Title, PlayListProcCallBack);
                                            Plugin.PluginHost.CRMManager.AddAction(CRM_Category.Music, DMusicAction.DragandDropInMusic, true);
                                            if (ConMode != ConnectionMode.Offline && ConMode != ConnectionMode.Storage)
                                            {
                                                this.ShowLoadingAnimation = true;
                                            }

                                            // Files go to internal memory when it exists,
                                            // otherwise to external. Each source group is sent
                                            // from its own source connection to the root path, so
                                            // there can be up to two transfers.
                                            if (DevInfo_Internal != null)
                                            {
                                                if (armDropFileList_INT.Count > 0)
                                                {
                                                    this.Plugin.DeviceHelper.TransferDeviceToDevice(sourceIntDevInfo, armDropFileList_INT.ToArray(), DevInfo_Internal, "\\", Callback_Progress, true);
                                                }
                                                if (armDropFileList_EXT.Count > 0)
                                                {
                                                    this.Plugin.DeviceHelper.TransferDeviceToDevice(sourceExtDevInfo, armDropFileList_EXT.ToArray(), DevInfo_Internal, "\\", Callback_Progress, true);
                                                }
                                            }
                                            else
                                            {
                                                if (armDropFileList_INT.Count > 0)
                                                {
                                                    this.Plugin.DeviceHelper.TransferDeviceToDevice(sourceIntDevInfo, armDropFileList_INT.ToArray(), DevInfo_External, "\\", Callback_Progress, true);
                                                }
                                                if (armDropFileList_EXT.Count > 0)
                                                {
                                                    this.Plugin.DeviceHelper.TransferDeviceToDevice(sourceExtDevInfo, armDropFileList_EXT.ToArray(), DevInfo_External, "\\", Callback_Progress, true);
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // Same choice as for PC drops: a single menu item is
                                            // selected automatically, two or more open the menu
                                            // for the user.
                                            if (Memorymenu.Items.Count == 1)
                                            {
                                                _bDragAndDropContextOpened = true;
                                                if (DevInfo_Internal != null)
                                                {
                                                    this.MemorySelectCommand_File_Execute("in");
                                                }
                                                else
                                                {
                                                    this.MemorySelectCommand_File_Execute("out_add1");
                                                }
                                            }
                                            else if (Memorymenu.Items.Count >= 2)
                                            {
                                                Memorymenu.IsOpen = true;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The menu is rebuilt again here, although it was already rebuilt
                                // above.
                                SetMemoryMenu(false);
                                if (Memorymenu.Items.Count == 1)
                                {
                                    _bDragAndDropContextOpened = true;
                                    if (DevInfo_Internal != null)
                                    {
                                        this.MemorySelectCommand_File_Execute("in");
                                    }
                                    else
                                    {
                                        this.MemorySelectCommand_File_Execute("out_add1");
                                    }
                                }
                                else if (Memorymenu.Items.Count >= 2)
                                {
                                    Memorymenu.IsOpen = true;
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
            }
        }

        /// <summary>
        /// Status handler for transfers and playlist creation. It returns false only when the
        /// plugin is disposed or an exception is caught, and true for every other status. Started
        /// does nothing, NotInit does nothing, and the other statuses mostly clear the loading
        /// animation.
        /// </summary>
        public bool callback(CallbackInfo info)
        {
            try
            {
                if (this.Plugin.IsDispose) return false;
                if (info.Status == CallStatus.Started)
                {
                    return true;
                }
                else if (info.Status == CallStatus.Finished)
                {
                    if (info.Error == CallError.None)
                    {
                        if (PlayListExternalDND)
                        {
                            string location = string.Empty;
                            // The location key is chosen by reference comparison with the internal
                            // connection object; any other connection counts as external.
                            if (info.FileInfo.ConInfo == DevInfo_Internal)
                            {
                                location = "in";
                            }
                            else
                            {
                                location = "out_add1";
                            }

                            string playlistDir = Plugin.DeviceHelper.GetMakeTrimString("\"\\/:*?<>|", ExternalPlayListTitle);
                        }
                    }
                    else
                    {
                        // A finished step that reports an error only stops the animation.
                        // PlayListExternalDND stays set until Completed arrives.
                        ShowLoadingAnimation = false;
                    }

                }
                else if (info.Status == CallStatus.NotInit)
                {
                }
                else if (info.Status == CallStatus.Completed)
                {
                    // Completed resets the playlist state set by Drop, so a later plain file drop
                    // does not reuse the old playlist title.
                    if (PlayListExternalDND)
                    {
                        PlayListExternalDND = false;
                        ExternalPlayListTitle = string.Empty;
                    }

                    ShowLoadingAnimation = false;
                    // EndTest receives the completion info after the animation has been turned
                    // off.
                    EndTest(info);
                }


                else if (info.Status == CallStatus.ErrorOccured)
                {
                    ShowLoadingAnimation = false;
                }
                return true;
            }
            catch (Exception ex)
            {
                THNRLogger.Log(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Stores this view model under two type keys: IDragInfoObject, which Drop reads for the
        /// phonebook check, and IDropCallBackObject. It also overwrites the shared CreateInstInfo
        /// with this view's connections and current SelectedItems, replacing whatever an earlier
        /// drag left there.
        /// </summary>
        public void SetDropSource(DataObject dobj)
        {
            dobj.SetData(typeof(IDragInfoObject), this);
            dobj.SetData(typeof(IDropCallBackObject), this);
            SourceConnectionInfo.CreateInstInfo.DevInfo_Internal = DevInfo_Internal;
            SourceConnectionInfo.CreateInstInfo.DevInfo_Internal_2 = DevInfo_Internal_2;
            SourceConnectionInfo.CreateInstInfo.DevInfo_Internal_3 = DevInfo_Internal_3;
            SourceConnectionInfo.CreateInstInfo.DevInfo_External = DevInfo_External;
            SourceConnectionInfo.CreateInstInfo.SelectedItems = SelectedItems;
        }

        /// <summary>
        /// The playlist overload selects every row first. That has to happen before SetDropSource,
        /// which captures SelectedItems, so the whole playlist is recorded as the source selection.
        /// It then adds the playlist property and its title under a "Title" key.
        /// </summary>
        public void SetDropSource(DataObject dobj, PlaylistProperty property)
        {
            if (this.Plugin.IsDispose || _mdListView == null) return;
            _mdListView.SelectAll();
            SetDropSource(dobj);
            dobj.SetData(typeof(PlaylistProperty), property);
            dobj.SetData("Title", property.Title);
        }

        /// <summary>
        /// Starts a drag from this device list. It labels the drag with the device plugin name and
        /// hands the drag helper three callbacks: one that maps a row to a file path, the thumbnail
        /// builder, and SetDropSource. If a required host object is missing it returns without
        /// starting a drag, and exceptions are logged in full.
        /// </summary>
        public void StartDrag(DragInfo dragInfo)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                if (this.Plugin == null
                    || this.Plugin.DeviceHost == null
                    || this.Plugin.DeviceHost.PluginName == null
                    || this.Plugin.PluginHost == null
                    || this.Plugin.PluginHost.DragDropHelper == null)
                    return;

                dragInfo.DeviceName = this.Plugin.DeviceHost.PluginName;
                IDragDropHelper dragDropHelper = this.Plugin.PluginHost.DragDropHelper;
                dragDropHelper.OnStarFileDrag<DataRowView>(dragInfo, SelectedItems, obj =>
                {
                    // For offline connections, a row whose local file is missing gets its
                    // LinkError column set to true. The path is returned either way, including
                    // null or empty paths.
                    string filePath = GetFilePath(obj);
                    if (!string.IsNullOrEmpty(filePath))
                    {
                        DevInfo_Current = GetCurrentConnectionInfo();
                        if (DevInfo_Current != null && DevInfo_Current.ConnectionMode == ConnectionMode.Offline)
                        {
                            if (!File.Exists(filePath))
                            {
                                obj.Row["LinkError"] = true;
                            }
                        }
                    }
                    return filePath;
                }, GetThumbnail, SetDropSource);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.ToString());
            }
        }

        /// <summary>
        /// Manager type used by GetThumbnail to choose the drag image.
        /// </summary>
        protected ManagerType Type
        {
            get
            {
                return _managerType;
            }
            set
            {
                _managerType = value;
            }
        }

        /// <summary>
        /// The row-view overload just passes the underlying DataRow to the overload below.
        /// </summary>
        protected virtual byte[] GetThumbnail(DataRowView row)
        {
          return GetThumbnail(row.Row);
        }

    /// <summary>
    /// Returns a drag image as BMP-encoded bytes. Photo, video and music managers each map to a
    /// built-in theme image, while the Null manager type or a null row returns null.
    /// </summary>
    protected virtual byte[] GetThumbnail(DataRow row)
    {
      if (row != null)
      {
        byte[] byteArray = null;
        string uri = String.Empty;
        if (Type == ManagerType.Photo)
        {
          uri = "pack://application:,,,/Evvinor.Theme;component/Images/Basic/drag_image_photo.png";
        }
        else if (Type == ManagerType.Video)
        {
          uri = "pack://application:,,,/Evvinor.Theme;component/Images/Basic/drag_image_video.png";
        }
        else if (Type == ManagerType.Music)
        {
          uri = "pack://application:,,,/Evvinor.Theme;component/Images/Basic/drag_image_music.png";
        }
        else if (Type == ManagerType.Null)
        {
          return null;
        }

        // The bitmap is only loaded here; the encoder below builds its frame again from the same
        // UriSource.
        BitmapImage bitmap = new BitmapImage();
        bitmap.BeginInit();
        bitmap.UriSource = new Uri(uri);
        bitmap.EndInit();
        MemoryStream ms = new MemoryStream();

        BmpBitmapEncoder encoder = new BmpBitmapEncoder();
        encoder.Frames.Add(BitmapFrame.Create(bitmap.UriSource));
        encoder.Save(ms);

        ms.Flush();
        // ToArray copies the whole stream contents regardless of its position, so the stream does
        // not need to be rewound before this call.
        byteArray = ms.ToArray();

        return byteArray;
      }
      return null;
    }

    /// <summary>
    /// Every drag from this view model is reported as coming from a device.
    /// </summary>
    public DragFromType DragFrom
    {
      get 
      {
        return DragFromType.Device;
      }
    }

    /// <summary>
    /// Plain accessor over _fileRegisterCallback, a callback that receives a sequence of file
    /// paths. Nothing in this part of the class sets or invokes it.
    /// </summary>
    public Action<IEnumerable<string>> FileRegisterCallback
    {
      get
      {
        return _fileRegisterCallback;
      }
      set
      {
        _fileRegisterCallback = value;
      }
    }

    /// <summary>
    /// Plain accessor over _callbackParam, an untyped value stored alongside the file-register
    /// callback.
    /// </summary>
    public object CallbackParam
    {
      get
      {
        return _callbackParam;
      }
      set
      {
        _callbackParam = value;
      }
    }
  }
}
