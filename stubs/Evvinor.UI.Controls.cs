// Stand-in for the framework library Evvinor.UI.Controls: the list view of the media screens and the
// text block that edits in place (its edit mode and the event data of a changed text).
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.UI.Controls
{
    /// <summary>
    /// The list view of the media screens, from which several items can be dragged at once.
    /// </summary>
    public class MultiDragListView : ListView
    {
    }

    /// <summary>
    /// A text block that turns into a text box while it is in edit mode.
    /// </summary>
    public class EditableTextBlock : Control
    {
        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false));

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }
    }

    /// <summary>
    /// The old and the new text of an EditableTextBlock whose edit ended.
    /// </summary>
    public class EditableTextChangedEventArgs : RoutedEventArgs
    {
        public string OldValue { get; set; }
        public string NewValue { get; set; }
    }
}
