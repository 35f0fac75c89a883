// Stand-in for the framework library Evvinor.UI.Controls: the list view of the media screens and the
// text block that edits in place (its edit mode and the event data of a changed text).
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Evvinor.UI.Controls
{
    /// <summary>
    /// The list view of the media screens, from which several items can be dragged at once.
    /// </summary>
    public class MultiDragListView : ListView
    {
    }

    /// <summary>
    /// A text block that turns into a text box while it is in edit mode. An edit ends with Enter
    /// or when the box loses the focus (Escape keeps the old text); where it ends with another
    /// text, the block keeps the new text and runs its Command with an
    /// EditableTextChangedEventArgs.
    /// </summary>
    public class EditableTextBlock : ContentControl
    {
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(EditableTextBlock), new PropertyMetadata(null));

        public static readonly DependencyProperty IsInEditModeProperty =
            DependencyProperty.Register("IsInEditMode", typeof(bool), typeof(EditableTextBlock), new PropertyMetadata(false, IsInEditModeChanged));

        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(ICommand), typeof(EditableTextBlock), new PropertyMetadata(null));

        private readonly TextBlock _textBlock = new TextBlock();
        private readonly TextBox _textBox = new TextBox();

        public EditableTextBlock()
        {
            _textBlock.SetBinding(TextBlock.TextProperty, new Binding("Text") { Source = this });
            _textBox.LostKeyboardFocus += (sender, e) => EndEdit();
            _textBox.KeyDown += (sender, e) =>
            {
                if (e.Key == Key.Escape)
                {
                    _textBox.Text = Text;
                }
                if (e.Key == Key.Enter || e.Key == Key.Escape)
                {
                    EndEdit();
                }
            };
            Content = _textBlock;
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool)GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        private static void IsInEditModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            EditableTextBlock block = (EditableTextBlock)d;
            if ((bool)e.NewValue)
            {
                block._textBox.Text = block.Text;
                block.Content = block._textBox;
                block.Dispatcher.BeginInvoke(DispatcherPriority.Input, new System.Action(() =>
                {
                    block._textBox.Focus();
                    block._textBox.SelectAll();
                }));
            }
            else
            {
                block.Content = block._textBlock;
            }
        }

        private void EndEdit()
        {
            if (!IsInEditMode)
            {
                return;
            }
            string oldValue = Text;
            string newValue = _textBox.Text;
            SetCurrentValue(IsInEditModeProperty, false);
            if (newValue == oldValue)
            {
                return;
            }
            SetCurrentValue(TextProperty, newValue);
            EditableTextChangedEventArgs args = new EditableTextChangedEventArgs { Source = this, OldValue = oldValue, NewValue = newValue };
            if (Command != null && Command.CanExecute(args))
            {
                Command.Execute(args);
            }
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
