// Stand-in for the block IDE's Hetu.IDE.PropertyDefine (the block IDE is not here): one built-in
// row of a sprite's property panel.
namespace Hetu.IDE
{
    /// <summary>A built-in row of a sprite's property panel and whether it can be edited.</summary>
    public class PropertyDefine
    {
        public PropertyIndex Idx;
        public bool Editable;
    }
}
