using System.Collections.Concurrent;
using System.Net;
using System.Reflection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway
{
    /// <summary>
    /// The program's one link to the gateway hub. It owns the gateway state, turns the properties
    /// that subscribers and hub clients ask for into broadcast requests, applies the responses to
    /// the state and hands each subscriber its part of every change.
    /// </summary>
    public class GatewayService : IGatewayService
    {
        private readonly GatewayServiceSettings settings;
        private readonly IGatewayClient client;
        private readonly GatewayState state = new GatewayState();
        private readonly ConcurrentDictionary<IGatewaySubscriber, (string[] Properties, byte Priority)> subscribers = new();
        private readonly ConcurrentDictionary<(string ClientId, string Component), (string[] Properties, byte Priority)> hubClients = new();
        private List<GatewayBroadcastRequest> activeBroadcastRequests = new();
        private bool ready;
        private bool debug;

        public GatewayService(IOptions<GatewayServiceSettings> options, IGatewayClientFactory clientFactory, ILogger<GatewayClient> log)
        {
            settings = options.Value;
            debug = settings.ConsoleDebug;
            client = clientFactory.Create(IPEndPoint.Parse(settings.LocalEndPoint), IPEndPoint.Parse(settings.RemoteEndPoint), log);
        }

        public event GatewayEventHandlers.GatewayReadyHandler GatewayReady;
        public event EventHandler<GatewayBroadcastRequestDebug> BroadcastRequestSent;
        public event EventHandler<GatewayResponseDebug> BroadcastResponseReceived;
        public event EventHandler<IEnumerable<GatewayBroadcastRequestDebug>> BroadcastMaxExceeded;
        public event EventHandler BroadcastsCleared;

        public bool IsReady() => ready;

        public bool DebugEnabled() => debug;

        public void EnableDebug(bool enabled) => debug = enabled;

        public GatewayState GetState() => state;

        public object[] GetProperties(string[] props) =>
            props.Select(p => typeof(GatewayState).GetProperty(p, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)?.GetValue(state)).ToArray();

        /// <summary>
        /// The whole state as a delta of every tagged property.
        /// </summary>
        public GatewayStateDelta GetStateDelta() =>
            GatewayState.TagsAndProperties.Values.Concat(GatewayState.ArrayedTagsAndProperties.Values)
                .ToDictionary(p => p.Name, p => p.GetValue(state)).ToGatewayStateDelta();

        /// <summary>
        /// Applies the next response to the state, hands each subscriber the changes it subscribed
        /// to and returns all changes.
        /// </summary>
        public async Task<GatewayStateDelta> ReceiveAsync()
        {
            var response = await ReceiveAsyncTest();
            if (response == null)
            {
                return new GatewayStateDelta(new Dictionary<string, object>());
            }

            var delta = state.Apply(response.Delta);
            if (debug)
            {
                BroadcastResponseReceived?.Invoke(this, new GatewayResponseDebug(response));
            }

            foreach (var (subscriber, interest) in subscribers)
            {
                var part = delta.Where(d => interest.Properties.Contains(d.Key, StringComparer.OrdinalIgnoreCase)).ToDictionary(d => d.Key, d => d.Value);
                if (part.Count > 0)
                {
                    subscriber.ReceiveGatewayStateDelta(part.ToGatewayStateDelta());
                }
            }

            if (!ready)
            {
                ready = true;
                await (GatewayReady?.Invoke(this, new GatewayReadyArgs()) ?? Task.CompletedTask);
            }

            return delta;
        }

        /// <summary>
        /// The next response as it arrived, not applied to the state.
        /// </summary>
        public async Task<GatewayResponse> ReceiveAsyncTest()
        {
            var response = await client.ReceiveAsync<GatewayResponse>();
            if (response != null)
            {
                response.Received = DateTime.UtcNow;
            }

            return response;
        }

        public async Task SendAsync(GatewayRequest request)
        {
            await client.SendAsync(request);
        }

        /// <summary>
        /// Writes the delta into the state and sends all of its tags to the hub as one write, even
        /// those the state already held; an empty delta sends nothing.
        /// </summary>
        public async Task SendAsync(GatewayStateDelta delta)
        {
            state.Apply(delta);
            var tags = state.GetGatewayMessageDelta(delta);
            if (tags.Count > 0)
            {
                await client.SendAsync(new GatewayWriteRequest(tags));
            }
        }

        public Dictionary<string, string[]> GetHubClientInterests() =>
            hubClients.GroupBy(h => h.Key.ClientId)
                .ToDictionary(g => g.Key, g => g.SelectMany(h => h.Value.Properties).Distinct().ToArray());

        public Dictionary<IGatewaySubscriber, string[]> GetSubscriberInterests() =>
            subscribers.ToDictionary(s => s.Key, s => s.Value.Properties);

        public void Subscribe(string clientId, string[] propertyNames, string component, byte priority = 1)
        {
            hubClients.AddOrUpdate((clientId, component), (propertyNames, priority), (_, old) => (old.Properties.Union(propertyNames).ToArray(), priority));
        }

        public void Unsubscribe(string clientId, string[] propertyNames, string component, byte priority = 1)
        {
            if (hubClients.TryGetValue((clientId, component), out var interest))
            {
                hubClients[(clientId, component)] = (interest.Properties.Except(propertyNames).ToArray(), interest.Priority);
            }
        }

        public void Subscribe(IGatewaySubscriber subscriber, string[] propertyNames, byte priority = 1)
        {
            subscribers.AddOrUpdate(subscriber, (propertyNames, priority), (_, old) => (old.Properties.Union(propertyNames).ToArray(), priority));
        }

        public void DetachHubClient(string clientId)
        {
            foreach (var key in hubClients.Keys.Where(k => k.ClientId == clientId))
            {
                hubClients.TryRemove(key, out _);
            }
        }

        public void DetachSubscriber(IGatewaySubscriber subscriber)
        {
            subscribers.TryRemove(subscriber, out _);
        }

        /// <summary>
        /// Sets the hub's origin, from which positions are measured, in 1e-7 degrees.
        /// </summary>
        public Task SetOriginPoint(int lat, int lng) =>
            SendAsync(new GatewayStateDelta(new Dictionary<string, object> { { "GpsLatOrigin", lat }, { "GpsLongOrigin", lng } }));

        /// <summary>
        /// A broadcast request without tags stops every broadcast of the hub.
        /// </summary>
        public async Task KillBroadcasts()
        {
            await client.SendAsync(new GatewayBroadcastRequest(new GatewayTags(Array.Empty<GatewayTag>())));
            activeBroadcastRequests = new List<GatewayBroadcastRequest>();
            BroadcastsCleared?.Invoke(this, EventArgs.Empty);
        }

        public IEnumerable<GatewayBroadcastRequest> GetActiveBroadcastRequests() => activeBroadcastRequests;

        /// <summary>
        /// Replaces the hub's broadcasts with one request per priority, lowest number first,
        /// covering every subscribed property; arrayed properties ask for each element. Requests
        /// past MaxBroadcastRequests are not sent.
        /// </summary>
        public async Task UpdateSubscriptions()
        {
            var requests = subscribers.Values.Concat(hubClients.Values)
                .GroupBy(i => i.Priority)
                .OrderBy(g => g.Key)
                .Select((g, i) => new GatewayBroadcastRequest(ToElementTags(g.SelectMany(p => p.Properties).Distinct().ToArray()), (ushort)(i + 1), settings.SubscriptionInterval))
                .ToList();

            if (requests.Count > settings.MaxBroadcastRequests)
            {
                BroadcastMaxExceeded?.Invoke(this, requests.Skip(settings.MaxBroadcastRequests).Select(r => new GatewayBroadcastRequestDebug(r, state)).ToList());
                requests = requests.Take(settings.MaxBroadcastRequests).ToList();
            }

            await KillBroadcasts();
            foreach (var request in requests)
            {
                await client.SendAsync(request);
                if (debug)
                {
                    BroadcastRequestSent?.Invoke(this, new GatewayBroadcastRequestDebug(request, state));
                }
            }

            activeBroadcastRequests = requests;
        }

        private GatewayTags ToElementTags(string[] propertyNames) =>
            propertyNames.ToGatewayTags()
                .SelectMany(tag => GatewayState.ArrayedTagsAndProperties.ContainsKey(tag) ? tag.ToGatewayTags(ElementCount(tag)) : new GatewayTags(new[] { tag }))
                .ToGatewayTags();

        private int ElementCount(GatewayTag tag) =>
            string.IsNullOrEmpty(tag.Dependent) ? tag.Max : Convert.ToInt32(GatewayState.PropertyNameDictionary[tag.Dependent].GetValue(state));
    }
}
