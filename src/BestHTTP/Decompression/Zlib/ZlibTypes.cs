/*
 * Zlib and deflate option enums, status codes and buffer size limits.
 */
namespace BestHTTP.Decompression.Zlib
{
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone,
    }

    /// <summary>
    /// Several names share a value, such as None and Level0 at 0 or Default and Level6 at 6, so
    /// converting a value back to its name may give either alias.
    /// </summary>
    public enum CompressionLevel
    {
        None = 0,
        Level0 = 0,
        BestSpeed = 1,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Default = 6,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        BestCompression = 9,
        Level9 = 9,
    }

    public enum CompressionMode
    {
        Compress = 0,
        Decompress = 1,
    }

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2,
    }

    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow,
    }

    public enum FlushType
    {
        None = 0,
        Partial,
        Sync,
        Full,
        Finish,
    }

    public static class ZlibConstants
    {
        /// <summary>
        /// The default window size equals the maximum of 15 bits, which is a 32768-byte window.
        /// </summary>
        public const int WindowBitsMax = 15;
        public const int WindowBitsDefault = WindowBitsMax;
        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_NEED_DICT = 2;
        /// <summary>
        /// The success and end-of-stream codes are non-negative, and the error codes are negative.
        /// </summary>
        public const int Z_STREAM_ERROR = -2;
        public const int Z_DATA_ERROR = -3;
        public const int Z_BUF_ERROR = -5;
        /// <summary>
        /// The default working buffer is 16384 bytes, sixteen times the 1024-byte minimum.
        /// </summary>
        public const int WorkingBufferSizeDefault = 16384;
        public const int WorkingBufferSizeMin = 1024;
    }

    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952,
    }
}
