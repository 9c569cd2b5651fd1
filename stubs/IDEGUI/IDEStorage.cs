// Stand-in for the block IDE's asset storage (the block IDE is not here): the assets kept in the
// IDE's built-in store.
namespace IDEGUI
{
    /// <summary>The IDE's asset storage: its built-in store.</summary>
    public class IDEStorage
    {
        /// <summary>The store of assets kept in memory for this run.</summary>
        public readonly BuiltinHelper builtinHelper = new BuiltinHelper();
    }
}
