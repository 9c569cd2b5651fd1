// Stand-in for the block IDE's view of one block (the block IDE is not here; nothing is drawn).
namespace Hetu.Block
{
    /// <summary>The editor view of a block. Nothing is drawn here; Sync counts the refreshes.</summary>
    public class BlockUI
    {
        /// <summary>The block this view shows.</summary>
        public readonly Block block;

        /// <summary>How many times the view was brought up to date.</summary>
        public int SyncCount { get; private set; }

        public BlockUI(Block block)
        {
            this.block = block;
            block.ui = this;
        }

        /// <summary>Brings the view up to date with the block.</summary>
        public void Sync()
        {
            SyncCount++;
        }
    }
}
