/*
 * Data holders for playlist syncing: a manager per playlist name with update and content flags and
 * a list of items, and items that pair an ID with a memory position string.
 */
using System.Collections.Generic;

namespace Evvinor.Plugin.DeviceCommonLib
{
    public class PlayListItemManager
    {
        public string PlaylistName { get; set; }
        public bool IsNeedUpdate { get; set; }
        public bool IsHaveItem { get; set; }
        private IList<PlayListItem> _iteminPlaylist;
        public IList<PlayListItem> iteminPlaylist
        {
            get
            {
                // Created on first read, so callers always get a list they can add to, never null.
                if (_iteminPlaylist == null) _iteminPlaylist = new List<PlayListItem>();
                return _iteminPlaylist;
            }
        }

        public PlayListItemManager(string playlistName)
        {
            this.PlaylistName = playlistName;
            // A new manager starts marked for update and with no items.
            this.IsNeedUpdate = true;
            this.IsHaveItem = false;
        }
    }

    public class PlayListItem
    {
        public string ID { get; set; }
        public string MemPosition { get; set; }

        public PlayListItem(string id, string memPosition)
        {
            this.ID = id;
            this.MemPosition = memPosition;
        }
    }

    
}
