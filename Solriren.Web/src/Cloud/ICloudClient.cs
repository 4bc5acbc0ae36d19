using System.Net;

namespace Solriren.Web.Cloud;

/// <summary>
/// Sends documents to the cloud app's sync hub behind a retry and circuit-breaker policy.
/// </summary>
public interface ICloudClient : IDisposable
{
    TimeSpan FlipBreakerTimeSpan { get; }

    /// <summary>
    /// False while the circuit is open.
    /// </summary>
    bool CanSync { get; }

    Task<HttpStatusCode> SendDataAsync<T>(ICollection<T> data, string collectionName);
}
