/*
 * Relays download progress as events tied to one version. The version is fixed when the handler is
 * created. Each Report call from the storage library raises DownloadProgress once, with that
 * version and the report's BytesTransferred.
 */
using Microsoft.WindowsAzure.Storage.Core.Util;

namespace Solriren.Domain.Updates;

/// <summary>
/// Turns the storage library's progress reports for one version's download into DownloadProgress
/// events.
/// </summary>
public class ProgressHandler : IProgress<StorageProgress>
{
    private readonly string version;

    public ProgressHandler(string version)
    {
        this.version = version;
    }

    public event UpdateEvents.DownloadProgress DownloadProgress;

    public void Report(StorageProgress value)
    {
        // With no handler attached, the report is dropped and nothing is kept for later
        // subscribers.
        DownloadProgress?.Invoke(this, new DownloadProgressArgs(version, value.BytesTransferred));
    }
}

public class DownloadProgressArgs : EventArgs
{
    public DownloadProgressArgs(string version, long bytesTransferred)
    {
        Version = version;
        BytesTransferred = bytesTransferred;
    }

    public string Version { get; }

    public long BytesTransferred { get; }
}
