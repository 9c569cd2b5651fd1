namespace Scripts.Hotfix
{
    /// <summary>A drawing board beside the IDE that can play its important built-in example.</summary>
    public interface IPapDrawing
    {
        /// <summary>Starts the built-in example that the board marks as important.</summary>
        void StartImportantBuiltinExample();
    }
}
