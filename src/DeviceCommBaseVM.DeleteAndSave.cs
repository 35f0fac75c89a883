/*
 * Deletes the selected device files or playlist entries, and saves selected device files to a PC
 * folder, for the device content view model. DelFilesCommand_Exec asks for confirmation unless the
 * stored setting says not to, then stops metadata loading and calls StartDeleteFiles.
 * StartDeleteFiles builds one TaskProvider, issues one DeviceHelper delete call per selected row,
 * and then registers the provider with the progress manager. SaveFilesCommand_Exec picks a target
 * folder per content type, checks the external card, counts DRM items, groups the device paths by
 * storage position and passes them to TransferToPC. Commands are created lazily and cached in
 * fields.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Evvinor.MVVM;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Device;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Multimedia.DRM;
using Evvinor.Interface.Util;
using Evvinor.Common.Util;
using Evvinor.UI.Dialogs;
using Evvinor.Plugin.DeviceCommonLib.Properties;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase
    {
        /// <summary>
        /// Property id read from the "Contents" profile. The value it returns is compared with
        /// "2.1" to choose how playlist entry paths are written.
        /// </summary>
        private const int MtpVersionPropertyId = 131105;

        #region Proprieties

        /// <summary>
        /// When no playlist is selected, the selected files are deleted from the device. When a
        /// playlist is selected, only their entries are removed from that playlist. Any exception,
        /// including a bad cast or parse on a row, is logged by message and not rethrown.
        /// </summary>
        private void StartDeleteFiles()
        {
            try
            {
                // Returns before touching any UI state when the plugin is disposed.
                if (Plugin.IsDispose) return;

                DataRowView drvDelete = null;
                var provider = new TaskProvider();

                {
                    // The progress starts at 0 and shows no value text and no abort button. Max is
                    // set later, once the item count is known.
                    provider.Min = 0;
                    provider.Current = 0;
                    provider.IsShowValue = false;
                    provider.IsShowAbortButton = false;
                    ShowLoadingAnimation = true;

                    // Resets the success count before the first delete call is issued.
                    _deleteSuccessCnt = 0;

                    // A selected playlist switches the whole operation to removing playlist
                    // entries.
                    if (SelectedPlaylist == null)
                    {
                        IList deleteItems = new List<DataRowView>();

                        // With no selection, the loading animation switched on above is turned
                        // off, and the provider is never registered.
                        if (SelectedItems == null) { ShowLoadingAnimation = false; return; }

                        // Records path and connection (plus "[PUOID]" and the PUOID, the prefix that the
                        // delete puts in front of the path, when present) for each item so a failed
                        // delete can be retried the same way.
                        listForRetryDelete = new List<object[]>();
                        // Each selected item is cast to DataRowView. A non-row item throws, and
                        // the catch below logs it.
                        foreach (var item in SelectedItems)
                        {
                            var drv = (DataRowView)item;
                            deleteItems.Add(drv);
                            // An empty PUOID gives a two-element entry (path and connection).
                            // Otherwise the entry has a third element with the "[PUOID]" form.
                            if (string.IsNullOrEmpty(drv.Row["PUOID"].ToString()))
                            {
                                listForRetryDelete.Add(new object[] { drv.Row["FilePath"].ToString(), this.GetConnectionInfo(drv.Row["Position"].ToString()) });
                            }
                            else
                            {
                                listForRetryDelete.Add(new object[] { drv.Row["FilePath"].ToString(), this.GetConnectionInfo(drv.Row["Position"].ToString()), "[PUOID]" + drv.Row["PUOID"].ToString() });
                            }
                        }

                        provider.Max = deleteItems.Count;

                        // Only these five content types get a title. Any other type leaves Title
                        // unset.
                        if (MyContentsType == EContentsType.MUSIC)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevFileDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Music);
                        }
                        else if (MyContentsType == EContentsType.PHOTO)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevFileDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Photo);
                        }
                        else if (MyContentsType == EContentsType.VIDEO)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevFileDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Video);
                        }
                        else if (MyContentsType == EContentsType.EBOOK)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevFileDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_EBOOK);
                        }
                        else if (MyContentsType == EContentsType.RINGTONE)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevFileDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Ringtones);
                        }

                        // The counter text is computed once from Current. For example, 5 items
                        // with Current 0 give "  1/5".
                        provider.UnitFormat = "  " + (provider.Current + 1) + "/" + deleteItems.Count;
                        _globalProvider = provider;
                        
                        // Walks from the last selected row to the first, so deletes are issued in
                        // reverse selection order.
                        for (int i = deleteItems.Count - 1; i >= 0; i--)
                        {
                            drvDelete = deleteItems[i] as DataRowView;
                            // A row whose PlayState is PLAY or RESUME is stopped before its file
                            // is deleted. For video, the player handle is closed first and the
                            // thread sleeps one second. PlayState must parse as an int, or the
                            // whole delete ends in the catch.
                            if (Equals(MyContentsType, EContentsType.MUSIC) || Equals(MyContentsType, EContentsType.VIDEO) || Equals(MyContentsType, EContentsType.RINGTONE))
                            {
                                if ((int.Parse(drvDelete.Row["PlayState"].ToString()) == (int)EPlayState.PLAY) || (int.Parse(drvDelete.Row["PlayState"].ToString()) == (int)EPlayState.RESUME))
                                {
                                    if (MyContentsType == EContentsType.VIDEO)
                                    {
                                        Plugin.PluginHost.Player.CloseHandle();
                                        Thread.Sleep(1000);
                                    }
                                    
                                    PlayStop(true);
                                }
                            }

                            // Ringtones always use DevInfo_Ringtone, whatever the row's Position
                            // says.
                            if (MyContentsType == EContentsType.RINGTONE)
                            {
                                Plugin.DeviceHelper.Delete(DevInfo_Ringtone, drvDelete.Row["FilePath"].ToString(), provider, Callback_DeleteProgress);
                            }
                            else
                            {
                                Action stopOpenPopupAction = null;
                                var deleteCon = this.GetConnectionInfo(drvDelete.Row["Position"].ToString());
                                // For MTP photos, the thumbnail metadata thread is stopped first
                                // if it is still loading.
                                if (IsMTPPhoto)
                                {
                                    if (PhotoThumbnailLoading)
                                    {
                                        StopMetaDataThread();
                                    }
                                }
                                // With a PUOID, the device path is "[PUOID]" + PUOID + FilePath.
                                // For example, PUOID "abc" and FilePath "\Music\a.mp3" give
                                // "[PUOID]abc\Music\a.mp3".
                                if (!string.IsNullOrEmpty(drvDelete.Row["PUOID"].ToString()))
                                {
                                    this.Plugin.DeviceHelper.Delete(deleteCon, "[PUOID]" + drvDelete.Row["PUOID"].ToString() + drvDelete.Row["FilePath"].ToString(), provider, Callback_DeleteProgress);
                                }
                                else
                                {
                                    // A video without a PUOID whose row still reads PLAY or RESUME
                                    // is not deleted. Instead, a message box is queued on the UI
                                    // thread with BeginInvoke, and the loop moves on without
                                    // waiting for it.
                                    if (MyContentsType == EContentsType.VIDEO)
                                    {
                                        if ((int.Parse(drvDelete.Row["PlayState"].ToString()) == (int)EPlayState.PLAY) || (int.Parse(drvDelete.Row["PlayState"].ToString()) == (int)EPlayState.RESUME))
                                        {
                                            Application.Current.Dispatcher.BeginInvoke(stopOpenPopupAction ?? (stopOpenPopupAction = () =>
                                            {
                                                var errMsgTitle = string.Format(Locale.Resources.Res.btn_deletefile);
                                                var errMsg = string.Format(Locale.Resources.Res.MSG_VideoStopDelete);
                                                EvvinorPopupFrame.ShowOk(Application.Current.MainWindow, errMsg, errMsgTitle, false);
                                            }));
                                        }
                                        else
                                        {
                                            this.Plugin.DeviceHelper.Delete(deleteCon, drvDelete.Row["FilePath"].ToString(), provider, Callback_DeleteProgress);
                                        }
                                    }
                                    else
                                    {
                                        this.Plugin.DeviceHelper.Delete(deleteCon, drvDelete.Row["FilePath"].ToString(), provider, Callback_DeleteProgress);
                                    }
                                }
                            }
                        }

                        // Records how many rows were submitted, counting any video that was
                        // skipped above.
                        CurSelectedItems = deleteItems.Count;
                    }
                    // PL Item Delete!!
                    else
                    {
						// Only MTP connections set IsPLdeleting.
						if(ConMode == ConnectionMode.MTP ) IsPLdeleting=true;
                        if (SelectedPlaylist == null) { ShowLoadingAnimation = false; return; }

                        // This name is used for the item-manager lookup and for every
                        // DeletePlaylistItem call below.
                        _deleteFileTargetPlaylistName = SelectedPlaylist.Name;

                        IList deleteItemsPL = new List<DataRowView>();

                        if (SelectedItems == null) { ShowLoadingAnimation = false; return; }

                        foreach (var item in SelectedItems)
                        {
                            var drv = (DataRowView)item;
                            deleteItemsPL.Add(drv);
                        }

                        provider.Max = deleteItemsPL.Count;

                        if (MyContentsType == EContentsType.MUSIC)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevPLItemDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Music);
                        }
                        else if (MyContentsType == EContentsType.PHOTO)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevPLItemDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Photo);
                        }
                        else if (MyContentsType == EContentsType.VIDEO)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevPLItemDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Video);
                        }
                        else if (MyContentsType == EContentsType.EBOOK)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevPLItemDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_EBOOK);
                        }
                        else if (MyContentsType == EContentsType.RINGTONE)
                        {
                            provider.Title = String.Format(Locale.Resources.Res.MSG_DevPLItemDeleting, CheckedDeviceName, Locale.Resources.Res.MNU_Ringtones);
                        }


                        provider.UnitFormat = "  " + (provider.Current + 1) + "/" + deleteItemsPL.Count;
                        _globalProvider = provider;
                        // Before any removal, the manager found for this playlist is cleared with
                        // the item count and false, but only when a PlaylistItemMgr exists.
                        if (PlaylistItemMgr != null)
                            ClearPlaylistItemMgr(FindPlaylistItemMgr(_deleteFileTargetPlaylistName), provider.Max, false);

                        for (int i = deleteItemsPL.Count - 1; i >= 0; i--)
                        {
                            drvDelete = deleteItemsPL[i] as DataRowView;

                            // Unlike file deletes, only PLAY (not RESUME) stops playback here, and
                            // video rows are not checked.
                            if (Equals(MyContentsType, EContentsType.MUSIC) || Equals(MyContentsType, EContentsType.RINGTONE))
                            {
                                if (int.Parse(drvDelete.Row["PlayState"].ToString()) == (int)EPlayState.PLAY)
                                    PlayStop(true);
                            }
							// MTP always passes the "[PUOID]" + PUOID + FilePath form, without
							// checking whether PUOID is empty.
							if(this.ConMode == ConnectionMode.MTP) {					
								this.Plugin.DeviceHelper.DeletePlaylistItem(EContentsType.PLD, _deleteFileTargetPlaylistName, "[PUOID]"+drvDelete.Row["PUOID"].ToString()+ drvDelete.Row["FilePath"].ToString(), provider, PlayListItemCallBack); 
							}
							else
							{
                                // For other connections, the device's MTP version string decides
                                // the path form.
                                string mtpVersion = this.Plugin.DeviceHelper.Device.GetPropertyValueFromProfile("Contents", MtpVersionPropertyId);
                                if (mtpVersion != null && mtpVersion == "2.1")
                                {
                                    string deleteFilePath = drvDelete.Row["FilePath"].ToString();
                                    // For version "2.1", the drive root is replaced by a storage
                                    // name. For example, Internal drive "E:\" and "E:\Music\a.mp3"
                                    // give "internal\Music\a.mp3". Position "in" maps to internal,
                                    // and any other Position maps to external. Replace changes
                                    // every occurrence of the drive string.
                                    if (drvDelete.Row["Position"].ToString() == "in")
                                    {
                                        deleteFilePath = deleteFilePath.Replace(DevInfo_Internal.Drive, "internal\\");
                                    }
                                    else
                                    {
                                        deleteFilePath = deleteFilePath.Replace(DevInfo_External.Drive, "external\\");
                                    }
                                    this.Plugin.DeviceHelper.DeletePlaylistItem(EContentsType.PLD, _deleteFileTargetPlaylistName, deleteFilePath, provider, PlayListItemCallBack);
                                }
                                else
                                {
                                    this.Plugin.DeviceHelper.DeletePlaylistItem(EContentsType.PLD, _deleteFileTargetPlaylistName, drvDelete.Row["FilePath"].ToString(), provider, PlayListItemCallBack);
                                }
							}
                        }

                    }

                    // The provider is registered once, after all calls are issued. The early
                    // returns above skip this step.
                    Plugin.PluginHost.ProgressManager.RegisterTask(provider);
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Private property that reads and writes _deleteFileTargetPlaylist.
        /// </summary>
        private string _deleteFileTargetPlaylistName
        {
            get { return _deleteFileTargetPlaylist; }
            set { _deleteFileTargetPlaylist = value; }
        }

        #endregion

        /// <summary>
        /// Shows the confirmation dialog only while Settings.Default.DoNotAskLater is false.
        /// Otherwise it goes straight to the delete.
        /// </summary>
        public void DelFilesCommand_Exec(object sender)
        {
            if (Plugin.IsDispose) return;
            if (!Settings.Default.DoNotAskLater)
            {
                DeleteFileDialog Dialog = new DeleteFileDialog();
                string Label = "";
                // The dialog text differs for removing playlist entries and for deleting device
                // files.
                if (SelectedPlaylist != null)
                {
                    Label = Locale.Resources.Res.MSG_DeviceListDelete + "\r\n" + String.Format(Locale.Resources.Res.MSG_DeviceListDelete2, CheckedDeviceName);
                }
                else
                {
                    Label = String.Format(Locale.Resources.Res.MSG_PC_TransferDelete, CheckedDeviceName) + "\r\n" + String.Format(Locale.Resources.Res.MSG_PC_TransferDelete2, CheckedDeviceName);
                }
                Dialog.DataContext = new DeleteFileDialogVM(Label);
                EvvinorPopupFrame.Show(Application.Current.MainWindow, Dialog, Locale.Resources.Res.MNU_Delete);

                // DialogResult is read as soon as Show returns. It is true only when Delete was
                // clicked with the view model attached.
                if (!Dialog.DialogResult)
                {
                    return;
                }

                try
                {
                    // The "do not ask" choice is saved only after a confirmed delete. If saving
                    // fails, the error is logged and the delete still runs.
                    Settings.Default.DoNotAskLater = Dialog.IsDoNotAskLater;
                    Settings.Default.Save();

                }
                catch (Exception e)
                {
                    THNRLogger.Log(e.ToString());
                }
            }

            // Disposal is checked again because the plugin may have been disposed while the dialog
            // was open.
            if (Plugin.IsDispose) return;

            // Metadata loading is stopped before StartDeleteFiles begins issuing deletes.
            StopMetaDataThread();
           
            StartDeleteFiles();
        }

        #region DragDrop command

        #region SaveFiles

        public System.Windows.Input.ICommand SaveFilesCommand
        {
            get
            {
                // Created on first access and cached, so bindings share one RelayCommand.
                if (_saveFilesCommand == null)
                    _saveFilesCommand = new RelayCommand(param => this.SaveFilesCommand_Exec(param),
                    param => this.SaveFilesCommand_CanExec(param));
                return _saveFilesCommand;
            }
        }
        public bool SaveFilesCommand_CanExec(object sender)
        {
            return CanExecuteDisable_Command();
        }
        /// <summary>
        /// Asks for a PC folder, pre-selecting the last folder used for this content type, then
        /// copies the selected device rows there. Cancelling, an unsupported type or a folder that
        /// cannot be created ends the command without any transfer.
        /// </summary>
        public void SaveFilesCommand_Exec(object sender)
        {
            if (Plugin.IsDispose) return;

            string mediaFolderPath = "";
            // 폴더 다이얼로그
            var dialog = Plugin.PluginHost.CommonDialog.OpenFolderDlg;

            // 폴더 다이얼로그 설정
            bool bOK = true;
            // GetSaveDirectory sets bOK to false for content types it does not handle.
            GetSaveDirectory(ref mediaFolderPath, ref bOK);
            if (!bOK) return;

            // The pre-selected folder is created if it is missing. Any of the four caught
            // exceptions is logged and ends the command.
            if (!System.IO.Directory.Exists(mediaFolderPath))
            {
                try
                {
                    System.IO.Directory.CreateDirectory(mediaFolderPath);
                }
                catch (System.IO.IOException e)
                {
                    THNRLogger.Log(e.ToString());
                    return;
                }
                catch (UnauthorizedAccessException e)
                {
                    THNRLogger.Log(e.ToString());
                    return;
                }
                catch (ArgumentException e)
                {
                    THNRLogger.Log(e.ToString());
                    return;
                }
                catch (NotSupportedException e)
                {
                    THNRLogger.Log(e.ToString());
                    return;
                }
            }
            dialog.SelectedPath = mediaFolderPath;
            dialog.ShowNewButton = true;
            bOK = dialog.ShowDialog();

            // Cancelling the folder dialog stops here, before the folder is stored.
            if (bOK == false) return;

            if (Equals(MyContentsType, EContentsType.EBOOK))
            {
                Plugin.PluginHost.CRMManager.AddAction(CRM_Category.CRM_CATEGORY_EBOOK_LOCATION, DEbookAction.EBOOK_PC, true);
            }
            // 선택된 폴더 보관
            SetSaveDirectory(dialog.SelectedPath);
            // Keeps the root of the chosen path. For example, "D:\Save\Music" gives "D:\".
            _strDriveName_PC = System.IO.Path.GetPathRoot(dialog.SelectedPath);

            DataRowView drvSave = null;
            // Paths by Position: "in", "in_2" and "in_3" each get their own list, and every other
            // position goes to ExDrivePath.
            List<string> InDrivePath = new List<string>();
            List<string> InDrivePath2 = new List<string>();
            List<string> InDrivePath3 = new List<string>();
            List<string> ExDrivePath = new List<string>();
            ulong totalFileSize = 0;

            IList saveItems = new List<DataRowView>();
            bool isEmpty = false;
            bool first = true;

            // First pass: keeps rows that are not deleted or detached, and checks the external
            // card only at the first "out_add1" row.
            foreach (var drv in SelectedItems)
            {
                DataRowView cast_drv = (DataRowView)drv;
                if (cast_drv.Row.RowState == DataRowState.Deleted || cast_drv.Row.RowState == DataRowState.Detached)
                {
                    continue;
                }
                saveItems.Add(cast_drv);

                if (cast_drv.Row["Position"].ToString().Equals("out_add1"))
                {
                    if(first)
                    {
                        first = false;
                        IDeviceConnectionInfo sdcardinfo = null;
                        if (Equals(MyContentsType, EContentsType.RINGTONE))
                        {
                            sdcardinfo = DevInfo_Ringtone;
                        }
                        else
                        {
                            sdcardinfo = this.GetConnectionInfo(cast_drv.Row["Position"].ToString());
                        }


                        // For Iokit and Odin, the card counts as empty when it has no connection
                        // info or the drive is not ready. Other modes check for missing info or
                        // zero free space.
                        if (this.ConMode ==ConnectionMode.Iokit|| this.ConMode ==ConnectionMode.Odin)
                        {
                            if (sdcardinfo == null || !this.Plugin.DeviceHelper.IsDriveReady(sdcardinfo))
                            {
                                isEmpty = true;
                                ExternalMemoryEject();
                                // Breaking here stops collecting rows, but isEmpty then sends
                                // control to the error branch, so nothing is transferred.
                                break;
                            }
                        }
                        else
                        {
                            //dev info null -> sd card empty
                            if (sdcardinfo == null)
                            {
                                isEmpty = true;
                                ExternalMemoryEject();
                                break;
                            }
                            //free space==0 -> card empty
                            long totalSize = 0;
                            long freeSpace = 0;
                            this.Plugin.DeviceHelper.GetMemorySize(sdcardinfo, ref totalSize, ref freeSpace);
                            if (freeSpace == 0)
                            {
                                isEmpty = true;
                                ExternalMemoryEject();
                                break;
                            }
                        }
                    }
                }
            }
            if (isEmpty)
            {
                // The list is refreshed only when the error popup returns true.
                if (this.PopUpErrorMsgBox(CheckedDeviceName))
                {
                    this.RefreshList();
                }
            }
            else
            {
                int cntDRM = 0;
                string Label = string.Empty;

                // Second pass in reverse order, which re-checks each row's state because rows can
                // change after the first pass.
                for (int i = saveItems.Count - 1; i >= 0; i--)
                {
                    drvSave = saveItems[i] as DataRowView;
                    if (drvSave == null || drvSave.Row.RowState == DataRowState.Deleted || drvSave.Row.RowState == DataRowState.Detached)
                    {
                        continue;
                    }

                    // Music and video rows with FULLDRM are counted, but they are still added to
                    // the path lists below.
                    if (Equals(MyContentsType, EContentsType.MUSIC) || Equals(MyContentsType, EContentsType.VIDEO))
                    {
                        IDRMManager drm_manager = Plugin.PluginHost.DRMManager.GetDRMManager();
                        eDRMType t = (eDRMType)(drm_manager.GetDRMType(drvSave.Row["FilePath"].ToString()));

                        if (t == eDRMType.FULLDRM)
                        {
                            cntDRM++;
                        }
                    }

                    if (Equals(MyContentsType, EContentsType.EBOOK))
                    {
                        // Iokit e-books marked "MP_DRM_PROTECTED" are skipped entirely: they add
                        // no path and no size.
                        if (Equals(ConMode, ConnectionMode.Iokit) && drvSave.Row["DRM"].ToString() == "MP_DRM_PROTECTED")
                        {
                            continue;
                        }
                    }

                    if (drvSave.Row["Position"].ToString() == "in")
                    {
                        // An empty FileSize counts as 0. For example, sizes "1000", "" and "2500"
                        // add up to 3500. Any other non-numeric size throws, and nothing here
                        // catches it.
                        totalFileSize += ulong.Parse(drvSave.Row["FileSize"].ToString() == "" ? "0" : drvSave.Row["FileSize"].ToString());

                        if (!string.IsNullOrEmpty(drvSave.Row["PUOID"].ToString()))
                        {
                            var savePath = "[PUOID]" + drvSave.Row["PUOID"] + drvSave.Row["FilePath"];
                            InDrivePath.Add(savePath);
                        }
                        else
                        {
                            InDrivePath.Add(drvSave.Row["FilePath"].ToString());
                        }
                    }
                    else if (drvSave.Row["Position"].ToString().Equals("in_2"))
                    {
                        totalFileSize += ulong.Parse(drvSave.Row["FileSize"].ToString() == "" ? "0" : drvSave.Row["FileSize"].ToString());

                        if (!string.IsNullOrEmpty(drvSave.Row["PUOID"].ToString()))
                        {
                            var savePath = "[PUOID]" + drvSave.Row["PUOID"] + drvSave.Row["FilePath"];
                            InDrivePath2.Add(savePath);
                        }
                        else
                        {
                            InDrivePath2.Add(drvSave.Row["FilePath"].ToString());
                        }
                    }
                    else if (drvSave.Row["Position"].ToString().Equals("in_3"))
                    {
                        totalFileSize += ulong.Parse(drvSave.Row["FileSize"].ToString() == "" ? "0" : drvSave.Row["FileSize"].ToString());

                        if (!string.IsNullOrEmpty(drvSave.Row["PUOID"].ToString()))
                        {
                            var savePath = "[PUOID]" + drvSave.Row["PUOID"] + drvSave.Row["FilePath"];
                            InDrivePath3.Add(savePath);
                        }
                        else
                        {
                            InDrivePath3.Add(drvSave.Row["FilePath"].ToString());
                        }
                    }
                    else
                    {
                        totalFileSize += ulong.Parse(drvSave.Row["FileSize"].ToString() == "" ? "0" : drvSave.Row["FileSize"].ToString());

                        if (!string.IsNullOrEmpty(drvSave.Row["PUOID"].ToString()))
                        {
                            var savePath = "[PUOID]" + drvSave.Row["PUOID"] + drvSave.Row["FilePath"];
                            ExDrivePath.Add(savePath);
                        }
                        else
                        {
                            ExDrivePath.Add(drvSave.Row["FilePath"].ToString());
                        }
                    }

                    // A ringtone that is playing is stopped with PlayStop(false) before the
                    // transfer.
                    if (Equals(MyContentsType, EContentsType.RINGTONE))
                    {
                        if (int.Parse(drvSave.Row["PlayState"].ToString()) == (int)EPlayState.PLAY)
                            PlayStop(false);
                    }
                }

                // When every kept row is FULLDRM, nothing is transferred, and a notice is shown
                // unless DoNotAskLaterDRM is set. This branch is also taken when saveItems is
                // empty, since both counts are then zero.
                if (saveItems.Count == cntDRM)
                {
                    if (MyContentsType == EContentsType.MUSIC)
                        Label = Locale.Resources.Res.MNU_Music;
                    else
                        Label = Locale.Resources.Res.MNU_Video;

                    
                    if (!Plugin.PluginHost.EnvironVar.DoNotAskLaterDRM)
                    {
                        DRMFileDialog upDown = new DRMFileDialog();
                        upDown.DataContext = new DRMFileDialogVM(Plugin.PluginHost, String.Format(Locale.Resources.Res.MSG_TransferDRMFile, Label), false);  
                        EvvinorPopupFrame.Show(Application.Current.MainWindow, upDown, Locale.Resources.Res.MNU_Notify);
                    }             

                    cntDRM = 0;
                }
                else
                {
                    if (MyContentsType == EContentsType.EBOOK)
                    {
                        // More selected items than collected paths means some rows were skipped,
                        // such as protected e-books or deleted rows. The user must then confirm,
                        // unless DoNotAskLaterDRM is set.
                        if (SelectedItems.Count > InDrivePath.Count + InDrivePath2.Count + InDrivePath3.Count + ExDrivePath.Count)
                        {
                            if (!Plugin.PluginHost.EnvironVar.DoNotAskLaterDRM)
                            {
                                DRMFileDialog Dialog = new DRMFileDialog();
                                //Save DRM contents to your PC?
                                string StrMsg = String.Format(Locale.Resources.Res.MSG_DeviceDRMFileTransfer, CheckedDeviceName);
                                Dialog.DataContext = new DRMFileDialogVM(Plugin.PluginHost, StrMsg, false);
                                EvvinorPopupFrame.Show(Application.Current.MainWindow, Dialog, Locale.Resources.Res.MNU_Notice);

                                if (!Dialog.DialogResult)
                                {
                                    return;
                                }
                            }
                        }
                    }

                    // The transfer starts only when at least one path was collected.
                    if (InDrivePath.Count > 0 || InDrivePath2.Count > 0 || InDrivePath3.Count > 0 || ExDrivePath.Count > 0)
                    {
                        // The loading animation is shown for every connection mode except Odin and
                        // Iokit.
                        if (ConMode != ConnectionMode.Odin && ConMode != ConnectionMode.Iokit)
                            ShowLoadingAnimation = true;

                        // The count set here is the number of paths sent, which can be lower than
                        // the number selected.
                        CurSelectedItems = InDrivePath.Count + InDrivePath2.Count + InDrivePath3.Count + ExDrivePath.Count;

                        List<DevFileInfo> lstFileInfo = new List<DevFileInfo>();
                        // Each path is paired with the connection for its list. The array order is
                        // in, in_2, in_3, then external, each in reverse selection order.
                        foreach (string strItem in InDrivePath)
                        {
                            string temp = strItem;
                            DevFileInfo lpstrFileName = new DevFileInfo();
                            lpstrFileName.conInfo = DevInfo_Internal;
                            lpstrFileName.devicePath = temp;
                            lstFileInfo.Add(lpstrFileName);
                        };

                        foreach (string strItem in InDrivePath2)
                        {
                            string temp = strItem;
                            DevFileInfo lpstrFileName = new DevFileInfo();
                            lpstrFileName.conInfo = DevInfo_Internal_2;
                            lpstrFileName.devicePath = temp;
                            lstFileInfo.Add(lpstrFileName);
                        };

                        foreach (string strItem in InDrivePath3)
                        {
                            string temp = strItem;
                            DevFileInfo lpstrFileName = new DevFileInfo();
                            lpstrFileName.conInfo = DevInfo_Internal_3;
                            lpstrFileName.devicePath = temp;
                            lstFileInfo.Add(lpstrFileName);
                        };

                        foreach (string strItem in ExDrivePath)
                        {
                            string temp = strItem;
                            DevFileInfo lpstrFileName = new DevFileInfo();
                            lpstrFileName.conInfo = DevInfo_External;
                            lpstrFileName.devicePath = temp;
                            lstFileInfo.Add(lpstrFileName);
                        };

                        // Metadata loading is stopped before the transfer. The total byte size,
                        // the chosen folder and the callback are passed along with each path.
                        StopMetaDataThread();
                        this.Plugin.DeviceHelper.TransferToPC(lstFileInfo.ToArray(), totalFileSize, dialog.SelectedPath, Callback_TransferToPC, true);
                    }
                }
            }
        }

        /// <summary>
        /// For each handled type, uses the last saved folder, or GetDefaultPCPos when none is
        /// stored. For e-books, it also falls back when the stored folder no longer exists. For
        /// other types, mediaFolderPath is left unchanged and bOK is set to false.
        /// </summary>
        private void GetSaveDirectory(ref string mediaFolderPath, ref bool bOK)
        {
            switch (this.MyContentsType)
            {
                case EContentsType.MUSIC:
                    if (string.IsNullOrEmpty(Settings.Default.RecentSaveDirectoryMusic))
                        mediaFolderPath = GetDefaultPCPos();
                    else
                        mediaFolderPath = Settings.Default.RecentSaveDirectoryMusic;
                    break;
                case EContentsType.PHOTO:
                    if (string.IsNullOrEmpty(Settings.Default.RecentSaveDirectoryPhoto))
                        mediaFolderPath = GetDefaultPCPos();
                    else
                        mediaFolderPath = Settings.Default.RecentSaveDirectoryPhoto;
                    break;
                case EContentsType.VIDEO:
                    if (string.IsNullOrEmpty(Settings.Default.RecentSaveDirectoryVideo))
                        mediaFolderPath = GetDefaultPCPos();
                    else
                        mediaFolderPath = Settings.Default.RecentSaveDirectoryVideo;
                    break;
                case EContentsType.EBOOK:
                    if (string.IsNullOrEmpty(Settings.Default.RecentSaveDirectoryEbook))
                        mediaFolderPath = GetDefaultPCPos();
                    else
                    {
                        if (!System.IO.Directory.Exists(Settings.Default.RecentSaveDirectoryEbook))
                            mediaFolderPath = GetDefaultPCPos();
                        else
                            mediaFolderPath = Settings.Default.RecentSaveDirectoryEbook;
                    }
                    break;
                case EContentsType.RINGTONE:
                    if (string.IsNullOrEmpty(Settings.Default.RecentSaveDirectoryRingtone))
                        mediaFolderPath = GetDefaultPCPos();
                    else
                        mediaFolderPath = Settings.Default.RecentSaveDirectoryRingtone;
                    break;
                default:
                    bOK = false;
                    break;
            }
        }

        /// <summary>
        /// Stores the folder for the current content type and ignores other types.
        /// Settings.Default.Save is not called here.
        /// </summary>
        private void SetSaveDirectory(string FolderPath)
        {
            switch (this.MyContentsType)
            {
                case EContentsType.MUSIC:
                    Settings.Default.RecentSaveDirectoryMusic = FolderPath;
                    break;
                case EContentsType.PHOTO:
                    Settings.Default.RecentSaveDirectoryPhoto = FolderPath;
                    break;
                case EContentsType.VIDEO:
                    Settings.Default.RecentSaveDirectoryVideo = FolderPath;
                    break;
                case EContentsType.EBOOK:
                    Settings.Default.RecentSaveDirectoryEbook = FolderPath;
                    break;
                case EContentsType.RINGTONE:
                    Settings.Default.RecentSaveDirectoryRingtone = FolderPath;
                    break;
            }
        }
        #endregion SaveFiles

        #region NoticeInfo

        /// <summary>
        /// Created once and cached. The execute handler below does nothing.
        /// </summary>
        public System.Windows.Input.ICommand NoticeCommand
        {
            get
            {
                if (_noticeCommand == null)
                    _noticeCommand = new RelayCommand(param => NoticeCommand_Exec(param),
                    param => NoticeCommand_CanExec(param));
                return _noticeCommand;
            }
        }
        public bool NoticeCommand_CanExec(object sender)
        {
            return CanExecuteDisable_Command(); ;
        }
        public void NoticeCommand_Exec(object sender)
        {
        }
        #endregion NoticeInfo

        #region ViewInWindowsExplorer
        /// <summary>
        /// Gets the ViewInWindowsExplorerCommand.
        /// </summary>
        public System.Windows.Input.ICommand ViewInWindowsExplorerCommand
        {
            get
            {
                // Created on first access and reused after that.
                if (_ViewInWindowsExplorerCommand == null)
                {
                    _ViewInWindowsExplorerCommand = new RelayCommand(
                        param => this.ViewInWindowsExplorerCommand_Execute(param),
                        param => this.ViewInWindowsExplorerCommand_CanExecute(param)
                        );
                }
                return _ViewInWindowsExplorerCommand;
            }
        }

        /// <summary>
        /// Enabled only when exactly one row is selected, SelectedItem is a live row, and that
        /// row's connection is MTP, Iokit or Odin.
        /// </summary>
        public bool ViewInWindowsExplorerCommand_CanExecute(object sender)
        {
            if (Plugin.IsDispose) return false;

            if (SelectedItems == null || SelectedItems.Count != 1)
            {
                return false;
            }
            // Reads SelectedItem rather than SelectedItems, so both must refer to the same row.
            var drv = SelectedItem as DataRowView;
            if (drv == null || drv.Row.RowState == DataRowState.Deleted || drv.Row.RowState == DataRowState.Detached) return false;

            var conInfo = this.GetConnectionInfo(drv.Row["Position"].ToString());
            if (conInfo == null)
            {
                return false;
            }
            if (!(conInfo.ConnectionMode == ConnectionMode.MTP || conInfo.ConnectionMode == ConnectionMode.Iokit || conInfo.ConnectionMode == ConnectionMode.Odin))
            {
                return false;
            }
            // On a phone, internal storage is disabled when the current device's operator contains
            // "SKT" (compared in upper case) and IsUsedPhoneinfo returns true.
            if (this.DeviceType == DeviceType.Phone && drv.Row["Position"].ToString().Equals("in"))
            {
                if (DevInfo_Current != null && DevInfo_Current.Parent.Operator.ToUpper().Contains("SKT") && DevInfo_Current.Parent.IsUsedPhoneinfo())
                {
                    return false;
                }
            }
            return true;
        }
        #endregion ViewInWindowsExplorer
    }
}
#endregion DragDrop command
