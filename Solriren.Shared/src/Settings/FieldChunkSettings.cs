namespace Solriren.Shared.Settings
{
    /// <summary>
    /// Grid of new spray sessions, in millimetres.
    /// </summary>
    public class FieldChunkSettings
    {
        public int MinimumResolution { get; set; }

        public int FieldChunkSize { get; set; }
    }

    public class SystemUpdateSettings
    {
        /// <summary>
        /// Gets or sets the update folder, relative to the file system root.
        /// </summary>
        public string BaseUpdateDirectory { get; set; }

        public string Version { get; set; }

        public string StorageAccount { get; set; }

        public string AccessKey { get; set; }

        public string Container { get; set; }
    }

    public class FileTransferOptions
    {
        /// <summary>
        /// Gets or sets the USB folder, relative to the file system root.
        /// </summary>
        public string BaseUsbDirectory { get; set; }
    }
}
