/*
 * Pushes collections of data to a remote SignalR hub, guarding reconnection with a retry policy
 * wrapped around a circuit breaker. The constructor reads settings, builds a MessagePack hub
 * connection, defines the policies and starts connecting without awaiting. SendDataAsync
 * reconnects through the policy wrap only when the connection is disconnected. It then invokes a
 * hub method named after the data type and maps the outcome to an HTTP status code. CanSync
 * exposes whether the breaker currently lets calls through.
 */
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Solriren.Shared.Attributes;
using Solriren.Web.Settings;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Polly;
using Polly.CircuitBreaker;
using Polly.Retry;
using Polly.Wrap;

namespace Solriren.Web.Cloud;

[UnitTestCoverageExclude("Deferred")]
public class CloudClient : ICloudClient
{
    private readonly WebSettings apiSettings;
    private readonly CloudSyncJobSettings cloudSyncOptions;
    private readonly HubConnection connection;
    private readonly ILogger<CloudClient> logger;
    private AsyncPolicyWrap policyWrap;
    private AsyncCircuitBreakerPolicy breaker;
    private AsyncRetryPolicy waitAndRetryPolicy;

    public CloudClient(IOptions<WebSettings> webSettings, ILogger<CloudClient> logger,
        IOptions<CloudSyncJobSettings> cloudSyncJobSettings)
    {
        apiSettings = webSettings.Value;
        cloudSyncOptions = cloudSyncJobSettings.Value;
        this.logger = logger;
        connection = new HubConnectionBuilder()
                .WithUrl($"{apiSettings.CloudAppUrl}/api/hubs/cloud")
                .AddMessagePackProtocol()
                .Build()
            ;
        // Must be set before DefinePolicies, because the breaker reads it as its break duration.
        FlipBreakerTimeSpan = cloudSyncJobSettings.Value.BreakerTimeSpan;
        DefinePolicies();
        connection.StartAsync();
    }

    public TimeSpan FlipBreakerTimeSpan { get; }

    /// <summary>
    /// True while the breaker is Closed or HalfOpen; Open and Isolated block syncing.
    /// </summary>
    public bool CanSync =>
        breaker.CircuitState != CircuitState.Open &&
        breaker.CircuitState != CircuitState.Isolated;


    ~CloudClient() => Dispose();

    /// <summary>
    ///     Calculates the time to wait until the next retry.
    ///     The first time the calculated wait duration may slightly overlap, but after few calls the pattern should repeat.
    ///     Variable seed and max wait are adjustable. Please always test your implementation.
    /// </summary>
    /// <param name="maxRetries">number of max retries before flipping circuit</param>
    /// <param name="seedDelay">seed delay TimeSpan</param>
    /// <param name="maxDelay">max delay TimeSpan</param>
    /// <returns>enumeration of timespans to test against the policy retry</returns>
    public static IEnumerable<TimeSpan> DecorrelatedJitter(int maxRetries, TimeSpan seedDelay, TimeSpan maxDelay)
    {
        var jitterer = new Random();
        var retries = 0;
        var seed = seedDelay.TotalMilliseconds;
        var max = maxDelay.TotalMilliseconds;
        var current = seed;
        // Yields exactly maxRetries delays, or none when maxRetries is zero or negative.
        while (++retries <= maxRetries)
        {
            // Each delay is the previous one times 3 times a random factor in [0,1), clamped to
            // [seed, max]. Example with seed 100ms and max 1000ms: factor 0.5 gives 150ms, then
            // factor 0.9 gives 405ms, then factor 0.05 gives 61ms, which is raised to 100ms.
            current = Math.Min(max, Math.Max(seed, current * 3 * jitterer.NextDouble()));
            yield return TimeSpan.FromMilliseconds(current);
        }
    }

