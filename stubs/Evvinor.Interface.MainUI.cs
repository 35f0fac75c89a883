// Stand-in for the host program's interfaces Evvinor.Interface.MainUI: the progress tasks, dialogs,
// tree items and drag-and-drop helper of the main window. Plain: properties hold what is set.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using Evvinor.Common.Util;
using Evvinor.Interface.Framework;
using Evvinor.Interface.Multimedia;
using GongSolutions.Wpf.DragDrop;

namespace Evvinor.Interface.MainUI
{
    /// <summary>
    /// A view model whose loading animation the host shows.
    /// </summary>
    public interface IShowLoadingAnimation
    {
    }

    /// <summary>
    /// A view model that shows the properties of its items.
    /// </summary>
    public interface IViewProperties
    {
    }

    /// <summary>
    /// A view model that opens its items in Windows Explorer.
    /// </summary>
    public interface IViewInWindowsExplorer
    {
    }

    /// <summary>
    /// A drag source whose files are saved to the PC when the drop lands outside the program; also
    /// the data format key of it.
    /// </summary>
    public interface IDropCallBackObject
    {
        /// <summary>
        /// Called with the PC files that DoDrop saved.
        /// </summary>
        Action<IEnumerable<string>> FileRegisterCallback { get; set; }

        /// <summary>
        /// Saves the dragged files to the PC.
        /// </summary>
        bool DoDrop();
    }

    /// <summary>
    /// A drag source of device files; also the data format key that marks a drag from a device.
    /// </summary>
    public interface IDragInfoObject
    {
        /// <summary>
        /// Puts this source into the data as the drag of a whole playlist.
        /// </summary>
        void SetDropSource(DataObject dobj, PlaylistProperty property);
    }

    /// <summary>
    /// A task shown in the host's progress list.
    /// </summary>
    public interface ITaskProvider
    {
        int Min { get; set; }
        int Max { get; set; }
        int Current { get; set; }
        bool IsShowValue { get; set; }
        bool IsShowAbortButton { get; set; }
        string UnitFormat { get; set; }
        string Title { get; set; }
        event Action<ITaskProvider> Aborted;
        void Complete();
        void Abort();
    }

    /// <summary>
    /// A task with its progress; Abort raises Aborted, Complete sets Current to Max.
    /// </summary>
    public class TaskProvider : ITaskProvider
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public int Current { get; set; }
        public bool IsShowValue { get; set; }
        public bool IsShowAbortButton { get; set; }
        public string UnitFormat { get; set; }
        public string Title { get; set; }

        public event Action<ITaskProvider> Aborted;

        public void Complete()
        {
            Current = Max;
        }

