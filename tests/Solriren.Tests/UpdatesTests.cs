/*
 * Checks the updates service against real folders, and checks the progress handler on its own. The
 * first test fills an update folder and a USB folder with zip packages. It passes both paths and a
 * current version to the program as command-line settings, then reads back the package list and
 * the version queries. The second test reports progress through the handler and waits for the
 * event.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.WindowsAzure.Storage.Core.Util;
using Solriren.Domain.Updates;
using Xunit;

namespace Solriren.Tests;

[Collection("database")]
public class UpdatesTests : IDisposable
{
    private readonly MongoStandIn mongo;
    /// <summary>
    /// Each test gets its own temporary root, which Dispose removes recursively.
    /// </summary>
    private readonly DirectoryInfo root = Directory.CreateTempSubdirectory("solriren-updates");

    public UpdatesTests(MongoStandIn mongo)
    {
        this.mongo = mongo;
    }

    public void Dispose() => root.Delete(true);

    [Fact]
    public async Task PackagesOfTheUpdateAndUsbFoldersAreFoundNewestFirst()
    {
        var updates = root.CreateSubdirectory("updates");
        var usb = root.CreateSubdirectory("usb");
        File.WriteAllText(Path.Combine(updates.FullName, "solriren-v1.2.0.zip"), "update");
        File.WriteAllText(Path.Combine(usb.FullName, "solriren-v1.2.0.zip"), "update");
        File.WriteAllText(Path.Combine(usb.FullName, "solriren-v1.3.0.zip"), "update");
        // notes.zip does not follow the solriren-v naming and is expected to be left out of the
        // package list.
        File.WriteAllText(Path.Combine(usb.FullName, "notes.zip"), "other");
        using var hub = new HubSocket();
        await using var app = mongo.CreateProgram(hub.ProgramSettings.Concat(new[]
        {
            $"--SystemUpdateSettings:BaseUpdateDirectory={updates.FullName.TrimStart('/')}",
            $"--FileTransferOptions:BaseUsbDirectory={usb.FullName.TrimStart('/')}",
            "--SystemUpdateSettings:Version=1.1.0",
        }).ToArray());
        var service = app.Services.GetRequiredService<IUpdatesService>();

        var packages = await service.GetAllPackages();
        await service.DownloadUpdate("1.3.0");

        Assert.Equal("1.1.0", service.GetCurrentVersion());
        // 1.2.0 sits in both folders but is listed only once, after 1.3.0.
        Assert.Equal(new[] { "1.3.0", "1.2.0" }, packages.Select(p => p.Version));
        Assert.All(packages, p => Assert.True(p.FromFileSystem));
        Assert.Equal("1.3.0", await service.GetNewestVersion());
        Assert.True(await service.IsUpdateAvailable());
        // Only a version present in the update folder counts as downloaded. 1.3.0, found only on
        // the USB folder, is still expected to be absent after DownloadUpdate.
        Assert.True(service.CheckIfDownloaded("1.2.0"));
        Assert.False(service.CheckIfDownloaded("1.3.0"));
        Assert.Equal(0, await service.GetDownloadSize("1.3.0"));
    }

    [Fact]
    public async Task DownloadProgressReportsBecomeEvents()
    {
        var handler = new ProgressHandler("1.3.0");
        var reported = new List<DownloadProgressArgs>();
        handler.DownloadProgress += (_, args) => Task.Run(() => reported.Add(args));

        ((IProgress<StorageProgress>)handler).Report(new StorageProgress(4096));
        // The listener adds on the thread pool, so Eventually.True polls until the reported event
        // has landed.
        await Eventually.True(() => Task.FromResult(reported.Count == 1));

        Assert.Equal(("1.3.0", 4096L), (reported[0].Version, reported[0].BytesTransferred));
    }
}