    /// <summary>
    /// Sync data with cloud client collection with the given name
    /// </summary>
    /// <param name="data">data array to send</param>
    /// <param name="collectionName">client name collection</param>
    /// <typeparam name="T">Data IO Model</typeparam>
    /// <returns>http status code</returns>
    public async Task<HttpStatusCode> SendDataAsync<T>(ICollection<T> data, string collectionName)
    {
        // Reconnection is tried only from Disconnected. Other states such as Connecting skip it,
        // and unless already Connected they end in BadRequest.
        if (connection.State == HubConnectionState.Disconnected)
        {
            var watch = System.Diagnostics.Stopwatch.StartNew();
            try
            {
                // Each failed StartAsync passes through the inner breaker and counts toward
                // opening it. Once it is open, BrokenCircuitException escapes the retry policy at
                // once.
                await policyWrap.ExecuteAsync(async () =>
                {
                    logger.LogInformation("Trying to connect to Cloud Client SignalR hub");
                    await TryOpenSignalRConnection();
                });
            }
            catch (BrokenCircuitException b)
            {
                watch.Stop();
                logger.LogInformation(
                    "Request failed with: " + b.GetType().Name + " (after " + watch.ElapsedMilliseconds +
                    "ms)");
            }
            catch (Exception t)
            {
                watch.Stop();
                logger.LogInformation(
                    "Request eventually failed with: " + t.Message + " (after " + watch.ElapsedMilliseconds +
                    "ms)");
            }
        }

        if (connection.State == HubConnectionState.Connected)
        {
            try
            {
                // The hub method name is built from the type name; for T = Order the call is
                // "SyncOrder" with the data and collection name as arguments.
                await connection.InvokeAsync("Sync" + typeof(T).Name, data, collectionName);
                logger.LogTrace("Synced " + collectionName + " item with cloud");
                return HttpStatusCode.Accepted;
            }
            catch (Exception t)
            {
                logger.LogError(t.ToString());
                return HttpStatusCode.BadRequest;
            }
        }

        // Returned when the connection is still not Connected after any reconnection attempt.
        return HttpStatusCode.BadRequest;
    }

    public void Dispose()
    {
        connection.DisposeAsync();
    }

    private async Task<bool> TryOpenSignalRConnection()
    {
        logger.LogInformation("Starting Cloud Client SignalR connection");
        await connection.StartAsync();
        logger.LogInformation("SignalR  Cloud Client connection established");
        return true;
    }

    [MemberNotNull(nameof(waitAndRetryPolicy), nameof(breaker), nameof(policyWrap))]
    private void DefinePolicies()
    {
        // Handles every exception except BrokenCircuitException, so an open circuit stops retrying
        // instead of waiting out further delays.
        waitAndRetryPolicy = Policy
            .Handle<Exception>(e => e is not BrokenCircuitException)
            .WaitAndRetryAsync(
                DecorrelatedJitter(
                    cloudSyncOptions.MaxRetriesBeforeBreakingCircuit,
                    cloudSyncOptions.SeedDelay, // initial wait/seed
                    cloudSyncOptions.MaxDelay // maximum delay between retries
                ),
                (exception, calculatedWaitDuration) =>
                {
                    logger.LogInformation(
                        $"{exception.Message} retry after {calculatedWaitDuration.TotalMilliseconds}ms");
                }
            );
        // Opens after MaxRetriesBeforeBreakingCircuit consecutive failures and stays open for
        // FlipBreakerTimeSpan. After that it goes half-open, letting one trial call decide whether
        // it closes again.
        breaker = Policy
            .Handle<Exception>()
            .CircuitBreakerAsync(cloudSyncOptions.MaxRetriesBeforeBreakingCircuit, FlipBreakerTimeSpan,
                (ex, breakDelay) =>
                {
                    logger.LogInformation(".Breaker logging: Breaking the circuit for " +
                                                 breakDelay.TotalSeconds +
                                                 "seconds!");
                    logger.LogInformation("..due to: " + ex.Message);
                },
                () => { logger.LogInformation(".Breaker logging: Call ok! Closed the circuit again!"); },
                () => { logger.LogInformation(".Breaker logging: Half-open: Next call is a trial!"); }
            );
        // The first policy is outermost, so retry wraps the breaker and every retry attempt is
        // checked against the circuit state.
        policyWrap = Policy.WrapAsync(waitAndRetryPolicy, breaker);
    }
}
