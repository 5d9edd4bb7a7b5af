/*
 * Holds the enums and constants for a zlib and deflate implementation. They cover compress or
 * decompress direction, levels 0 to 9, strategies, flush modes, return codes and working buffer
 * sizes.
 */
namespace Ionic.Zlib
{
    internal enum BlockState
    {
        NeedMore,
        BlockDone,
        FinishStarted,
        FinishDone
    }

    public enum CompressionMode
    {
        Compress,
        Decompress
    }

    public enum CompressionLevel
    {
        /// <summary>
        /// Named levels alias numeric ones: None is Level0, BestSpeed is Level1, Default is Level6
        /// and BestCompression is Level9. Because aliases share a value, ToString may print either
        /// name.
        /// </summary>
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

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered = 1,
        HuffmanOnly = 2
    }
}

namespace Ionic.Zlib
{
    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }
}

namespace Ionic.Zlib
{
    public static
    class ZlibConstants
    {
        /// <summary>
        /// Fifteen window bits is the largest zlib window, 2^15 = 32768 bytes.
        /// </summary>
        public const int WindowBitsMax = 15;

        public const int WindowBitsDefault = 15;

        public const int Z_OK = 0;
        public const int Z_STREAM_END = 1;
        public const int Z_NEED_DICT = 2;
        /// <summary>
        /// Error codes are negative, while Z_OK and the stream-end and need-dictionary signals are
        /// non-negative.
        /// </summary>
        public const int Z_STREAM_ERROR = -2;
        public const int Z_DATA_ERROR = -3;
        public const int Z_BUF_ERROR = -5;

        public const int WorkingBufferSizeDefault = 16384;

        public const int WorkingBufferSizeMin = 1024;
    }


    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952
    }

}
