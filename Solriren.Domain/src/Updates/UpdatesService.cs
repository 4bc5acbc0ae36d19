/*
 * Finds, downloads and installs update packages from an Azure blob container, a local update
 * directory and a USB directory. GetAllPackages merges package descriptions read from XML blobs
 * with zip files found on disk, and the version queries build on that list. DownloadUpdate streams
 * a zip blob into the update directory and forwards progress through the DownloadProgress event.
 * InstallUpdate copies a missing package from USB and starts the update script on a background
 * thread. Each blob operation first calls Connect, which returns null without an internet
 * connection, so those callers fall back to a default result when offline.
 */
using System.Net;
using System.Xml.Serialization;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Blob;
using Solriren.Shared.Settings;
using Microsoft.WindowsAzure.Storage.Core.Util;

namespace Solriren.Domain.Updates;

using Shell;

[UnitTestCoverageExclude("Deferred for expediency")]
public class UpdatesService: IUpdatesService
{
    public event UpdateEvents.DownloadProgress DownloadProgress;

    private Microsoft.Extensions.Logging.ILogger logger;
        
    private SystemUpdateSettings settings;

    private FileTransferOptions fileOptions;
    
    private string updatePath;

    private string usbPath;

    /// <summary>
    /// Only a positive answer is cached; once it is true, IsUpdateAvailable stops querying the
    /// sources.
    /// </summary>
    private bool updateAvailable = false;

    public UpdatesService(ILogger<UpdatesService> logger, IOptions<SystemUpdateSettings> options, IOptions<FileTransferOptions> fileOptions)
    {
        this.logger = logger;
        settings = options.Value;
        this.fileOptions = fileOptions.Value;
        // Both paths are built from '/'-separated settings under the root of the current
        // directory, so "share/updates" on a root of "/" becomes "/share/updates". A leading '/'
        // yields an empty first segment, which leaves the path unchanged when combined.
        var systemRoot = Directory.GetDirectoryRoot(Directory.GetCurrentDirectory());
        var directoryParts = settings.BaseUpdateDirectory.Split('/');
        var path = systemRoot;
        
        foreach (var c in directoryParts)
        {
            path = Path.Combine(path, c); 
        }
        updatePath = path;
        directoryParts = this.fileOptions.BaseUsbDirectory.Split('/');
        path = systemRoot;
        foreach (var c in directoryParts)
        {
            path = Path.Combine(path, c); 
        }
        usbPath = path;
    }


    public string GetCurrentVersion()
    {
        return settings.Version;
    }

    public async Task<bool> IsUpdateAvailable()
    {
        if (!updateAvailable)
        {
            var current = GetCurrentVersion();
            var newest = await GetNewestVersion();
            // Versions compare as strings, so "1.10" sorts below "1.9". With no packages, newest
            // is null and CompareTo returns a positive value, leaving the flag false.
            updateAvailable = current.CompareTo(newest) < 0;
        }

        return updateAvailable;
    }

    public async Task<string> GetNewestVersion()
    {
        var packages = await GetAllPackages();
        // Returns null when no package is found.
        return packages.Select(p => p.Version).OrderByDescending(v => v).FirstOrDefault();
    }

    public async Task<List<UpdatePackage>> GetAllPackages()
    {
        var container = Connect();
        var versions = new List<UpdatePackage>();
        
        if (container != null)
        {
            BlobContinuationToken token = null;
            do
            {
                // Results arrive in pages, and the loop continues until the service returns no
                // continuation token.
                BlobResultSegment resultSegment = await container.ListBlobsSegmentedAsync(token);
                token = resultSegment.ContinuationToken;
                foreach (var item in resultSegment.Results)
                {
                    // Only block blobs are read; other listing entries are skipped.
                    if (item.GetType() == typeof(CloudBlockBlob))
                    {
                        var blob = (CloudBlockBlob)item;
                        var filename = Path.GetFileNameWithoutExtension(blob.Name);
                        var ext = Path.GetExtension(blob.Name);
                        // Only .xml blobs whose base name contains solriren-v are read, and each
                        // is deserialized as one UpdatePackage.
                        if (filename.Contains("solriren-v") && ext.Equals(".xml", StringComparison.CurrentCultureIgnoreCase))
                        {
                            using (var memoryStream = new MemoryStream())
                            {
                                await blob.DownloadToStreamAsync(memoryStream);
                                memoryStream.Position = 0;
                                var serializer = new XmlSerializer(typeof(UpdatePackage));
                                var updatePackage = (UpdatePackage)serializer.Deserialize(memoryStream);
                                versions.Add(updatePackage);
                            }
                        }
                    }
                }
            } while (token != null);
        }

        // A zip on disk is added only for a version that no blob described, so for a duplicate
        // version the blob metadata wins. The update directory is enumerated without an existence
        // check, unlike the USB directory below.
        foreach (var updateZip in Directory.EnumerateFiles(updatePath, "solriren-v*.zip"))
        {
            var version = VersionFromPath(updateZip);
            if (versions.Any(v => v.Version == version) == false)
            {
                versions.Add(new UpdatePackage { Version = version, FromFileSystem = true });
            }
        }

        if (Directory.Exists(usbPath))
        {
            foreach (var file in Directory.EnumerateFiles(usbPath, "solriren-v*.zip"))
            {
                var version = VersionFromPath(file, usbPath);
                if (versions.Any(v => v.Version == version) == false)
                {
                    versions.Add(new UpdatePackage { Version = version, FromFileSystem = true});
                }
            }
        }

        return versions.OrderByDescending(v => v.Version).ToList();
    }

