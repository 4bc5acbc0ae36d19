namespace Solriren.Shared.IO
{
    /// <summary>
    /// Enum indicating how binary data should be read/
    /// written/represented.
    /// </summary>
    public enum Endianness
    {
        /// <summary>
        /// default endianness follows the implementing
        /// systems representation of bytes.
        /// </summary>
        Default,

        /// <summary>
        /// Little endian representation of data in memory.
        /// </summary>
        Little,

        /// <summary>
        /// Big endian representation of data in memory.
        /// </summary>
        Big,
    }
}