        public void Abort()
        {
            if (Aborted != null)
            {
                Aborted(this);
            }
        }
    }

    public interface IOpenFolderDialog
    {
        string SelectedPath { get; set; }
        bool ShowNewButton { get; set; }
        bool ShowDialog();
    }

    public interface IPluginTreeItem
    {
        object DataContext { get; set; }
        bool IsInEditMode { get; set; }
    }

    public interface IDragDropHelper
    {
        void OnFileDragOver(DropInfo dropInfo, FileFormatManager fileFormatManager);
        void OnFileDragOver(DropInfo dropInfo, FileFormatManager fileFormatManager, EContentsType contentsType);
        void OnStarPlaylistDrag<T>(DragInfo dragInfo, PlaylistProperty playlist, IEnumerable items, Func<object, string> getPath, Func<T, byte[]> getThumbnail, Action<DataObject, object> afterDrop);
        void OnStarFileDrag<T>(DragInfo dragInfo, IList items, Func<T, string> getPath, Func<T, byte[]> getThumbnail, Action<DataObject> setDropSource);
        DragFromType? GetDropSourceType(DropInfo dropInfo);
        void CheckIsOnDraggableControl(FrameworkElement element);
        void CheckPointIsInSelecteItems(FrameworkElement element, IList selectedItems);
    }

    /// <summary>
    /// The host's drag-and-drop helper: accepts dropped media files and drags files out with the
    /// system's drag and drop. A drag released off the program's drop targets takes no system
    /// drop; released outside the program's windows, a file drag has its source save the files to
    /// the PC.
    /// </summary>
    public class DragDropHelper : IDragDropHelper
    {
        [StructLayout(LayoutKind.Sequential)]
        private struct ScreenPoint
        {
            public int X;
            public int Y;
        }

        [DllImport("user32.dll")]
        private static extern bool GetCursorPos(out ScreenPoint point);

        [DllImport("user32.dll")]
        private static extern IntPtr WindowFromPoint(ScreenPoint point);

        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr window, uint flags);

        /// <summary>
        /// Whether the pointer is over a window of this program (a WPF window of this process).
        /// </summary>
        private static bool IsOverProgram()
        {
            const uint RootWindow = 2;
            ScreenPoint point;
            return GetCursorPos(out point) && HwndSource.FromHwnd(GetAncestor(WindowFromPoint(point), RootWindow)) != null;
        }

        private static IEnumerable<string> DroppedFiles(DropInfo dropInfo)
        {
            IDataObject data = dropInfo.Data as IDataObject;
            if (data == null || !data.GetDataPresent(DataFormats.FileDrop))
            {
                return Enumerable.Empty<string>();
            }
            return (string[])data.GetData(DataFormats.FileDrop) ?? Enumerable.Empty<string>();
        }

        /// <summary>
        /// Copy where a dropped file is media or a folder (a move where Shift is held and the
        /// source allows it), None otherwise.
        /// </summary>
        public void OnFileDragOver(DropInfo dropInfo, FileFormatManager fileFormatManager)
        {
            bool any = DroppedFiles(dropInfo).Any(f => fileFormatManager.RetrieveFileMediaType(f) != EMediaType.None || System.IO.Directory.Exists(f));
            bool move = (dropInfo.KeyStates & DragDropKeyStates.ShiftKey) != 0 && (dropInfo.AllowedEffects & DragDropEffects.Move) != 0;
            dropInfo.Effects = !any ? DragDropEffects.None : move ? DragDropEffects.Move : DragDropEffects.Copy;
        }

        public void OnFileDragOver(DropInfo dropInfo, FileFormatManager fileFormatManager, EContentsType contentsType)
        {
            OnFileDragOver(dropInfo, fileFormatManager);
        }

        private static DataObject FileData(IEnumerable<string> paths)
        {
            StringCollection files = new StringCollection();
            files.AddRange(paths.Where(p => !string.IsNullOrEmpty(p)).ToArray());
            DataObject data = new DataObject();
            data.SetFileDropList(files);
            return data;
        }

        /// <summary>
        /// Runs the system's drag; a release off the program's drop targets cancels it. Returns
        /// whether the drag was released outside the program's windows.
        /// </summary>
        private static bool DoDragDrop(DragInfo dragInfo, DataObject data, DragDropEffects allowed)
        {
            bool releasedOutside = false;
            QueryContinueDragEventHandler query = (sender, e) =>
            {
                if (e.EscapePressed)
                {
                    e.Action = DragAction.Cancel;
                }
                else if ((e.KeyStates & DragDropKeyStates.LeftMouseButton) != 0)
                {
                    e.Action = DragAction.Continue;
                }
                else
                {
                    bool overDropTarget = GongSolutions.Wpf.DragDrop.DragDrop.IsOverDropTarget;
                    releasedOutside = !overDropTarget && !IsOverProgram();
                    e.Action = overDropTarget ? DragAction.Drop : DragAction.Cancel;
                }
                e.Handled = true;
            };
            dragInfo.VisualSource.QueryContinueDrag += query;
            try
            {
                dragInfo.Effects = System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, data, allowed);
            }
            finally
            {
                dragInfo.VisualSource.QueryContinueDrag -= query;
            }
            return releasedOutside;
        }

        /// <summary>
        /// Drags a playlist's files; the view model of the view where the drag began puts itself
        /// into the data as a playlist drag. A move runs afterDrop.
        /// </summary>
        public void OnStarPlaylistDrag<T>(DragInfo dragInfo, PlaylistProperty playlist, IEnumerable items, Func<object, string> getPath, Func<T, byte[]> getThumbnail, Action<DataObject, object> afterDrop)
        {
            DataObject data = FileData(items.Cast<object>().Select(getPath));
            data.SetData(typeof(PlaylistProperty), playlist);
            for (DependencyObject element = dragInfo.VisualSource; element != null; element = VisualTreeHelper.GetParent(element))
            {
                FrameworkElement view = element as FrameworkElement;
                if (view != null && view.DataContext is IDragInfoObject)
                {
                    ((IDragInfoObject)view.DataContext).SetDropSource(data, playlist);
                    break;
                }
            }
            DoDragDrop(dragInfo, data, DragDropEffects.Copy | DragDropEffects.Move);
            if (dragInfo.Effects == DragDropEffects.Move)
            {
                afterDrop(data, playlist);
            }
        }

        /// <summary>
        /// Drags files; where the drag is released outside the program's windows, the source in the
        /// data saves them to the PC, and the host logs what it saved.
        /// </summary>
        public void OnStarFileDrag<T>(DragInfo dragInfo, IList items, Func<T, string> getPath, Func<T, byte[]> getThumbnail, Action<DataObject> setDropSource)
        {
            DataObject data = FileData(items.OfType<T>().Select(getPath));
            setDropSource(data);
            IDropCallBackObject source = data.GetData(typeof(IDropCallBackObject)) as IDropCallBackObject;
            if (source != null)
            {
                source.FileRegisterCallback = files => THNRLogger.Log("Saved to the PC: " + string.Join(", ", files));
            }
            if (DoDragDrop(dragInfo, data, DragDropEffects.Copy) && source != null)
            {
                source.DoDrop();
            }
        }

        /// <summary>
        /// Device where the dragged data carries a device drag source, null otherwise.
        /// </summary>
        public DragFromType? GetDropSourceType(DropInfo dropInfo)
        {
            IDataObject data = dropInfo.Data as IDataObject;
            if (data != null && data.GetDataPresent(typeof(IDragInfoObject)))
            {
                return DragFromType.Device;
            }
            return null;
        }

        /// <summary>
        /// The host notes whether a press was on a draggable item; the stand-in drag-and-drop
        /// library tells that itself when the drag starts.
        /// </summary>
        public void CheckIsOnDraggableControl(FrameworkElement element)
        {
        }

        /// <summary>
        /// The host notes whether a press was on a selected item; the stand-in notes nothing.
        /// </summary>
        public void CheckPointIsInSelecteItems(FrameworkElement element, IList selectedItems)
        {
        }
    }
}