    public async Task<long> GetDownloadSize(string version)
    {
        var container = Connect();
        if (container == null)
        {
            return 0;
        }
        var filename = GetSolrirenFileName(version, ".zip");
        CloudBlockBlob blob = container.GetBlockBlobReference(filename);
        if (await blob.ExistsAsync())
        {
            // FetchAttributesAsync fills Properties from the service so that Length holds the
            // stored size.
            await blob.FetchAttributesAsync();
            return blob.Properties.Length;
        }
        return 0;
    }

    public async Task DownloadUpdate(string version)
    {
        var container = Connect();
        if (container == null)
        {
            return;
        }
        var filename = GetSolrirenFileName(version, ".zip");

        CloudBlockBlob blob = container.GetBlockBlobReference(filename);

        var path = Path.Combine(updatePath, filename);
        
        // ProgressHandler reports go to HandleProgressUpdate, which re-raises them as
        // DownloadProgress.
        var progressHandler = new ProgressHandler(version);
        progressHandler.DownloadProgress += HandleProgressUpdate;
        
        // File.Create overwrites any earlier file of the same name before the download begins.
        using var fileStream = File.Create(path);
        await blob.DownloadToStreamAsync(fileStream, AccessCondition.GenerateEmptyCondition(), 
            new BlobRequestOptions(), new OperationContext(), progressHandler, CancellationToken.None);
    }
    [UnitTestCoverageExclude("Only works on linux environment, requires external testing")]
    public void InstallUpdate(string updateVersion, string currentVersion)
    {
        // When the requested version is not among the local zips, every USB zip is copied into the
        // update directory with sudo.
        var updateFiles = Directory.EnumerateFiles(updatePath, "solriren-v*.zip");
        var updateVersions = updateFiles.Select(u => VersionFromPath(u));
        if (!updateVersions.Contains(updateVersion))
        {
            ShellHelper.Bash("sudo cp /media/usb0/solriren-v*.zip /share/updates");
        }

        // The script runs on its own thread, so this method returns before the installation
        // finishes.
        var thread = new Thread(() => RunUpdateScript(updateVersion, currentVersion));
        thread.Start();
    }

    public bool CheckIfDownloaded(string version)
    {
        var fileName = GetSolrirenFileName(version, ".zip");
        var path = Path.Combine(updatePath, fileName);
        if (!File.Exists(path))
        {
            var systemRoot = Directory.GetDirectoryRoot(Directory.GetCurrentDirectory());
            var media = Path.Combine(systemRoot, "media");
            var usb0 = Path.Combine(media, "usb0");
            
            return File.Exists(Path.Combine(usb0, fileName));
        }

        var fileInfo = new FileInfo(path);
        // Offline, a local file counts as downloaded; online, its length must match the blob size,
        // which is fetched synchronously through Result. A missing blob reports 0, so in that case
        // only an empty file matches.
        return CheckForInternetConnection() == false || fileInfo.Length == GetDownloadSize(version).Result;
    }

    private string VersionFromPath(string file, string path = null)
    {
        if (path == null)
        {
            path = updatePath;
        }
        // Removes every occurrence of each part: "/share/updates/solriren-v2.3.1.zip" with path
        // "/share/updates" becomes "/share/updates/2.3.1.zip", then "/share/updates/2.3.1", then
        // "/2.3.1", and finally "2.3.1".
        return file.Replace("solriren-v", string.Empty)
            .Replace(".zip", string.Empty)
            .Replace(path, string.Empty)
            .Replace(Path.DirectorySeparatorChar.ToString(), string.Empty);
    }
    private void RunUpdateScript(string update, string current)
    {
        // Both versions are quoted so the shell receives each one as a single literal argument.
        ShellHelper.Bash("sudo bash /home/solriren/update " + QuoteArgument(update) + " " + QuoteArgument(current));
    }

    private static string QuoteArgument(string value)
    {
        // Wraps the value in single quotes and turns each embedded quote into '\'', which closes,
        // escapes and reopens the quoting, so it's becomes 'it'\''s and null becomes ''.
        return "'" + (value ?? string.Empty).Replace("'", "'\\''") + "'";
    }

    private CloudBlobContainer Connect()
    {
        if (CheckForInternetConnection())
        {
            // The true argument selects HTTPS endpoints, and CreateIfNotExistsAsync is waited on
            // so the container exists before it is returned.
            var storageAccount = new CloudStorageAccount(
                new StorageCredentials(
                    settings.StorageAccount,
                    settings.AccessKey), true);

            var blobClient = storageAccount.CreateCloudBlobClient();
            var container = blobClient.GetContainerReference(settings.Container);
            container.CreateIfNotExistsAsync().Wait();
            return container;
        }

        return null;
    }

    private async Task HandleProgressUpdate(object sender, DownloadProgressArgs args)
    {
        // Copying the event to a local first stops a concurrent unsubscribe between the null check
        // and the call from invoking null.
        var handler = DownloadProgress;
        if (handler != null)
        {
            await handler(this, args);
        }
    }
    
    private string GetSolrirenFileName(string version, string ext)
    {
        return $"solriren-v{version}{ext}";
    }

    private string GetSolrirenVersion(string filename, string ext)
    {
        // Strips the prefix and the extension, so ("solriren-v2.3.1.zip", ".zip") gives "2.3.1".
        return filename.Replace("solriren-v", string.Empty).Replace(ext, string.Empty);
    }

    private bool CheckForInternetConnection()
    {
        try
        {
            using var client = new WebClient();
            // Any exception while opening the request counts as offline, and the stream is never
            // read. Connect and CheckIfDownloaded make this request on every call.
            using var stream = client.OpenRead("http://clients3.google.com/generate_204");
            return true;
        }
        catch
        {
            return false;
        }
    }
}
