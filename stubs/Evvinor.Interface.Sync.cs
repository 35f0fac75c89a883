// Stand-in for the host program's interfaces Evvinor.Interface.Sync: the sync-completed handler.
using System.Collections.Generic;

namespace Evvinor.Interface.Sync
{
    public delegate void FileSyncEventHandler(bool flag, List<string> ebookFilePath);
}
