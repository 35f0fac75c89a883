// Stand-in for the framework library Evvinor.UI.Dialogs: the popup frame that shows the library's
// dialogs in a modal window, and the message box. It does the plain work of each member.
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace Evvinor.UI.Dialogs
{
    public delegate void Close();

    public delegate void SetTitle(string title);

    /// <summary>
    /// A dialog control that closes its own frame and reports its result.
    /// </summary>
    public interface IPopupFrame
    {
        event Close Closed;
        event SetTitle TitleChange;
        bool DialogResult { get; set; }
        void Close();
        void SetTitle(string title);
    }

    /// <summary>
    /// Shows a dialog control in a modal window.
    /// </summary>
    public static class EvvinorPopupFrame
    {
        private static Window _openWindow;

        /// <summary>
        /// Shows the control in a modal window owned by the given window, with the given title, until
        /// it closes; returns the control's DialogResult (a bool property of that name), false where
        /// it has none.
        /// </summary>
        public static bool Show(Window owner, UserControl control, string title)
        {
            Window window = new Window();
            window.Title = title;
            window.Content = control;
            window.SizeToContent = SizeToContent.WidthAndHeight;
            window.ResizeMode = ResizeMode.NoResize;
            if (owner != null && owner != window && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }

            IPopupFrame frame = control as IPopupFrame;
            Dialogs.Close closeHandler = window.Close;
            SetTitle titleHandler = newTitle => window.Title = newTitle;
            if (frame != null)
            {
                frame.Closed += closeHandler;
                frame.TitleChange += titleHandler;
            }

            Window previous = _openWindow;
            _openWindow = window;
            try
            {
                window.ShowDialog();
            }
            finally
            {
                _openWindow = previous;
                window.Content = null;
                if (frame != null)
                {
                    frame.Closed -= closeHandler;
                    frame.TitleChange -= titleHandler;
                }
            }
            PropertyInfo dialogResult = control.GetType().GetProperty("DialogResult", typeof(bool));
            return dialogResult != null && (bool)dialogResult.GetValue(control, null);
        }

        /// <summary>
        /// Shows a message with an OK button.
        /// </summary>
        public static void ShowOk(Window owner, string message, string title, bool isWarning)
        {
            MessageBoxImage image = isWarning ? MessageBoxImage.Warning : MessageBoxImage.Information;
            if (owner != null && owner.IsVisible)
            {
                MessageBox.Show(owner, message, title, MessageBoxButton.OK, image);
            }
            else
            {
                MessageBox.Show(message, title, MessageBoxButton.OK, image);
            }
        }

        /// <summary>
        /// Closes the popup that is open now, if any.
        /// </summary>
        public static void Close()
        {
            if (_openWindow != null)
            {
                _openWindow.Close();
            }
        }
    }

    /// <summary>
    /// The program's message box; hands on to the system message box.
    /// </summary>
    public class EvvinorMessageBox
    {
        public static MessageBoxResult Show(string message, string title)
        {
            return MessageBox.Show(message, title);
        }

        public static MessageBoxResult Show(string message, string title, MessageBoxButton button)
        {
            return MessageBox.Show(message, title, button);
        }
    }
}
