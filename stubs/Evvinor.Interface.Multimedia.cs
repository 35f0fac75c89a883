// Stand-in for the host program's interfaces Evvinor.Interface.Multimedia: media types, playlists and
// the media data objects. Plain: properties hold what is set.
namespace Evvinor.Interface.Multimedia
{
    public enum EContentsType
    {
        Music
    }
}
