// Stand-in for a changed fork of the GongSolutions.Wpf.DragDrop library, which no registry serves.
// The library implements its old shape: a drop target gets DragOver(DropInfo) and Drop(DropInfo),
// a drag source StartDrag(DragInfo). The attached properties that a view sets hook an element's
// WPF drag events and mouse moves to those handlers. Only what the library and its views use is
// here.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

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
        /// <summary>
        /// The drag, where it began in this program; null for a drag from another program.
        /// </summary>
        public DragInfo DragInfo { get; set; }
        public UIElement VisualTarget { get; set; }
        public object ActualDropTarget { get; set; }
        public DragDropEffects Effects { get; set; }
        /// <summary>
        /// The effects that the drag source allows.
        /// </summary>
        public DragDropEffects AllowedEffects { get; set; }
        /// <summary>
        /// The keys and mouse buttons held down.
        /// </summary>
        public DragDropKeyStates KeyStates { get; set; }
    }

    /// <summary>
    /// The attached properties that make an element a drop target or a drag source of a handler.
    /// </summary>
    public static class DragDrop
    {
        private static UIElement _pressedSource;
        private static Point _pressedAt;
        private static DragInfo _currentDrag;
        private static DragDropEffects _lastEffects;

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, IsDragSourceChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        /// <summary>
        /// Whether the pointer is over a drop target of this program that answered the drag.
        /// </summary>
        public static bool IsOverDropTarget { get; private set; }

        public static void SetIsDropTarget(UIElement element, bool value)
        {
            element.SetValue(IsDropTargetProperty, value);
        }

        public static IDropTarget GetDropHandler(UIElement element)
        {
            return (IDropTarget)element.GetValue(DropHandlerProperty);
        }

        public static void SetDropHandler(UIElement element, IDropTarget value)
        {
            element.SetValue(DropHandlerProperty, value);
        }

        public static void SetIsDragSource(UIElement element, bool value)
        {
            element.SetValue(IsDragSourceProperty, value);
        }

        public static IDragSource GetDragHandler(UIElement element)
        {
            return (IDragSource)element.GetValue(DragHandlerProperty);
        }

        public static void SetDragHandler(UIElement element, IDragSource value)
        {
            element.SetValue(DragHandlerProperty, value);
        }

        private static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.AllowDrop = (bool)e.NewValue;
            element.DragEnter -= OnDragOver;
            element.DragOver -= OnDragOver;
            element.DragLeave -= OnDragLeave;
            element.Drop -= OnDrop;
            if ((bool)e.NewValue)
            {
                element.DragEnter += OnDragOver;
                element.DragOver += OnDragOver;
                element.DragLeave += OnDragLeave;
                element.Drop += OnDrop;
            }
        }

        private static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= OnMouseDown;
            element.PreviewMouseMove -= OnMouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += OnMouseDown;
                element.PreviewMouseMove += OnMouseMove;
            }
        }

        private static DropInfo CreateDropInfo(object sender, DragEventArgs e)
        {
            UIElement target = (UIElement)sender;
            return new DropInfo
            {
                Data = e.Data,
                DragInfo = _currentDrag,
                VisualTarget = target,
                ActualDropTarget = target,
                AllowedEffects = e.AllowedEffects,
                KeyStates = e.KeyStates
            };
        }

        /// <summary>
        /// Hands the drag to the target's handler and its answer back to WPF.
        /// </summary>
        private static void OnDragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            if (handler == null)
            {
                return;
            }
            DropInfo dropInfo = CreateDropInfo(sender, e);
            handler.DragOver(dropInfo);
            e.Effects = _lastEffects = dropInfo.Effects;
            IsOverDropTarget = true;
            e.Handled = true;
        }

        private static void OnDragLeave(object sender, DragEventArgs e)
        {
            IsOverDropTarget = false;
        }

        /// <summary>
        /// Hands the drop, with the effect that the target last answered, to the target's handler.
        /// </summary>
        private static void OnDrop(object sender, DragEventArgs e)
        {
            IDropTarget handler = GetDropHandler((UIElement)sender);
            IsOverDropTarget = false;
            if (handler == null)
            {
                return;
            }
            DropInfo dropInfo = CreateDropInfo(sender, e);
            dropInfo.Effects = _lastEffects;
            handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        /// <summary>
        /// Notes a press from which a drag may start: on a list, only a press on one of its items
        /// (not on its scroll bar or a column header).
        /// </summary>
        private static void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
            ItemsControl items = sender as ItemsControl;
            DependencyObject pressed = e.OriginalSource as DependencyObject;
            if (items != null && (pressed == null || ItemsControl.ContainerFromElement(items, pressed) == null))
            {
                _pressedSource = null;
                return;
            }
            _pressedSource = (UIElement)sender;
            _pressedAt = e.GetPosition(_pressedSource);
        }

        /// <summary>
        /// Starts a drag at the source's handler once the pressed mouse has moved past the system's
        /// drag distance.
        /// </summary>
        private static void OnMouseMove(object sender, MouseEventArgs e)
        {
            UIElement source = (UIElement)sender;
            if (source != _pressedSource || e.LeftButton != MouseButtonState.Pressed || _currentDrag != null)
            {
                return;
            }
            Vector moved = e.GetPosition(source) - _pressedAt;
            IDragSource handler = GetDragHandler(source);
            if (handler == null || (Math.Abs(moved.X) < SystemParameters.MinimumHorizontalDragDistance && Math.Abs(moved.Y) < SystemParameters.MinimumVerticalDragDistance))
            {
                return;
            }
            _pressedSource = null;
            _currentDrag = new DragInfo { VisualSource = source };
            try
            {
                handler.StartDrag(_currentDrag);
            }
            finally
            {
                _currentDrag = null;
            }
        }
    }

    /// <summary>
    /// A format of dragged data.
    /// </summary>
    public class DataFormat
    {
    }

    public static class MultiDataObjectFormat
    {
        public static readonly DataFormat FileListDataFormat = new DataFormat();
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
