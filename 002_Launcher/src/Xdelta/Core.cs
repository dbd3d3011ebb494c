/*
 * Shared Xdelta types: callbacks for completion and progress, byte enums matching header and
 * window indicator bits, and secondary compressor IDs.
 */
using System;

namespace Xdelta
{
    public delegate void FinishedHandler();
    public delegate void ProgressChangedHandler(double progress);

    [Flags]
    internal enum HeaderFields : byte
    {
        /// <summary>
        /// 0xF8 covers bits 3 to 7, so ANDing an indicator byte with it is nonzero when any bit
        /// beyond the three known flags is set.
        /// </summary>
        NotSupported = 0xF8,
        SecondaryCompression = 0x01,
        CodeTable = 0x02,
        ApplicationData = 0x04
    }

    public enum SecondaryCompressor : byte
    {
        None = 0x00,
        Djw = 0x01,
        Lzma = 0x02,
        Fgk = 0x10
    }

    [Flags]
    public enum WindowFields : byte
    {
        NotSupported = 0xF8,
        Source = 0x01,
        Target = 0x02,
        Adler32 = 0x04
    }

    [Flags]
    public enum WindowCompressedFields : byte
    {
        None = 0x00,
        Data = 0x01,
        Instructions = 0x02,
        Addresses = 0x04,
        Invalid = 0xF8
    }
}
