// Stand-in for Best HTTP's Best.HTTP.Shared.PlatformSupport.Memory.BufferSegment (the library is not
// here): a slice of a byte array.
using System;

namespace Best.HTTP.Shared.PlatformSupport.Memory
{
    /// <summary>A part of a byte array: Data from Offset, Count bytes.</summary>
    public readonly struct BufferSegment
    {
        /// <summary>An empty segment.</summary>
        public static readonly BufferSegment Empty = new BufferSegment(new byte[0], 0, 0);

        public readonly byte[] Data;
        public readonly int Offset;
        public readonly int Count;

        public BufferSegment(byte[] data, int offset, int count)
        {
            Data = data;
            Offset = offset;
            Count = count;
        }

        /// <summary>Copies the bytes to the start of <paramref name="to"/>.</summary>
        public void CopyTo(byte[] to)
        {
            Array.Copy(Data, Offset, to, 0, Count);
        }
    }
}
