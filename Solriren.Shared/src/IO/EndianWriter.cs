namespace Solriren.Shared.IO
{
    using System;
    using System.IO;
    using Extensions;

    /// <summary>
    /// Class for writing binary data from objects directly to binary.
    /// </summary>
    public class EndianWriter : IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EndianWriter"/> class.
        /// </summary>
        /// <param name="stream">Stream to write to</param>
        public EndianWriter(Stream stream) => this.BaseStream = stream;

        /// <summary>
        /// Gets or sets base stream for writer
        /// </summary>
        public Stream BaseStream { get; set; }

        /// <summary>
        /// Write the object as bytes to the stream in a defined endianness.
        /// </summary>
        /// <typeparam name="T">Type of object being written</typeparam>
        /// <param name="value">Object to be written to stream</param>
        /// <param name="endianness">Endianness for writing binary</param>
        public void Write<T>(T value, Endianness endianness = Endianness.Default)
        {
            // Byte order comes from the GetBytes extension for the given endianness, and Default
            // follows the system's order.
            var bytes = value.GetBytes(endianness);
            // The full array is written with no length prefix. Dispose closes BaseStream, so the
            // writer owns the stream once it is disposed.
            this.BaseStream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>
        /// Write raw bytes to the <see cref="BaseStream"/>.
        /// </summary>
        /// <param name="bytes">array of bytes to be written</param>
        public void WriteRawBytes(byte[] bytes) => this.BaseStream.Write(bytes, 0, bytes.Length);

        /// <inheritdoc />
        public void Dispose() => this.BaseStream?.Close();
    }
}
