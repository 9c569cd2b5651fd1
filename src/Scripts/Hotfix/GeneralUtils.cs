/*
 * Compresses text into Base64 of a four-byte little-endian length prefix followed by a GZip stream
 * of its UTF-8 bytes, and decodes that same layout back. The two Int32 helpers write and read the
 * prefix one byte at a time, so the layout does not depend on the machine's byte order. Both
 * conversions log and return their own input unchanged when any step throws, and return an empty
 * string for null or empty input.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Scripts.Hotfix
{
    public static class GeneralUtils
    {
        public const string TAG = "[GeneralUtils]";
        /// <summary>
        /// Example: "abc" is 3 UTF-8 bytes, so the decoded Base64 always starts with 03 00 00 00,
        /// followed by the GZip data.
        /// </summary>
        public static string CompressToGZip(string input)
        {
            if (string.IsNullOrEmpty(input))
                return string.Empty;

            try
            {
                byte[] inputBytes = Encoding.UTF8.GetBytes(input);

                using (MemoryStream outputStream = new MemoryStream())
                {
                    // The prefix is written before the GZip stream wraps outputStream, so it stays
                    // uncompressed at the front.
                    WriteInt32LittleEndian(outputStream, inputBytes.Length);

                    using (GZipStream gzipStream = new GZipStream(
                        outputStream,
                        CompressionMode.Compress))
                    {
                        gzipStream.Write(inputBytes, 0, inputBytes.Length);
                    }

                    // This runs after the GZip using block ends, because disposing the GZipStream
                    // flushes its final block; MemoryStream.ToArray still works after that dispose
                    // closes the stream.
                    return Convert.ToBase64String(outputStream.ToArray());
                }
            }
            catch (Exception error)
            {
                HotLog.Debug($"{TAG}CompressToGZip failed, error={error.Message}");
                return input;
            }
        }
        public static string DecompressFromGZip(string compressedBase64)
        {
            if (string.IsNullOrEmpty(compressedBase64))
                return string.Empty;

            try
            {
                byte[] compressedBytes = Convert.FromBase64String(compressedBase64);

                using (MemoryStream inputStream = new MemoryStream(compressedBytes))
                {
                    // Reading the prefix first moves the position four bytes ahead, so GZip
                    // decoding starts at the compressed data. The length only sets the output
                    // buffer's starting capacity, and a negative value makes that constructor
                    // throw into the catch.
                    int originalLength = ReadInt32LittleEndian(inputStream);

                    using (GZipStream gzipStream = new GZipStream(
                        inputStream,
                        CompressionMode.Decompress))
                    using (MemoryStream outputStream = new MemoryStream(
                        originalLength))
                    {
                        gzipStream.CopyTo(outputStream);

                        return Encoding.UTF8.GetString(outputStream.ToArray());
                    }
                }
            }
            catch (Exception error)
            {
                HotLog.Debug($"{TAG}DecompressFromGZip failed, error={error.Message}");
                return compressedBase64;
            }
        }
        /// <summary>
        /// Lowest byte first: 300 (0x012C) is written as 2C 01 00 00.
        /// </summary>
        public static void WriteInt32LittleEndian(Stream stream, int value)
        {
            stream.WriteByte((byte)value);
            stream.WriteByte((byte)(value >> 8));
            stream.WriteByte((byte)(value >> 16));
            stream.WriteByte((byte)(value >> 24));
        }

        public static int ReadInt32LittleEndian(Stream stream)
        {
            int b1 = stream.ReadByte();
            int b2 = stream.ReadByte();
            int b3 = stream.ReadByte();
            int b4 = stream.ReadByte();

            // ReadByte returns -1 at end of stream, so a stream shorter than four bytes throws
            // instead of returning a partial value.
            if (b1 == -1 ||
                b2 == -1 ||
                b3 == -1 ||
                b4 == -1)
            {
                throw new EndOfStreamException();
            }

            // The result is signed: a fourth byte of 0x80 or more gives a negative int.
            return b1 |
                   (b2 << 8) |
                   (b3 << 16) |
                   (b4 << 24);
        }
    }
}
