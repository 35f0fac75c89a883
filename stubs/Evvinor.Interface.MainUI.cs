// Stand-in for the host program's interfaces Evvinor.Interface.MainUI: the progress tasks, playlists,
// dialogs and drag-and-drop helper of the main window. Plain: properties hold what is set.
using System;

namespace Evvinor.Interface.MainUI
{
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
}
