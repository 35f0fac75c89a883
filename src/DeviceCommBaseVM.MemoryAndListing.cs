/*
 * Tracks which storage volumes of a connected device can be browsed, picks one of them as the
 * current volume, and drives the listing of its files. Discovery fills the internal slots
 * (hardware index 0 to 2) and the external slot. It does this either from the raw connection list
 * or, in SetMemoryMenu, from the menu items the device center supplies; each path then derives the
 * visibility flags and the position string ("in", "in_2", "in_3", "out_add1") for the active
 * volume. ReflashData_MemType and the memory menus switch the volume and re-run the file search.
 * ReLoadListData and ReLoadListDataRoot start a 5-second thread-pool timer whose callback polls
 * until the volumes are ready, then queues ListAllFiles calls on the WPF dispatcher. Most methods
 * return early once the plugin is disposed, and the try-wrapped ones log an exception's message
 * instead of rethrowing it.
 */
using GongSolutions.Wpf.DragDrop;
using Evvinor.Common.Util;
using Evvinor.Interface.Device;
using Evvinor.Interface.Framework;
using Evvinor.Interface.MainUI;
using Evvinor.Interface.Multimedia;
using Evvinor.Interface.Util;
using Evvinor.MVVM;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public abstract partial class DeviceCommBaseVM : ViewModelBase, IDropTarget, IDragSource, IDropCallBackObject, IDragInfoObject, IShowLoadingAnimation, IViewProperties, IViewInWindowsExplorer
    {
        #region ContextMenu-Managed for Drag&Drop
        /// <summary>
        /// Cached context menu for choosing a memory during drag and drop, stored in _memorymenu.
        /// SetMemoryMenu unhooks the old instance's Opened/Closed handlers and builds a new one.
        /// The device-information methods set it to null so that the next SetMemoryMenu call
        /// creates it fresh.
        /// </summary>
        private ContextMenu Memorymenu
        {
            get { return _memorymenu; }
            set { _memorymenu = value; }
        }

        /// <summary>
        /// Switches the view to one memory and returns the rows found by the file-name search with
        /// the stored search text. Returns null when the plugin is disposed. SetMemoryMenu runs
        /// first with bReflash true: it clears and refills every DevInfo_* slot from the device
        /// center's items and leaves _addMemoryPosiotion at the last item's value. The switch must
        /// therefore come after it, so that the position and DevInfo_Current end up matching the
        /// requested type.
        /// </summary>
        public DataTable ReflashData_MemType(EMemoryType memoryType)
        {
            if (this.Plugin.IsDispose) return null;
            _UseViewMemorytype = memoryType;
            SetMemoryMenu(true);


            switch (memoryType)
            {
                // Whole prefers internal memory; with no internal slot it falls back to the
                // external one, which may itself be null.
                case EMemoryType.Whole:
                    {
                        if (DevInfo_Internal == null)
                        {
                            _addMemoryPosiotion = "out_add1";
                            DevInfo_Current = DevInfo_External;
                        }
                        else
                        {
                            _addMemoryPosiotion = "in";
                            DevInfo_Current = DevInfo_Internal;
                        }
                        break;
                    }
                case EMemoryType.Internal:
                    {
                        _addMemoryPosiotion = "in";
                        DevInfo_Current = DevInfo_Internal;
                        break;
                    }
                case EMemoryType.Internal_Add2:
                    {
                        _addMemoryPosiotion = "in_2";
                        DevInfo_Current = DevInfo_Internal_2;
                        break;
                    }
                case EMemoryType.Internal_Add3:
                    {
                        _addMemoryPosiotion = "in_3";
                        DevInfo_Current = DevInfo_Internal_3;
                        break;
                    }
                case EMemoryType.External_Add1:
                    {
                        _addMemoryPosiotion = "out_add1";
                        DevInfo_Current = DevInfo_External;
                        break;
                    }
                default:
                    // A value not handled above throws; by then SetMemoryMenu has already rebuilt
                    // the menu and the slots.
                    throw new Exception("not find memory type!!");
            }
            // Runs after the fields above are set, so the search sees the newly chosen position
            // and current connection.
            return SearchData("FileName", _searchText, false);
        }

        /// <summary>
        /// Reports true whatever memories were found; the device state is not consulted.
        /// </summary>
        public bool IsExternalMemory()
        {
            return true;
        }

        /// <summary>
        /// Builds a filter clause on the Position column for one memory, optionally prefixed with
        /// AND to append to an existing condition. Example: Internal_Add2 with bAddAnd true gives
        /// "AND Position = 'in_2'"; with false it gives " Position = 'in_2'", with a leading space.
        /// Whole, or any type not listed, yields an empty string.
        /// </summary>
        protected string FieldToMemPosString(EMemoryType memoryType, bool bAddAnd)
        {
            string strWhere = string.Empty;
            if (memoryType == EMemoryType.External_Add1)
                strWhere = string.Format("{0} Position = '{1}'", bAddAnd ? "AND" : "", "out_add1");
            else if (memoryType == EMemoryType.Internal)
                strWhere = string.Format("{0} Position = '{1}'", bAddAnd ? "AND" : "", "in");
            else if (memoryType == EMemoryType.Internal_Add2)
                strWhere = string.Format("{0} Position = '{1}'", bAddAnd ? "AND" : "", "in_2");
            else if (memoryType == EMemoryType.Internal_Add3)
                strWhere = string.Format("{0} Position = '{1}'", bAddAnd ? "AND" : "", "in_3");
            return strWhere;
        }

        /// <summary>
        /// Rebuilds the memory slots from the device's connection list, telling internal memories
        /// apart by hardware index 0, 1 and 2. An external volume is kept only if its reported
        /// total size is non-zero. Afterwards internal memory is preferred as the current one, and
        /// the existence and selector flags are derived from which slots are filled.
        /// </summary>
        protected void GetDeviceInformationWM()
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                // All four slots are cleared first so that memories gone since the last call do
                // not linger; the loop refills only what is still present.
                DevInfo_External = DevInfo_Internal_3 = DevInfo_Internal_2=DevInfo_Internal = null;
                string strValueNRPlaySwitch;
                Boolean bResult;
                long glFreeSize, glTotalSize;
                foreach (IDeviceConnectionInfo d in this.Plugin.DeviceHost.DeviceHelper.Device.DeviceConnectionList)
                {
                    // A null entry ends the whole method, so the type, playlist and flag updates
                    // below are skipped; GetDeviceInformation skips such an entry instead.
                    if (d == null)
                    {
                        return;
                    }
                    // Connections that cannot be browsed never fill a slot.
                    if (d.CanBeBrowsed == false)
                    {
                        continue;
                    }
                    // Fixed volumes with any other hardware index match none of these branches and
                    // are ignored.
                    if (d.VolumeInfo == VolumeInfo.FixedVolume && d.HardwareIndex == 0)
                    {
                        DevInfo_Internal = d;
                        InternalMemoryDirveName = d.DisplayVolumeName;
                    }
                    else if (d.VolumeInfo == VolumeInfo.FixedVolume && d.HardwareIndex == 1)
                    {
                        DevInfo_Internal_2 = d;
                        // Secondary internal memories get a per-device storage name appended in
                        // parentheses; for example, a volume named Phone with StorageName1 "Card"
                        // is shown as "Phone (Card)".
                        strValueNRPlaySwitch = d.GetDeviceDBProperty("StorageName1");
                        InternalMemoryDirveName_2 = string.Format("{0} ({1})", d.DisplayVolumeName, strValueNRPlaySwitch);
                    }
                    else if (d.VolumeInfo == VolumeInfo.FixedVolume && d.HardwareIndex == 2)
                    {
                        DevInfo_Internal_3 = d;
                        strValueNRPlaySwitch = d.GetDeviceDBProperty("StorageName2");
                        InternalMemoryDirveName_3 = string.Format("{0} ({1})", d.DisplayVolumeName, strValueNRPlaySwitch);
                    }
                    else if (d.VolumeInfo == VolumeInfo.Volume)
                    {
                        bResult = false;
                        // Assigned before the probe because GetMemorySize is given the field. It
                        // is kept only if the total is non-zero and is reset to null otherwise.
                        // With several removable volumes the last one in the list decides the
                        // slot, even if an earlier one passed.
                        DevInfo_External = d;

                        glFreeSize = 0L; glTotalSize = 0L;
                        this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref glFreeSize, ref glTotalSize);
                        if (glTotalSize != 0) bResult = true;
                        if (bResult == true)
                        {
                            DevInfo_External = d;
                            ExternalMemoryDirveName = d.DisplayVolumeName;
                        }
                        else
                        {
                            DevInfo_External = null;
                        }
                    }
                }

                // Device type and support for the tested service, also checked by ListPlayList,
                // are refreshed on every completed scan.
                DeviceType = this.Plugin.DeviceHelper.Device.Type;
                IsSupportMusicPlayList = this.Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.TESTSERVICE);
                // Internal memory is preferred as current; without it the external slot, possibly
                // null, becomes current with position "out_add1".
                if (DevInfo_Internal == null)
                {
                    DevInfo_Current = DevInfo_External;
                    _addMemoryPosiotion = "out_add1";
                    IsExistInternalMemory = false;
                }
                else
                {
                    DevInfo_Current = DevInfo_Internal;
                    _addMemoryPosiotion = "in";
                    IsExistInternalMemory = true;
                    // These flags are only ever set to true here, so a memory that disappears
                    // leaves an earlier true value in place.
                    if (DevInfo_Internal_2 != null)
                    {
                        IsExistInternalMemory_2 = true;
                        IsShowMemorySelectTool = true;
                    }
                    if (DevInfo_Internal_3 != null) IsExistInternalMemory_3 = true;
                }

                // External memory counts as present for the UI only alongside an internal one; an
                // external-only device gets IsExistExternalMemory false even though it is the
                // current memory.
                if (DevInfo_Internal != null && DevInfo_External != null)
                {
                    IsExistExternalMemory = true;
                    IsShowMemorySelectTool = true;

                }
                else
                {
                    IsExistExternalMemory = false;
                }
                // Discards the cached menu so the next SetMemoryMenu call builds it fresh for the
                // memories found here.
                Memorymenu = null;
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
        /// <summary>
        /// Single-internal variant of the discovery above. Any browsable fixed volume fills
        /// DevInfo_Internal, with the last one winning, and null entries are skipped rather than
        /// ending the scan. The current connection is chosen only when none is selected yet, so an
        /// earlier choice survives a rescan.
        /// </summary>
        protected void GetDeviceInformation()
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                DevInfo_Internal = DevInfo_External = null;
                foreach (IDeviceConnectionInfo d in this.Plugin.DeviceHost.DeviceHelper.Device.DeviceConnectionList)
                {
                    if (d == null)
                    {
                        continue;
                    }
                    if (d.CanBeBrowsed == false)
                    {
                        continue;
                    }
                    if (d.VolumeInfo == VolumeInfo.FixedVolume)
                    {
                        DevInfo_Internal = d;
                        // For USB OTG and PMP mass-storage connections the first two characters of
                        // the drive path are appended; for example, Drive "E:\" with name Phone
                        // gives "Phone (E:)".
                        if (d.ConnectionMode == ConnectionMode.USB_OTGConnection || d.ConnectionMode == ConnectionMode.PMP_USB_MSC_Connection)
                            InternalMemoryDirveName = d.DisplayVolumeName + " (" + d.Drive.Remove(2) + ")";
                        else InternalMemoryDirveName = d.DisplayVolumeName;
                    }
                    else if (d.VolumeInfo == VolumeInfo.Volume)
                    {
                        bool result = false;
                        DevInfo_External = d;

                        // Readiness follows the view model's ConMode, not this connection's own
                        // mode. OTG and PMP mass-storage use IsDriveReady; every other mode needs
                        // a non-zero total from GetMemorySize.
                        if (ConMode == ConnectionMode.USB_OTGConnection || ConMode == ConnectionMode.PMP_USB_MSC_Connection)
                        {
                            if (this.Plugin.DeviceHelper.IsDriveReady(DevInfo_External))
                            {
                                result = true;
                            }
                        }
                        else
                        {
                            long FreeSize = 0L, TotalSize = 0L;
                            this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref FreeSize, ref TotalSize);
                            if (TotalSize != 0) result = true;
                        }

                        if (result == true)
                        {
                            DevInfo_External = d;
                            if (d.ConnectionMode == ConnectionMode.USB_OTGConnection || d.ConnectionMode == ConnectionMode.PMP_USB_MSC_Connection)
                            {
                                ExternalMemoryDirveName = d.DisplayVolumeName + " (" + d.Drive.Remove(2) + ")";
                            }
                            else
                            {
                                ExternalMemoryDirveName = d.DisplayVolumeName;
                                // Only Mobile MSC external volumes are watched, so that
                                // DevInfo_External_OpenStateEvent can clear the slot when the
                                // device reports removal.
                                if (d.ConnectionMode == ConnectionMode.Mobile_MSC_Connection)
                                    DevInfo_External.OpenStateEvent += new EventHandler<DeviceConnectionEventArgs>(DevInfo_External_OpenStateEvent);
                            }
                        }
                        else
                        {
                            DevInfo_External = null;
                        }
                    }
                }

                DeviceType = this.Plugin.DeviceHelper.Device.Type;
                IsSupportMusicPlayList = this.Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.TESTSERVICE);
                // Only a first call, or one after DevInfo_Current was cleared, picks internal
                // before external; IsExistInternalMemory is updated only in that case.
                if (DevInfo_Current == null)
                {
                    if (DevInfo_Internal == null)
                    {
                        DevInfo_Current = DevInfo_External;
                        _addMemoryPosiotion = "out_add1";
                        IsExistInternalMemory = false;
                    }
                    else
                    {
                        DevInfo_Current = DevInfo_Internal;
                        _addMemoryPosiotion = "in";
                        IsExistInternalMemory = true;
                    }
                }

                // Same rule as the hardware-index variant: external presence and the selector show
                // only when both memories exist, and IsShowMemorySelectTool is never turned off
                // here.
                if (DevInfo_Internal != null && DevInfo_External != null)
                {
                    IsExistExternalMemory = true;
                    IsShowMemorySelectTool = true;

                }
                else
                {
                    IsExistExternalMemory = false;
                }

                Memorymenu = null;
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Handles state changes of a watched Mobile MSC external volume, acting only on
        /// DeviceRemove. The handler detaches itself, clears the slot, and queues the flag reset
        /// and a switch back to Whole on the UI dispatcher. It then refreshes the list from the
        /// calling thread. Because BeginInvoke only queues the lambda, RefreshList and the UIUpdate
        /// assignment can run before the flags change.
        /// </summary>
        private void DevInfo_External_OpenStateEvent(object sender, DeviceConnectionEventArgs e)
        {
            Action act = null;
            try
            {
                // A second event after the slot was cleared, or after disposal, is ignored.
                if (this.Plugin.IsDispose || DevInfo_External == null) return;
                if (e.ErrorCode == (DeviceConnectionErrorCode.DeviceRemove))
                {
                    DevInfo_External.OpenStateEvent -= DevInfo_External_OpenStateEvent;
                    DevInfo_External = null;
                    Application.Current.Dispatcher.BeginInvoke(act ?? (act = () =>
                    {
                        IsExistExternalMemory = false;
                        IsShowMemorySelectTool = false;
                        if (DevInfo_Internal != null)
                        {
                            // Only with internal memory left is there anything to switch to; Whole
                            // then resolves to the internal slot in ReflashData_MemType.
                            this.SetMemoryType(EMemoryType.Whole);
                        }
                    }));
                    RefreshList();
                    UIUpdate = true;
                }
                else return;
            }
            catch (Exception err)
            {
                THNRLogger.Log(err.Message);
            }
        }

        /// <summary>
        /// Override point for reacting to a memory switch; the base class just reloads the view for
        /// that type.
        /// </summary>
        protected virtual void SetMemoryType(EMemoryType type)
        {
            ReflashData_MemType(type);
        }

        /// <summary>
        /// Rebuilds the memory selection menus and refills every DevInfo_* slot and existence flag
        /// from the device center's menu items. Each source item yields two new MenuItems, one for
        /// ConnectedMemory and one for Memorymenu, both invoking MemorySelectCommand_File with the
        /// position string as parameter. Separate copies are needed because a WPF element can have
        /// only one logical parent. With bReflash false the current connection is also reselected
        /// through GetCurrentConnectionInfo; with true the caller sets it.
        /// </summary>
        protected void SetMemoryMenu(Boolean bReflash)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                // Unhooking before the menu is replaced ensures that only the current instance
                // updates _bDragAndDropContextOpened.
                if (this.Memorymenu != null)
                {
                    Memorymenu.Opened -= Memorymenu_Opened;
                    Memorymenu.Closed -= Memorymenu_Closed;
                    Memorymenu = null;
                }
                if (this.Plugin.IsDispose)
                {
                    return;
                }
                if (this.Memorymenu == null)
                {
                    Memorymenu = new ContextMenu();
                    Memorymenu.Opened += new RoutedEventHandler(Memorymenu_Opened);
                    Memorymenu.Closed += new RoutedEventHandler(Memorymenu_Closed);
                }

                ObservableCollection<System.Windows.Controls.MenuItem> connectedMenu = new ObservableCollection<System.Windows.Controls.MenuItem>();
                // Each of these items carries its connection in CommandParameter; the items are
                // only read for classification and are not added to any menu here.
                ObservableCollection<System.Windows.Controls.MenuItem> memorylist = this.Plugin.PluginHost.DeviceCenter.GetDeviceConnectionMenuItems(this.Plugin.DeviceHost.DeviceHelper.Device, this.MemorySelectCommand_File);
                // Slots are cleared and then rebuilt only from the menu items, so a memory the
                // device center does not offer ends up null.
                DevInfo_External = DevInfo_Internal = DevInfo_Internal_2 = DevInfo_Internal_3 = null;
                // GWAD connections can have up to three internal memories told apart by hardware
                // index; other modes have one internal slot, which any fixed volume fills.
                if (ConMode == ConnectionMode.GWADConnection)
                {
                    foreach (System.Windows.Controls.MenuItem item in memorylist)
                    {
                        System.Windows.Controls.MenuItem tempItem = item;
                        IDeviceConnectionInfo deviceConectionInfomation = tempItem.CommandParameter as IDeviceConnectionInfo;

                        if (deviceConectionInfomation.VolumeInfo == VolumeInfo.FixedVolume && deviceConectionInfomation.HardwareIndex == 0)
                        {
                            InternalMemoryDirveName = tempItem.Header.ToString();
                            DevInfo_Internal = deviceConectionInfomation;
                            _addMemoryPosiotion = "in";
                        }
                        else if(deviceConectionInfomation.VolumeInfo==VolumeInfo.FixedVolume && deviceConectionInfomation.HardwareIndex == 1)
                        {
                            string strValueNRPlaySwitch = deviceConectionInfomation.GetDeviceDBProperty("StorageName1");
                            InternalMemoryDirveName_2 = string.Format("{0} ({1})", deviceConectionInfomation.DisplayVolumeName,strValueNRPlaySwitch);
                            // The source item's header is rewritten to include the storage name,
                            // so both copies below also take the new header.
                            tempItem.Header = InternalMemoryDirveName_2;
                            DevInfo_Internal_2 = deviceConectionInfomation;
                            _addMemoryPosiotion = "in_2";
                            IsShowMemorySelectTool = true;
                        }
                        else if(deviceConectionInfomation.VolumeInfo==VolumeInfo.FixedVolume && deviceConectionInfomation.HardwareIndex == 2)
                        {
                            string strValueNRPlaySwitch = deviceConectionInfomation.GetDeviceDBProperty("StorageName2");
                            InternalMemoryDirveName_3 = string.Format("{0} ({1})", deviceConectionInfomation.DisplayVolumeName,strValueNRPlaySwitch);
                            tempItem.Header = InternalMemoryDirveName_3;
                            DevInfo_Internal_3 = deviceConectionInfomation;
                            _addMemoryPosiotion = "in_3";
                        }
                        else if (deviceConectionInfomation.VolumeInfo == VolumeInfo.Volume)
                        {
                            ExternalMemoryDirveName = tempItem.Header.ToString();
                            DevInfo_External = deviceConectionInfomation;
                            _addMemoryPosiotion = "out_add1";
                        }

                        // _addMemoryPosiotion is reassigned per item, so each copy's parameter is
                        // this item's position; an item that matched no branch reuses the previous
                        // item's position.
                        System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = tempItem.Header;
                        menuItem.Command = this.MemorySelectCommand_File;
                        menuItem.CommandParameter = _addMemoryPosiotion;

                        connectedMenu.Add(menuItem);


                        System.Windows.Controls.MenuItem tmp = new System.Windows.Controls.MenuItem();
                        tmp.Header = tempItem.Header;
                        tmp.Command = this.MemorySelectCommand_File;
                        tmp.CommandParameter = _addMemoryPosiotion;
                        this.Memorymenu.Items.Add(tmp);
                    }
                }
                else
                {
                    foreach (System.Windows.Controls.MenuItem item in memorylist)
                    {
                        System.Windows.Controls.MenuItem tempItem = item;
                        IDeviceConnectionInfo deviceConectionInfomation = tempItem.CommandParameter as IDeviceConnectionInfo;
                        // Without hardware-index checks the last fixed volume in the list fills
                        // DevInfo_Internal and the last removable one fills DevInfo_External.
                        if (deviceConectionInfomation.VolumeInfo == VolumeInfo.FixedVolume)
                        {
                            InternalMemoryDirveName = tempItem.Header.ToString();
                            DevInfo_Internal = deviceConectionInfomation;
                            _addMemoryPosiotion = "in";
                        }
                        else if (deviceConectionInfomation.VolumeInfo == VolumeInfo.Volume)
                        {
                            ExternalMemoryDirveName = tempItem.Header.ToString();
                            DevInfo_External = deviceConectionInfomation;
                            _addMemoryPosiotion = "out_add1";
                        }
                        System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem();
                        menuItem.Header = tempItem.Header;
                        menuItem.Command = this.MemorySelectCommand_File;
                        menuItem.CommandParameter = _addMemoryPosiotion;

                        connectedMenu.Add(menuItem);

                        System.Windows.Controls.MenuItem tmp = new System.Windows.Controls.MenuItem();
                        tmp.Header = tempItem.Header;
                        tmp.Command = this.MemorySelectCommand_File;
                        tmp.CommandParameter = _addMemoryPosiotion;
                        this.Memorymenu.Items.Add(tmp);
                    }
                }
                // Publishes the copies; after the loop _addMemoryPosiotion holds the last item's
                // position, which ReflashData_MemType overrides right after this call.
                this.ConnectedMemory = connectedMenu;

               
                // As in the discovery methods, the second and third internal flags are only ever
                // raised here, never cleared.
                if (DevInfo_Internal == null)
                {
                    IsExistInternalMemory = false;
                }
                else
                {
                    IsExistInternalMemory = true;
                    if (DevInfo_Internal_2 != null)
                    {
                        IsExistInternalMemory_2 = true;
                        IsShowMemorySelectTool = true;
                    }
                    if (DevInfo_Internal_3 != null) IsExistInternalMemory_3 = true;
                }

                // With bReflash true DevInfo_Current is left for the caller to set; it still
                // points at whatever connection it held before the slots were cleared.
                if (!bReflash)
                {
                    DevInfo_Current = GetCurrentConnectionInfo();
                }
                // External presence and the selector show only when internal and external memory
                // both exist.
                if (DevInfo_Internal != null && DevInfo_External != null)
                {
                    IsExistExternalMemory = true;
                    IsShowMemorySelectTool = true;
                }
                else
                {
                    IsExistExternalMemory = false;
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Selects the PMP mass-storage connection for ringtone listing, making it current and
        /// adopting its connection mode. With several such connections the last one wins; with
        /// none, the ringtone slot keeps its earlier value, and tmListLoad keeps waiting while it
        /// is null.
        /// </summary>
        private void GetDeviceInformationForRingtone()
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                foreach (IDeviceConnectionInfo d in this.Plugin.DeviceHost.DeviceHelper.Device.DeviceConnectionList)
                {
                    if (d.ConnectionMode == ConnectionMode.PMP_USB_MSC_Connection)
                    {
                        DevInfo_Ringtone = d;
                        DevInfo_Current = DevInfo_Ringtone;
                        ConMode = d.ConnectionMode;
                    }
                }
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        #region Context Menu Opened Callback
        /// <summary>
        /// _bDragAndDropContextOpened is true only between this menu's Opened and Closed events.
        /// </summary>
        private void Memorymenu_Opened(object sender, RoutedEventArgs e)
        {
            _bDragAndDropContextOpened = true;
        }

        private void Memorymenu_Closed(object sender, RoutedEventArgs e)
        {
            _bDragAndDropContextOpened = false;
        }
        #endregion
        /// <summary>
        /// Starts or restarts the polling timer that waits for the memories to become ready and
        /// then lists their files. The timer fires at once and then every 5000 ms on a thread-pool
        /// thread until its callback disposes it. GWAD connections poll with tmListLoadWM and no
        /// state; other modes use tmListLoad, passing "Refresh" when IsRefresh is true and an empty
        /// string otherwise.
        /// </summary>
        private void ReLoadListData(bool IsRefresh)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                ShowLoadingAnimation = true;
                // Stops further ticks of a previous polling loop before the new one starts.
                if(_timerListLoad!=null)_timerListLoad.Dispose();
                string IsRe = string.Empty;
                if (IsRefresh) IsRe = "Refresh";
                if (ConMode == ConnectionMode.GWADConnection)
                    _timerListLoad = new Timer(new TimerCallback(tmListLoadWM), null, 0, 5000);
                else _timerListLoad = new Timer(new TimerCallback(tmListLoad), IsRe, 0, 5000);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }
        /// <summary>
        /// Same polling start as ReLoadListData, but the loading animation is shown by the device
        /// host rather than by this view model.
        /// </summary>
        private void ReLoadListDataRoot(bool IsRefresh)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                this.Plugin.DeviceHost.ShowLoadingAnimationofDevicePlugin(true);
                if (_timerListLoad != null) _timerListLoad.Dispose();
                string IsRe = string.Empty;
                if (IsRefresh) IsRe = "Refresh";
                if (ConMode == ConnectionMode.GWADConnection)
                    _timerListLoad = new Timer(new TimerCallback(tmListLoadWM), null, 0, 5000);
                else _timerListLoad = new Timer(new TimerCallback(tmListLoad), IsRe, 0,5000);
            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }

        /// <summary>
        /// Requests music playlists only when the contents type is Camera and the device supports
        /// the tested service. The existing playlist collections are cleared and both flags raised
        /// before the asynchronous request, whose results arrive in PlayListProcCallBack.
        /// </summary>
        protected void ListPlayList()
        {
            if (this.Plugin.IsDispose) return;
            
            if (MyContentsType == EContentsType.Camera&&this.Plugin.DeviceHelper.CheckSupportApp(DeviceServiceEnum.TESTSERVICE))
            {
                if (PlaylistList != null) PlaylistList.Clear();
                if(PlaylistItemMgr!=null)PlaylistItemMgr.Clear();
                _playListFlag = true;
                _listPlayList = true;
                this.Plugin.DeviceHelper.ListPlaylist(EContentsType.Music, new ExecCallback(PlayListProcCallBack));
            }
            
        }
        /// <summary>
        /// Timer callback for GWAD connections. Each tick reads the memory sizes; once every slot
        /// checked reports a positive total, the timer is disposed and ListAllFiles is queued on
        /// the UI thread for each memory. A total of -1 stops polling without listing, and any
        /// other non-positive value waits for the next tick. Example: internal 0 and external
        /// positive keeps polling; both positive stops the timer and lists.
        /// </summary>
        private void tmListLoadWM(Object obj)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                if (DevInfo_Internal != null && DevInfo_External != null)
                {
                    this.Plugin.DeviceHelper.GetMemorySize(DevInfo_Internal, ref _inFreeSzie, ref _inTotalSize);
                    this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref _exFreeSzie, ref _exTotalSize);

                    if (_inTotalSize > 0 && _exTotalSize > 0)
                    {
                        _timerListLoad.Dispose();
                    }
                    else
                    {
                        if (_inTotalSize == -1 || _exTotalSize == -1)
                        { 
                            _timerListLoad.Dispose();
                            return;
                        }
                        else
                            return;
                    }

                    // Reset here on the timer thread; the dispatched block raises it once per
                    // ListAllFiles request, so internal, internal_2 and external give 3.
                    _listCount = 0;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress));
                        _listCount++;
                        if (DevInfo_Internal_2 != null)
                        {
                            this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_2, MyContentsType, new ExecCallback(Callback_ListProgress));
                            _listCount++;
                        }
                        if (DevInfo_Internal_3 != null)
                        {
                            this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_3,MyContentsType,new ExecCallback(Callback_ListProgress));
                            _listCount++;
                        }
                        this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress));
                        _listCount++;
                    }));
                }
                else if (DevInfo_Internal != null)
                {
                    // Internal-only devices wait on the internal total alone, then list every
                    // internal slot that is filled.
                    this.Plugin.DeviceHelper.GetMemorySize(DevInfo_Internal, ref _inFreeSzie, ref _inTotalSize);

                    if (_inTotalSize > 0)
                    {
                        _timerListLoad.Dispose();
                    }
                    else if (_inTotalSize == -1)
                    {
                        _timerListLoad.Dispose();
                        return;
                    }
                    else
                        return;

                    _listCount = 0;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress));
                        _listCount++;
                        if (DevInfo_Internal_2 != null) 
                        {
                            this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_2, MyContentsType, new ExecCallback(Callback_ListProgress));
                            _listCount++;
                        }
                        if (DevInfo_Internal_3 != null) 
                        {
                            this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_3,MyContentsType,new ExecCallback(Callback_ListProgress));
                            _listCount++;
                        }
                    }));
                }
                else if (DevInfo_External != null)
                {
                    // External-only devices wait on the external total and issue one request.
                    this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref _exFreeSzie, ref _exTotalSize);

                    if (_exTotalSize > 0)
                    {
                        _timerListLoad.Dispose();
                    }
                    else if (_exTotalSize == -1)
                    {
                        _timerListLoad.Dispose();
                        return;
                    }
                    else
                        return;

                    _listCount = 0;
                    Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress));
                        _listCount++;
                    }));
                }
                else
                {
                    // With no memory at all, the listing is marked finished at once and the
                    // loading animation is hidden.
                    SetStatusOfListed();
                    ShowLoadingAnimation = false;
                }
            }
            catch (Exception ex)
            {
                THNRLogger.Log("tmListLoadWM Exception - " + ex.Message);
            }
        }
        /// <summary>
        /// Timer callback for non-GWAD connections. Ringtone previews wait until DevInfo_Ringtone
        /// is set, then list it. Otherwise readiness depends on ConMode: modem mode waits for the
        /// host's IsModemListing flag, PMP and OTG mass-storage wait for IsDriveReady, and other
        /// modes use the memory-size rule of tmListLoadWM. The state "Refresh" makes the internal
        /// and external requests pass false as ListAllFiles' extra argument.
        /// </summary>
        private void tmListLoad(Object obj)
        {
            try
            {
                if (this.Plugin.IsDispose) return;
                if (MyContentsType == EContentsType.RingtonePreviewBuiltinSound)
                {
                    // Until a ringtone connection has been found, each tick does nothing and the
                    // timer keeps running.
                    if (DevInfo_Ringtone != null)
                    {
                        _timerListLoad.Dispose();
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            IsListed = true;
                            this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Ringtone, MyContentsType, new ExecCallback(Callback_ListProgress));
                        }));
                    }
                }
                else
                {
                    // State set by ReLoadListData; only the exact string "Refresh" changes the
                    // requests, and an empty string uses the default calls.
                    String IsRe = obj as String;

                    // With both memories present, only the internal and external slots are listed;
                    // internal_2 and internal_3 are requested only in the internal-only branch
                    // below.
                    if (DevInfo_Internal != null && DevInfo_External != null)
                    {
                        if (ConMode == ConnectionMode.Modem_Mode)
                        {
                            // While the host's flag is false the tick returns and polling retries
                            // 5 s later.
                            if (this.Plugin.DeviceHost.IsModemListing)
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else if (ConMode == ConnectionMode.PMP_USB_MSC_Connection || ConMode == ConnectionMode.USB_OTGConnection)
                        {
                            if (this.Plugin.DeviceHelper.IsDriveReady(DevInfo_Internal)
                                && this.Plugin.DeviceHelper.IsDriveReady(DevInfo_External))
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else
                        {
                            this.Plugin.DeviceHelper.GetMemorySize(DevInfo_Internal, ref _inFreeSzie, ref _inTotalSize);
                            this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref _exFreeSzie, ref _exTotalSize);

                            if (_inTotalSize > 0 && _exTotalSize > 0)
                            {
                                _timerListLoad.Dispose();
                            }
                            else
                            {
                                // -1 from either memory ends polling without a listing; zero waits
                                // for the next tick.
                                if (_inTotalSize == -1 || _exTotalSize == -1)
                                {
                                    _timerListLoad.Dispose();
                                    return;
                                }
                                else
                                    return;
                            }
                        }

                        // Reset before dispatch; after the queued block runs it equals 2, one per
                        // request.
                        _listCount = 0;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (IsRe != null && IsRe.Equals("Refresh"))
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress), false);
                                _listCount++;
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress), false);
                                _listCount++;
                            }
                            else
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress));
                                _listCount++;
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress));
                                _listCount++;
                            }
                            
                        }));
                    }
                    else if (DevInfo_Internal != null)
                    {
                        if (ConMode == ConnectionMode.Modem_Mode)
                        {
                            if (this.Plugin.DeviceHost.IsModemListing)
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else if (ConMode == ConnectionMode.PMP_USB_MSC_Connection || ConMode == ConnectionMode.USB_OTGConnection)
                        {
                            if (this.Plugin.DeviceHelper.IsDriveReady(DevInfo_Internal))
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else
                        {
                            this.Plugin.DeviceHelper.GetMemorySize(DevInfo_Internal, ref _inFreeSzie, ref _inTotalSize);

                            if (_inTotalSize > 0)
                            {
                                _timerListLoad.Dispose();
                            }
                            else
                            {
                                if (_inTotalSize == -1)
                                {
                                    _timerListLoad.Dispose();
                                    return;
                                }
                                else
                                    return;
                            }
                        }

                        _listCount = 0;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            // Only the primary internal request uses Refresh; the extra internal
                            // slots always use the default call.
                            if (IsRe != null && IsRe.Equals("Refresh"))
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress), false);
                            }
                            else
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal, MyContentsType, new ExecCallback(Callback_ListProgress));
                            }
                            
                            _listCount++;
                            if (DevInfo_Internal_2 != null)
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_2, MyContentsType, new ExecCallback(Callback_ListProgress));
                                _listCount++;
                            }
                            if (DevInfo_Internal_3 != null)
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_Internal_3,MyContentsType,new ExecCallback(Callback_ListProgress));
                                _listCount++;
                            }
                           
                        }));
                    }
                    else if (DevInfo_External != null)
                    {

                        if (ConMode == ConnectionMode.Modem_Mode)
                        {
                            if (this.Plugin.DeviceHost.IsModemListing)
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else if (ConMode == ConnectionMode.PMP_USB_MSC_Connection || ConMode == ConnectionMode.USB_OTGConnection)
                        {
                            if (this.Plugin.DeviceHelper.IsDriveReady(DevInfo_External))
                                _timerListLoad.Dispose();
                            else
                                return;
                        }
                        else
                        {
                            this.Plugin.DeviceHelper.GetMemorySize(DevInfo_External, ref _exFreeSzie, ref _exTotalSize);

                            if (_exTotalSize > 0)
                            {
                                _timerListLoad.Dispose();
                            }
                            else
                            {
                                if (_exTotalSize == -1)
                                {
                                    _timerListLoad.Dispose();
                                    return;
                                }
                                else
                                    return;
                            }
                        }
                        // External-only devices issue a single request, so the count ends at 1.
                        _listCount = 0;
                        Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                        {
                            if (IsRe != null && IsRe.Equals("Refresh"))
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress),false);
                                _listCount++;
                            }
                            else
                            {
                                this.Plugin.DeviceHelper.ListAllFiles(DevInfo_External, MyContentsType, new ExecCallback(Callback_ListProgress));
                                _listCount++;
                            }
                        }));
                    }
                    else
                    {
                        // With no memory found, completion is reported at once and the loading
                        // animation is hidden.
                        SetStatusOfListed();
                        ShowLoadingAnimation = false;
                    }
                }

            }
            catch (Exception e)
            {
                THNRLogger.Log(e.Message);
            }
        }


        /// <summary>
        /// Data의 유무와 상관없이 MainUI에 있는 LoadingAnimation을 Off해 주어라.
        /// </summary>
        private void SetStatusOfListed()
        {
            if (this.Plugin.IsDispose) return;
            // A listing started from the device root reports completion to the host; otherwise the
            // view model's own IsListed flag is raised.
            if (this.Plugin.DeviceHost.IsListingFromRoot)
                this.Plugin.DeviceHost.SetListedStatusofDevicePlugin();
            else
                IsListed = true;
        }
        #endregion
    }
}
