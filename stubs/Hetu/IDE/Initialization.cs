// Stand-in for the block IDE's Hetu.IDE.Initialization (the block IDE is not here): sets the IDE up
// once at start: its block service.
using System.Threading.Tasks;
using Hetu.Block;

namespace Hetu.IDE
{
    /// <summary>Sets the IDE up once: makes the block service that extensions register blocks with.</summary>
    public static class Initialization
    {
        /// <summary>The IDE's block service (null before Initialize).</summary>
        public static BlockService BlockService { get; private set; }

        /// <summary>Makes the block service (once) and registers the blocks of the extensions loaded so far.</summary>
        public static Task Initialize()
        {
            if (BlockService == null)
            {
                BlockService = new BlockService();
                SpriteAPI.Service = BlockService;
                foreach (var extension in ExtensionManager.GetHetuExtensions())
                {
                    if (extension.IsLoaded)
                    {
                        extension.RegisterBlocks(BlockService);
                    }
                }
                IDELog.Info("[Initialization]IDE initialized");
            }
            return Task.CompletedTask;
        }
    }
}
