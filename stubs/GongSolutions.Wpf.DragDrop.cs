// Stand-in for a changed fork of the GongSolutions.Wpf.DragDrop library, which no registry serves.
// The library implements its old shape: a drop target gets DragOver(DropInfo) and Drop(DropInfo),
// a drag source StartDrag(DragInfo). Only what the library reads and sets is here.
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(DropInfo dropInfo);
        void Drop(DropInfo dropInfo);
    }

    public interface IDragSource
    {
        void StartDrag(DragInfo dragInfo);
    }

    /// <summary>
    /// A drag under way: where it started and what it does.
    /// </summary>
    public class DragInfo
    {
        public UIElement VisualSource { get; set; }
        public DragDropEffects Effects { get; set; }
        /// <summary>
        /// The name of the device the dragged files come from.
        /// </summary>
        public string DeviceName { get; set; }
    }

    /// <summary>
    /// A drag over, or dropped on, a target: its data, the drag, the target and the effect allowed.
    /// </summary>
    public class DropInfo
    {
        public object Data { get; set; }
        public DragInfo DragInfo { get; set; }
        public UIElement VisualTarget { get; set; }
        public object ActualDropTarget { get; set; }
        public DragDropEffects Effects { get; set; }
    }

    /// <summary>
    /// A named format of dragged data.
    /// </summary>
    public class DataFormat
    {
        public DataFormat(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public static class MultiDataObjectFormat
    {
        public static readonly DataFormat FileListDataFormat = new DataFormat(DataFormats.FileDrop);
    }

    public static class DragDropOptions
    {
        /// <summary>
        /// Whether a drop target checks the contents type of the dragged files; its name is also
        /// the data format under which a drag carries that choice.
        /// </summary>
        public static readonly DependencyProperty IsCheckContentsType =
            DependencyProperty.RegisterAttached("IsCheckContentsType", typeof(bool), typeof(DragDropOptions), new PropertyMetadata(true));
    }
}
