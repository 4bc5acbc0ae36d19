namespace Solriren.Web.Settings;

public class WebSettings
{
    /// <summary>
    /// Base address of the cloud app; its sync hub is at /api/hubs/cloud.
    /// </summary>
    public string CloudAppUrl { get; set; }
}

public class CloudSyncJobSettings
{
    public TimeSpan BreakerTimeSpan { get; set; }

    public int MaxRetriesBeforeBreakingCircuit { get; set; }

    public TimeSpan SeedDelay { get; set; }

    public TimeSpan MaxDelay { get; set; }
}
