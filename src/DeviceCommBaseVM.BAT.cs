/*
 * Runs automated device tests from the view model: exporting files to a PC folder, importing files
 * to the device, adding files one at a time, and creating, deleting or filling playlists. Each
 * starter resets BATStringBuilder and the shared counters, hands the work to Plugin.DeviceHelper
 * on the WPF dispatcher, and leaves the outcome to Callback_BATImportProgress,
 * Callback_BATExportProgress or BATPlayListCallBack. These callbacks count successes and progress
 * against BATTotalCount and, once a run is finished, close it through an EndTest overload that
 * reports the result code and the text log. The flags isAddTolist, isDeleteAllPlaylist,
 * isAddAllPlaylist and isFirstListPlaylist decide how a Completed report is read, so each is set
 * before its operation starts and cleared when that operation is reported. Playlist actions first
 * wait for a playlist listing that fills PlaylistList.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using GongSolutions.Wpf.DragDrop;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Locale.Resources;
using Evvinor.Common.Util;
using Evvinor.MVVM;
using Evvinor.UI.Dialogs;
using Evvinor.Interface.Util;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation,
        IViewProperties, IViewInWindowsExplorer
    {
        #region BAT
        /// <summary>
        /// Pairs a description with a file extension; both are fixed at construction because the
        /// setters are private.
        /// </summary>
        public class fileFilter
        {
            public string Ext { get; private set; }
            public string Desc { get; private set; }
            public fileFilter(string desc, string ext)
            {
                Desc = desc;
                Ext = ext;
            }
        }

        /// <summary>
        /// Reports a result from a raw callback: any error other than CallError.None becomes
        /// BATErrorCode.Fail, and no log text is sent. The reset afterwards zeroes the three
        /// counters, but BATTotalValidFileSize is not among them.
        /// </summary>
        public void EndTest(CallbackInfo info)
        {
            ActionResponse ar = new ActionResponse();
            ar.ActionID = this.BatActionID;
            if (info.Error == CallError.None)
                ar.Parameter.ErrorCode = BATErrorCode.Success;
            else
                ar.Parameter.ErrorCode = BATErrorCode.Fail;

            Plugin.PluginHost.SendBATResult(ar);
            //용량 남겨둠
            this.BATTotalCount = this.BATSuccessCount = this.BATProgressCount = 0;
        }

        /// <summary>
        /// Collects every non-empty FilePath in ItemsTable, skipping Deleted rows, whose values
        /// can't be read, and Detached rows. It returns an empty array rather than null when
        /// nothing is left, and BATExportTest uses it when it gets no file list.
        /// </summary>
        public string[] BATGetAllFilesInDevice()
        {
            List<string> filePathList = new List<string>();

            foreach (DataRow dr in ItemsTable.Rows)
            {
                if (dr.RowState == DataRowState.Deleted || dr.RowState == DataRowState.Detached)
                    continue;
                else
                    if (!string.IsNullOrEmpty(dr["FilePath"].ToString())) filePathList.Add(dr["FilePath"].ToString());
            }
            return filePathList.ToArray();

        }

        /// <summary>
        /// Export test: each requested path is matched against ItemsTable and mapped to a
        /// device-side path, then the whole batch goes to one TransferToPC call whose reports reach
        /// Callback_BATExportProgress. A null list means every live file in ItemsTable; an empty
        /// array ends the test as Fail.
        /// </summary>
        public void BATExportTest(string[] fileList, string folder, EMediaType type)
        {
            this.BATStringBuilder = new StringBuilder();

            if (Plugin.IsDispose)
            {
                this.BATStringBuilder.Append("\nRemove Device.\n");
                // A disposed plugin is reported as RemoveDeviceDuringBAT before any counter is
                // touched.
                EndTest(BATErrorCode.RemoveDeviceDuringBAT, this.BATStringBuilder.ToString());
                return;
            }
            else
            {
                if (fileList == null)
                {
                    fileList = BATGetAllFilesInDevice();
                }

                if ((null != fileList) && (fileList.Length > 0))
                {
                    this.BATSuccessCount = 0;
                    // BATTotalCount is the requested count, including entries later excluded for
                    // having no matching row. For example, 5 requested, 1 excluded and 4 copied
                    // gives "4/5" if the transfer ends with an error.
                    this.BATTotalCount = fileList.Length;

                    List<string> listBATTransferToPC = new List<string>();
                    string file = string.Empty;
                    // The device folder for this media type, used below to rebuild device paths
                    // from bare file names.
                    string defaultFolder = this.Plugin.DeviceHost.GetDefaultFolder(this.DevInfo_Current, type, true);
                    
                    // fileList은 파일의 FullPath가 들어옴..
                    foreach (string item in fileList)
                    {
                        // The file name without extension goes through EscapeLikeValue and is used
                        // as a LIKE prefix. For example, "C:\x\song.mp3" gives FileName Like
                        // 'song%', which also matches "song2.mp3".
                        string filter = string.Format("FileName Like '{0}%'", EscapeLikeValue(System.IO.Path.GetFileNameWithoutExtension(item)));
                        DataRow[] dataRow = ItemsTable.Select(filter);

                        // Any matching row counts; an entry with no matching row is only logged as
                        // excluded and is not transferred.
                        if (dataRow.Length > 0)
                        {
                            // DB에 DRM, Name이 같은 파일이 있어서 검사.
                            if (134217728 == ((int)Plugin.PluginHost.FileFormatManager.RetrieveFileMediaType(item) & 134217728))
                            {
                                // When the media type from FileFormatManager has the tested flag
                                // set, the device path is taken from the first live row whose
                                // FilePath contains the given path as a substring. If no row
                                // contains it, nothing is added for that entry.
                                string _file = string.Empty;

                                foreach (DataRow row in ItemsTable.Rows)
                                {
                                    // Deleted rows cannot be read, and rows with an empty path
                                    // are skipped.
                                    if (row.RowState == DataRowState.Deleted)
                                        continue;
                                    _file = row["FilePath"].ToString();

                                    if (string.IsNullOrEmpty(_file))
                                        continue;

                                    if (_file.Contains(item))
                                    {
                                        listBATTransferToPC.Add(_file);

                                        break;
                                    }
                                }
                            }
                            else
                            {
                                // In the other case the path is rebuilt from defaultFolder and the
                                // file name, so "song.mp3" becomes defaultFolder + "\song.mp3",
                                // whatever path the matched row holds.
                                file = string.Format("{0}\\{1}", defaultFolder, System.IO.Path.GetFileName(item));
                                listBATTransferToPC.Add(file);
                            }
                        }
                        else
                        {
                            this.BATStringBuilder.Append(item + "is excluded from filelist.\n");
                        }
                    }

                    if (fileList.Length > 0)
                    {
                        // Every entry was excluded or unresolved, so nothing is started and the
                        // test ends as NoFileExists.
                        if (listBATTransferToPC.Count == 0)
                        {
                            this.BATStringBuilder.Append("\nNo file to transfer in Device.\n");
                            EndTest(BATErrorCode.NoFileExists, this.BATStringBuilder.ToString());
                        }
                        else
                        {
                            this.BATStringBuilder.Append("\nStart TransferToPC - Total : " + fileList.Length + "\n");

                            // The PC target folder is created if it is missing, so the transfer
                            // has a destination.
                            if (!Directory.Exists(folder)) Directory.CreateDirectory(folder);
                            // Dispatcher.Invoke runs the call on the UI thread and blocks this
                            // thread until the call returns; transfer results come back through
                            // Callback_BATExportProgress.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                this.Plugin.DeviceHelper.TransferToPC(this.DevInfo_Current, listBATTransferToPC.ToArray(), folder,
                                    new ExecCallback(Callback_BATExportProgress), false, true);
                            }));
                        }
                    }
                    else
                    {
                        this.BATStringBuilder.Append("\nNo file to transfer to PC.\n");
                        EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                    }


                }
                else
                {
                    this.BATStringBuilder.Append("\nNo file to transfer to PC.\n");
                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                }
            }
        }


        /// <summary>
        /// Import test: pushes all files to the device in one TransferToDevice call whose reports
        /// go to Callback_BATImportProgress.
        /// </summary>
        public void BATImportTest(string[] fileList, string playlistName)
        {
            this.BATStringBuilder = new StringBuilder();

            if (Plugin.IsDispose)
            {
                this.BATStringBuilder.Append("\nRemove Device.\n");
                EndTest(BATErrorCode.RemoveDeviceDuringBAT, this.BATStringBuilder.ToString());
                return;
            }
            else
            {
                // A null or empty input ends the test as Fail before any counter changes.
                if (null == fileList || fileList.Length <= 0)
                {
                    this.BATStringBuilder.Append("\nNo file to transfer to device.\n");
                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                }
                else
                {
                    // The list returned by CheckSktFeaturePhoneMusicTransfer replaces the input,
                    // and BATTotalCount is taken from it, so an empty result also ends the test as
                    // Fail below.
                    fileList = CheckSktFeaturePhoneMusicTransfer(fileList);

                    this.BATSuccessCount = 0;
                    this.BATTotalCount = fileList.Length;

                    if (fileList.Length > 0)
                    {
                        this.BATStringBuilder.Append("\nStart TransferToDevice - Total : " + fileList.Length + "\n");
                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            // isAddTolist is not set on this path, so the first Completed report
                            // in Callback_BATImportProgress ends the test.
                            this.Plugin.DeviceHelper.TransferToDevice(this.DevInfo_Current, fileList, useSyncBox.TRUE, receiveMetaUI.FALSE,
                                new ExecCallback(Callback_BATImportProgress));
                        }));
                    }
                    else
                    {
                        this.BATStringBuilder.Append("\nNo file to transfer to device.\n");
                        EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Returns the files directly in the directory, not in subfolders, or null when the
        /// directory does not exist, so callers must handle null. It is virtual, so a derived view
        /// model can supply its own listing.
        /// </summary>
        public virtual string[] GetFilesFromDirectory(string directory)
        {
            string[] files = null;
            if (Directory.Exists(directory))
            {
                files = Directory.GetFiles(directory);
            }
            return files;
        }

        /// <summary>
        /// Progress callback shared by BATImportTest and BATAddToList. It returns false once the
        /// plugin is disposed, without ending the test, and true otherwise.
        /// </summary>
        private bool Callback_BATImportProgress(CallbackInfo info)
        {
            if (Plugin.IsDispose) return false;

            // Each InProgress report without an error counts one delivered file and adds its size.
            // Reports with an error count nothing, which is how failures show up in the final
            // ratio.
            if (info.Status == CallStatus.InProgress)
            {
                if (info.Error == CallError.None)
                {
                    this.BATSuccessCount++;
                    this.BATTotalValidFileSize += (long)info.FileInfo.Size;
                    this.BATStringBuilder.Append("Success - TransferToDevice : " + this.BATSuccessCount.ToString() + "\n");
                }
            }
            else if (info.Status == CallStatus.Completed)
            {
                // Add-to-list starts one transfer per file, so it reports once, when the last one
                // completes, and fails if any file did.
                bool addToList = this.isAddTolist;
                if (addToList && ++this.BATProgressCount < this.BATTotalCount)
                    return true;
                // Cleared before reporting, so a later plain import is not held back waiting for
                // more completions.
                this.isAddTolist = false;

                BATErrorCode error = BATErrorCode.Success;
                string ProgressCount = string.Empty;

                // Example: an add-to-list of 3 files where the second fails leaves BATSuccessCount
                // at 2. On the third completion 2 < 3, so even an error-free last report skips the
                // DRM branch and ends as Fail with "2/3".
                if (info.Error == CallError.None && !(addToList && this.BATSuccessCount < this.BATTotalCount))
                {
                    error = BATErrorCode.Success;
                    this.BATStringBuilder.Append("Success - TransferToDevice\n");
                }
                else if (info.Error == CallError.DRM)
                {
                    // A DRM error is reported as NotSupportedTest, not as Fail.
                    error = BATErrorCode.NotSupportedTest;
                    this.BATStringBuilder.Append("Can't TransferToDevice - DRM File\n");
                }
                else
                {
                    error = BATErrorCode.Fail;
                    ProgressCount = string.Format("{0}/{1}", this.BATSuccessCount, this.BATTotalCount);
                    this.BATStringBuilder.Append("Fail - Some Files TransferToDevice : " + ProgressCount + "\n");
                }

                // This EndTest overload also takes the success count and the accumulated file
                // size.
                EndTest(error, this.BATStringBuilder.ToString(), this.BATSuccessCount, this.BATTotalValidFileSize);
            }
            else if (info.Status == CallStatus.Cancel)
            {
                // Cancel clears the add-to-list flag at once, so any completion arriving later is
                // no longer held back for the rest of the batch.
                this.isAddTolist = false;
                this.BATStringBuilder.Append("Cancel - TransferToDevice\n");
                EndTest(BATErrorCode.CancelOfFileTransfer, this.BATStringBuilder.ToString(), this.BATSuccessCount, this.BATTotalValidFileSize);
            }

            return true;
        }

        /// <summary>
        /// Follows the same scheme as Callback_BATImportProgress for TransferToPC, but without
        /// add-to-list counting, because the export is a single batch call: the first Completed
        /// report ends the test.
        /// </summary>
        private bool Callback_BATExportProgress(CallbackInfo info)
        {
            if (Plugin.IsDispose) return false;

            if (info.Status == CallStatus.InProgress)
            {
                if (info.Error == CallError.None)
                {
                    this.BATSuccessCount++;
                    this.BATTotalValidFileSize += (long)info.FileInfo.Size;
                    this.BATStringBuilder.Append("Success - TransferToPC : " + this.BATSuccessCount.ToString() + "\n");
                }
            }
            else if (info.Status == CallStatus.Completed)
            {
                BATErrorCode error = BATErrorCode.Success;
                string ProgressCount = string.Empty;

                // Success depends only on the error carried by the Completed report, not on
                // BATSuccessCount reaching BATTotalCount.
                if (info.Error == CallError.None)
                {
                    error = BATErrorCode.Success;
                    this.BATStringBuilder.Append("Success - TransferToPC\n");
                }
                else if (info.Error == CallError.DRM)
                {
                    error = BATErrorCode.NotSupportedTest;
                    this.BATStringBuilder.Append("Can't TransferToPC - DRM File\n");
                }
                else
                {
                    error = BATErrorCode.Fail;
                    // For example, 3 of 4 files reported InProgress without an error gives "3/4".
                    ProgressCount = string.Format("{0}/{1}", this.BATSuccessCount, this.BATTotalCount);
                    this.BATStringBuilder.Append("Fail - Some Files TransferToPC : " + ProgressCount + "\n");
                }

                EndTest(error, this.BATStringBuilder.ToString(), this.BATSuccessCount, this.BATTotalValidFileSize);
            }
            else if (info.Status == CallStatus.Cancel)
            {
                this.BATStringBuilder.Append("Cancel - TransferToPC\n");
                EndTest(BATErrorCode.CancelOfFileTransfer, this.BATStringBuilder.ToString(), this.BATSuccessCount, this.BATTotalValidFileSize);
            }

            return true;
        }

        /// <summary>
        /// Add-to-list test: starts one TransferToDevice2 call per file, each reporting to
        /// Callback_BATImportProgress. It relies on isAddTolist so that callback waits for every
        /// completion before ending the test.
        /// </summary>
        public void BATAddToList(string[] fileList, string playlistName, EMediaType eMediaType)
        {
            this.BATStringBuilder = new StringBuilder();

            if (Plugin.IsDispose)
            {
                this.BATStringBuilder.Append("\nRemove Device.\n");
                EndTest(BATErrorCode.RemoveDeviceDuringBAT, this.BATStringBuilder.ToString());
                return;
            }
            else
            {
                if (null == fileList || fileList.Length <= 0)
                {
                    this.BATStringBuilder.Append("\nNo file.\n");
                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                }
                else
                {

                    // The counters and the flag must be set before the first transfer starts,
                    // because the callbacks read them.
                    this.BATSuccessCount = this.BATProgressCount = 0;
                    this.BATTotalCount = fileList.Length;
                    this.isAddTolist = true;

                    string DefaultFolder = this.Plugin.DeviceHost.GetDefaultFolder(this.DevInfo_Current,
                        eMediaType, true);

                    if (fileList.Length > 0)
                    {
                        this.BATStringBuilder.Append("\nStart AddToList - Total : " + fileList.Length + "\n");
                        foreach (string sourcePath in fileList)
                        {
                            // Each Invoke is synchronous, so the transfers are started one file
                            // per call in list order. sourcePath is a fresh variable on each
                            // iteration, so each lambda sees its own file.
                            Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                            {
                                string TargetPath = DefaultFolder + "\\" + System.IO.Path.GetFileName(sourcePath);
                                this.Plugin.DeviceHelper.TransferToDevice2(this.DevInfo_Current, new string[] { sourcePath }, useSyncBox.TRUE,
                                    new ExecCallback(Callback_BATImportProgress));
                            }));
                        }
                    }
                    else
                    {
                        this.BATStringBuilder.Append("\nNo file.\n");
                        EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                        this.isAddTolist = false;
                    }
                }
            }

        }

        /// <summary>
        /// Runs a playlist test. It checks that the device supports playlists, makes sure
        /// PlaylistList is filled by BATPlaylistListing, then runs the requested action; every
        /// result goes to BATPlayListCallBack. An unknown action ends the test as Fail.
        /// </summary>
        public void BATAddPlaylist(string playlist, BATAction action, EMediaType MediaType)
        {
            this.BATStringBuilder = new StringBuilder();

            if (!Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.Playlist))
            {
                this.BATStringBuilder.Append("\nNot Support Playlist.\n");
                EndTest(BATErrorCode.NotSupportedTest, this.BATStringBuilder.ToString());
                return;
            }
            else
            {
                // This must run before the delete-all branch, which sizes BATTotalCount from
                // PlaylistList. When a listing is started it blocks until that listing is
                // reported.
                BATPlaylistListing();
                if (action == BATAction.PLAYLIST_CREATE)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        // A single create or delete sets no batch flag, so BATPlayListCallBack's
                        // last Completed branch ends it as Success.
                        this.Plugin.DeviceHelper.CreatePlaylist(EContentsType.CONTENTS_MUSIC,
                            playlist, MediaType, new ExecCallback(BATPlayListCallBack));
                    }));
                }
                else if (action == BATAction.PLAYLIST_DELETE)
                {
                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        this.Plugin.DeviceHelper.DeletePlaylist(EContentsType.CONTENTS_MUSIC,
                            playlist, new ExecCallback(BATPlayListCallBack));
                    }));
                }
                else if (action == BATAction.PLAYLIST_DELETE_ALL)
                {
                    // Example: 3 listed playlists give BATTotalCount 3. The test ends after the
                    // third Completed or error report, and ends as Success only if all three
                    // deletions reported Success.
                    BATSuccessCount = BATProgressCount = 0;
                    BATTotalCount = PlaylistList.Count;

                    if (BATTotalCount > 0)
                    {
                        // Set before the deletions start, so every Completed report is counted
                        // against this batch.
                        isDeleteAllPlaylist = true;

                        Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                        {
                            foreach (IPluginPlaylist playlistname in PlaylistList)
                            {
                                this.Plugin.DeviceHelper.DeletePlaylist(EContentsType.CONTENTS_MUSIC,
                                    playlistname.Name, new ExecCallback(BATPlayListCallBack));
                            }
                        }));
                    }
                    else
                    {
                        this.BATStringBuilder.Append("No Playlist\n");
                        EndTest(BATErrorCode.PlaylistNotExist, this.BATStringBuilder.ToString());
                    }
                }
                else if (action == BATAction.PLAYLIST_ADD_TO_PLAYLIST_ALL)
                {
                    // This branch sets the flag and counters but starts no add itself. The test
                    // ends once BATPlayListCallBack has counted BATTotalCount Completed or error
                    // reports under isAddAllPlaylist.
                    isAddAllPlaylist = true;
                    BATTotalCount = 0;
                    BATSuccessCount = 0;
                    string filePath = string.Empty;

                    Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                    {
                        for (int i = 0; i < ItemsTable.Rows.Count; i++)
                        {
                            filePath = ItemsTable.Rows[i]["FilePath"].ToString();
                            if (!string.IsNullOrEmpty(System.IO.Path.GetExtension(filePath)))
                            {
                                // Counts rows whose extension, as GetExtension returns it with its
                                // leading dot, is in the playlist format manager's
                                // SupportedFormats; rows without an extension are skipped. For
                                // example, rows "a.mp3", "b" and "c.xyz" give 1 if only ".mp3" is
                                // supported.
                                BATTotalCount += Playlist.FindFormatManager(Plugin.PluginHost.FileFormatManager).SupportedFormats.Contains(System.IO.Path.GetExtension(filePath)) ? 1 : 0;
                            }
                        }
                    }));

                    // The Invoke above is synchronous, so the count is final here. With nothing to
                    // add, the test ends at once as Success with an empty log.
                    if (BATTotalCount == 0)
                    {
                        isAddAllPlaylist = false;
                        EndTest(BATErrorCode.Success, string.Empty);
                    }
                }
                else
                {
                    this.BATStringBuilder.Append("\nNot BAT Action - Playlist\n");
                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                }
            }
        }

        /// <summary>
        /// Fills PlaylistList and PlaylistItemMgr from the device through ListPlaylist; each
        /// InProgress report adds one playlist in BATPlayListCallBack.
        /// </summary>
        private void BATPlaylistListing()
        {
            if (_waitListPlaylistEvent == null)
            {
                // Set before the listing call, so BATPlayListCallBack routes the next Completed or
                // error report to releasing this wait.
                isFirstListPlaylist = true;
                _waitListPlaylistEvent = new AutoResetEvent(false);
                Application.Current.Dispatcher.Invoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action(() =>
                {
                    // Both lists are emptied first, so the listing rebuilds them from nothing.
                    if (null != PlaylistList && PlaylistList.Count > 0) PlaylistList.Clear();
                    if (null != PlaylistItemMgr && PlaylistItemMgr.Count > 0) PlaylistItemMgr.Clear();
                    this.Plugin.DeviceHelper.ListPlaylist(EContentsType.CONTENTS_MUSIC, new ExecCallback(BATPlayListCallBack));
                }));
                // This blocks the calling thread until BATPlayListCallBack sees Completed or an
                // error while isFirstListPlaylist is set. The listing only runs while the event
                // field is null.
                _waitListPlaylistEvent.WaitOne();
            }
        }

        /// <summary>
        /// Single callback for playlist listing, create, delete and add reports, which tells
        /// operations apart by Status and by the batch flags. It returns true for error-free
        /// reports, and false for errors, exceptions, an extensionless listing entry or a disposed
        /// plugin.
        /// </summary>
        private bool BATPlayListCallBack(CallbackInfo info)
        {
            try
            {
                if (Plugin.IsDispose)
                {
                    this.BATStringBuilder.Append("Fail - Remove Device.\n");
                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                    return false;
                }
                if (info.Error == CallError.None)
                {
                    string name;
                    // A Success report counts as a finished deletion: the playlist named by the
                    // file name of info.FileInfo.Path is removed from both lists and counted as a
                    // success.
                    if (info.Status == CallStatus.Success)
                    {
                        this.BATSuccessCount++;
                        name = System.IO.Path.GetFileNameWithoutExtension(info.FileInfo.Path);
                        PlaylistList.Remove(FindPluginPlaylist(name));
                        PlaylistItemMgr.Remove(FindPlaylistItemMgr(name));
                        this.BATStringBuilder.Append("Delete Playlist - " + name + "\n");
                        THNRLogger.Log("Delete PlayList", LOG_LEVEL.INFO);
                    }
                    else if (info.Status == CallStatus.InProgress)
                    {
                        // Listing entries without an extension are skipped.
                        if (string.IsNullOrEmpty(System.IO.Path.GetExtension(info.FileInfo.Path))) return false;

                        name = System.IO.Path.GetFileNameWithoutExtension(info.FileInfo.Path);
                        // Each listing entry becomes a NORMAL playlist row and a new
                        // PlayListItemManager under its file name without extension; for example,
                        // a path ending in Party.m3u gives Party.
                        string key = AddToPlayListTable(name, EPlaylistType.NORMAL);
                        PlayListItemManager mgr = new PlayListItemManager(name);
                        PlaylistItemMgr.Add(mgr);
                        this.BATStringBuilder.Append("Create Playlist - " + name + "\n");
                        THNRLogger.Log("Create PlayList", LOG_LEVEL.INFO);
                    }
                    else if (info.Status == CallStatus.Started)
                    {
                        if (!string.IsNullOrEmpty(info.FileInfo.Path))
                        {
                            // A Started report with a path hands that path to AddtoPlayList.
                            AddtoPlayList(info.FileInfo.Path, CallStatus.Started);
                        }
                    }
                    else if (info.Status == CallStatus.Completed)
                    {
                        // The order of these branches matters: the first flag that is set decides
                        // how the Completed report is read, and delete-all takes priority over the
                        // first listing.
                        if (isDeleteAllPlaylist)
                        {
                            this.BATProgressCount++;
                            if (BATProgressCount == BATTotalCount)
                            {
                                if (this.BATSuccessCount == BATTotalCount)
                                {
                                    this.BATStringBuilder.Append("Success - Delete All Playlist\n");
                                    EndTest(BATErrorCode.Success, this.BATStringBuilder.ToString());
                                }
                                else
                                {
                                    this.BATStringBuilder.Append("Fail - Delete All Playlist\n");
                                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                                }
                                isDeleteAllPlaylist = false;
                            }
                        }
                        else if (isFirstListPlaylist)
                        {
                            isFirstListPlaylist = false;
                            _waitListPlaylistEvent.Set();
                        }
                        else if (isAddAllPlaylist)
                        {
                            // Both counters rise together here, so the success count only falls
                            // behind when the error branch counts a report. For example, 4 files
                            // with one error end as Fail with 3 of 4.
                            BATProgressCount++;
                            BATSuccessCount++;
                            if (BATProgressCount == BATTotalCount)
                            {
                                if (this.BATSuccessCount == BATTotalCount)
                                {
                                    this.BATStringBuilder.Append("Success - Add All Playlist\n");
                                    EndTest(BATErrorCode.Success, this.BATStringBuilder.ToString());
                                }
                                else
                                {
                                    this.BATStringBuilder.Append("Fail - Add All Playlist\n");
                                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                                }
                                isAddAllPlaylist = false;
                            }
                        }
                        else if (isAddTolist)
                        {
                            // Add-to-list is counted the same way, but no log line is appended
                            // before the test ends.
                            this.BATProgressCount++;
                            this.BATSuccessCount++;

                            if (this.BATProgressCount == this.BATTotalCount)
                            {
                                if (this.BATSuccessCount == this.BATTotalCount)
                                {
                                    EndTest(BATErrorCode.Success, this.BATStringBuilder.ToString());
                                }
                                else
                                {
                                    EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                                }
                                isAddTolist = false;
                            }
                        }
                        else
                        {
                            // A report outside any batch, such as a single create or delete, ends
                            // the test as Success.
                            this.BATStringBuilder.Append("Success\n");
                            EndTest(BATErrorCode.Success, this.BATStringBuilder.ToString());
                        }
                    }
                    return true;
                }
                else
                { 
                    // In a batch, an error counts toward progress but not success. Only the error
                    // that brings progress up to BATTotalCount ends the test, with that report's
                    // message, and it clears all three batch flags.
                    if (isDeleteAllPlaylist || isAddAllPlaylist || isAddTolist )
                    {
                        this.BATProgressCount++;
                        if (BATProgressCount == BATTotalCount)
                        {
                            this.BATStringBuilder.Append("Fail - " + info.ErrorMessage + "\n");
                            EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                            isDeleteAllPlaylist = false;
                            isAddAllPlaylist = false;
                            isAddTolist = false;
                        }
                    }
                    else if (isFirstListPlaylist)
                    {
                        // A failed first listing ends it, so the waiting test is released and
                        // goes on to its action.
                        isFirstListPlaylist = false;
                        _waitListPlaylistEvent.Set();
                    }
                    else
                    {
                        // Any other error ends the current test as Fail with the callback's
                        // message.
                        this.BATStringBuilder.Append("Fail - " + info.ErrorMessage + "\n");
                        EndTest(BATErrorCode.Fail, this.BATStringBuilder.ToString());
                    }
                    THNRLogger.Log(info.ErrorMessage, LOG_LEVEL.DEBUG);
                    return false;
                }
            }
            catch (Exception ex)
            {
                // An exception during delete-all only counts toward progress. In any other case
                // the test ends as Fail, and EndTest gets info.ErrorMessage as its text instead of
                // the accumulated log.
                if (isDeleteAllPlaylist)
                {
                    this.BATProgressCount++;
                }
                else
                {
                    this.BATStringBuilder.Append("Fail - " + info.ErrorMessage + "\n");
                    EndTest(BATErrorCode.Fail, info.ErrorMessage);
                }
                THNRLogger.Log(ex.Message);
                return false;
            }
        }

        #endregion
    }
}
