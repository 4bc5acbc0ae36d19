/*
 * Declares update handling: reading current and newest versions, listing packages, sizing and
 * downloading with progress events, then installing.
 */
using Solriren.Shared.Models;

namespace Solriren.Domain.Updates;

public interface IUpdatesService
{
    event UpdateEvents.DownloadProgress DownloadProgress;

    public string GetCurrentVersion();

    public Task<bool> IsUpdateAvailable();

    public Task<string> GetNewestVersion();

    public Task<List<UpdatePackage>> GetAllPackages();

    public Task<long> GetDownloadSize(string version);

    public Task DownloadUpdate(string version);

    /// <summary>
    /// Takes both the target and the current version, so the caller states which version is being
    /// replaced.
    /// </summary>
    public void InstallUpdate(string updateVersion, string currentVersion);

    /// <summary>
    /// A synchronous check that can run before DownloadUpdate to avoid downloading again.
    /// </summary>
    public bool CheckIfDownloaded(string version);
}

public static class UpdateEvents
{
    public delegate Task DownloadProgress(object sender, DownloadProgressArgs args);
}
