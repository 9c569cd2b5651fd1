// Stand-in for Best HTTP's Best.HTTP.Shared.PlatformSupport.Memory.BufferPool (the library is not
// here): buffers are plain arrays that the garbage collector frees, so release has nothing to do.
namespace Best.HTTP.Shared.PlatformSupport.Memory
{
    /// <summary>The pool that segments go back to.</summary>
    public static class BufferPool
    {
        /// <summary>Gives a segment back (nothing to do: buffers are not pooled here).</summary>
        public static void Release(BufferSegment segment)
        {
        }
    }
}
