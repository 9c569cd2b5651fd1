// Stand-in for the block IDE's Hetu.Block.VariablePopupType (the block IDE is not here): the kind of
// editor a block parameter opens.
namespace Hetu.Block
{
    /// <summary>The kind of value a block parameter takes.</summary>
    public enum VariablePopupType
    {
        Text,
        Number,
        Degree,
        Color,
    }
}
