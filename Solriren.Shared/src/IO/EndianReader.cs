namespace Solriren.Shared.IO
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Attributes;
    using Extensions;

    /// <summary>
    /// Class responsible for reading binary data
    /// into sized bytes.
    /// </summary>
    public class EndianReader : IDisposable
    {
        private byte[] buffer = new byte[512];

        /// <summary>
        /// Initializes a new instance of the <see cref="EndianReader"/> class.
        /// </summary>
        /// <param name="stream">Stream to read from</param>
        public EndianReader(Stream stream) => this.BaseStream = stream;

        /// <summary>
        /// Gets or sets base stream for reader
        /// </summary>
        public Stream BaseStream { get; set; }

        /// <summary>
        /// Gets value determining if the <see cref="EndianReader"/> has
        /// read all data in the stream.
        /// </summary>
        public bool EndOfStream => this.BaseStream.Position >= this.BaseStream.Length;

        /// <summary>
        /// Read an object of specified type `T` from the binary in a known
        /// endianness. Moves position in <see cref="BaseStream"/> by sizeof(`T`).
        /// </summary>
        /// <typeparam name="T">Type of object to read from binary.</typeparam>
        /// <param name="endianness">Endianness to read the binary.</param>
        /// <returns>Object read from the binary provided.</returns>
        public T Read<T>(Endianness endianness = Endianness.Default)
        {
            var size = ByteExtensions.TypeSizes[typeof(T)];
            this.BaseStream.ReadExactly(this.buffer, 0, size);
            return this.buffer.ToObject<T>(endianness: endianness);
        }

        /// <summary>
        /// Read a number of raw bytes from the <see cref="BaseStream"/>.
        /// </summary>
        /// <param name="count">number of bytes to read</param>
        /// <returns>array of bytes read</returns>
        public byte[] ReadRawBytes(int count)
        {
            var bytes = new byte[count];
            this.BaseStream.ReadExactly(bytes, 0, count);
            return bytes;
        }

        /// <summary>
        ///   Read all the data as the object of the given type from the stream.
        /// </summary>
        /// <typeparam name = "T">The type of data you expect to be in the stream.</typeparam>
        /// <returns>A list of the given object type from the stream.</returns>
        [UnitTestCoverageExclude("Branching coverage excluded")]
        public IEnumerable<T> ReadAll<T>()
        {
            while (!this.EndOfStream) yield return this.Read<T>();
        }

        /// <inheritdoc />
        public void Dispose()
        {
            this.BaseStream?.Close();
            this.buffer = null;
        }
    }
}
