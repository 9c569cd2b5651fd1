/*
 * Keeps a sound's URL and bytes and works out its length in seconds once, when it is constructed.
 * ReadDuration tells WAV data from everything else by its RIFF/WAVE header. WAV length comes from
 * the fmt chunk's byte rate and the data chunk's size. Any other data is treated as MP3: the first
 * usable frame's bit rate is taken as constant for all remaining bytes.
 */
using System;

namespace VeryFS.Framework.Runtime
{
    /// <summary>
    /// A loaded sound: its bytes and its length, read from a WAV header or estimated from the
    /// first MP3 frame's bit rate (0 if the format is not known).
    /// </summary>
    public class SoundClip
    {
        /// <summary>
        /// Indexed by the frame header's 4-bit bit-rate index; an entry of 0 marks an index that
        /// can't be used, and such frames are skipped.
        /// </summary>
        private static readonly int[] Mp3Mpeg1Layer3Kbps = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320, 0 };
        private static readonly int[] Mp3Mpeg2Layer3Kbps = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160, 0 };

        public SoundClip(string url, byte[] bytes)
        {
            Url = url;
            Bytes = bytes;
            Duration = ReadDuration(bytes);
        }

        public string Url { get; }

        public byte[] Bytes { get; }

        /// <summary>Seconds (0 if unknown).</summary>
        public float Duration { get; }

        private static float ReadDuration(byte[] b)
        {
            // Fewer than 12 bytes can't hold the WAV header check, so the length is 0.
            if (b == null || b.Length < 12)
            {
                return 0f;
            }
            if (b[0] == 'R' && b[1] == 'I' && b[2] == 'F' && b[3] == 'F' && b[8] == 'W' && b[9] == 'A' && b[10] == 'V' && b[11] == 'E')
            {
                return WavDuration(b);
            }
            return Mp3Duration(b);
        }

        private static float WavDuration(byte[] b)
        {
            int byteRate = 0;
            // Chunks start after the 12-byte RIFF header; each has a 4-byte tag followed by a
            // 4-byte size.
            int pos = 12;
            while (pos + 8 <= b.Length)
            {
                int size = BitConverter.ToInt32(b, pos + 4);
                if (b[pos] == 'f' && b[pos + 1] == 'm' && b[pos + 2] == 't' && pos + 16 <= b.Length)
                {
                    // The byte rate lies 8 bytes into the fmt chunk's body.
                    byteRate = BitConverter.ToInt32(b, pos + 16);
                }
                else if (b[pos] == 'd' && b[pos + 1] == 'a' && b[pos + 2] == 't' && b[pos + 3] == 'a')
                {
                    // The size is capped to the bytes actually present, so a cut-off file gives a
                    // shorter length; for example, 88200 bytes at 44100 bytes per second is 2
                    // seconds. A data chunk seen before any fmt chunk gives 0.
                    int dataSize = Math.Min(size, b.Length - pos - 8);
                    return byteRate > 0 ? (float)dataSize / byteRate : 0f;
                }
                if (size < 0)
                {
                    break;
                }
                // Chunks are padded to an even length, so an odd size skips one more byte: a size
                // of 5 advances 14.
                pos += 8 + size + (size & 1);
            }
            return 0f;
        }

        private static float Mp3Duration(byte[] b)
        {
            int pos = 0;
            // Skips an ID3v2 tag; its size is four bytes of 7 bits each, plus the 10-byte tag
            // header.
            if (b[0] == 'I' && b[1] == 'D' && b[2] == '3' && b.Length >= 10)
            {
                int tagSize = (b[6] & 0x7f) << 21 | (b[7] & 0x7f) << 14 | (b[8] & 0x7f) << 7 | (b[9] & 0x7f);
                pos = 10 + tagSize;
            }
            for (; pos + 4 <= b.Length; pos++)
            {
                // Scans byte by byte for a frame sync: 0xFF followed by a byte whose top three
                // bits are set.
                if (b[pos] != 0xFF || (b[pos + 1] & 0xE0) != 0xE0)
                {
                    continue;
                }
                int version = (b[pos + 1] >> 3) & 0x3;
                int layer = (b[pos + 1] >> 1) & 0x3;
                int bitrateIndex = (b[pos + 2] >> 4) & 0xF;
                // Only layer field 1 is used, and version field 1 is skipped; version 3 selects
                // the first table, 0 and 2 the second.
                if (layer != 1 || version == 1)
                {
                    continue;
                }
                int kbps = version == 3 ? Mp3Mpeg1Layer3Kbps[bitrateIndex] : Mp3Mpeg2Layer3Kbps[bitrateIndex];
                if (kbps == 0)
                {
                    continue;
                }
                // Remaining bits over bits per second: 160000 bytes at 128 kbps gives 160000 × 8 /
                // 128000 = 10 seconds.
                return (b.Length - pos) * 8f / (kbps * 1000f);
            }
            return 0f;
        }
    }
}
