// Stand-in for the block IDE's Config.RoleType (the block IDE is not here): the kinds of
// material in the IDE's role library.
namespace Config
{
    /// <summary>The kinds of material in the role library.</summary>
    public enum RoleType
    {
        default_type,
        Role,
        SPRITE,
        SPRITE3,
        BACKGROUND,
        VOICE,
    }
}
