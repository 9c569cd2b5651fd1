// Stand-in for the avatar shop's Hetu.Avatar.GoodsType (the avatar module is not here). The
// shop's own numbers are not known; only the kind the files use is listed.
namespace Hetu.Avatar
{
    /// <summary>Kinds of avatar goods.</summary>
    public enum GoodsType
    {
        /// <summary>A backdrop for the avatar's photos.</summary>
        Background,
    }
}
