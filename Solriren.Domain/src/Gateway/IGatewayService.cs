/*
 * Contract for the gateway service. It covers readiness and debug flags, state snapshots and
 * deltas, and sending requests or deltas. It holds property subscriptions either for hub clients
 * keyed by client id or for in-process IGatewaySubscriber objects. It also manages broadcast
 * requests and raises events when a broadcast is sent, when a response arrives, when the maximum
 * is exceeded and when broadcasts are cleared.
 */
using Solriren.Domain.Gateway.Messages;
using Solriren.Domain.Gateway.State;

using System.Diagnostics.CodeAnalysis;

namespace Solriren.Domain.Gateway
{
    public interface IGatewayService
    {
        public event GatewayEventHandlers.GatewayReadyHandler GatewayReady;
        public event EventHandler<GatewayBroadcastRequestDebug> BroadcastRequestSent;
        public event EventHandler<GatewayResponseDebug> BroadcastResponseReceived;
        public event EventHandler<IEnumerable<GatewayBroadcastRequestDebug>> BroadcastMaxExceeded;
        public event EventHandler BroadcastsCleared;
        bool IsReady();
        bool DebugEnabled();
        void EnableDebug(bool enabled);
        GatewayState GetState();
        object[] GetProperties(string[] props);
        GatewayStateDelta GetStateDelta();
        Task<GatewayStateDelta> ReceiveAsync();
        Task<GatewayResponse> ReceiveAsyncTest();
        Task SendAsync(GatewayRequest request);
        Task SendAsync(GatewayStateDelta delta);
        Dictionary<string, string[]> GetHubClientInterests();
        Dictionary<IGatewaySubscriber, string[]> GetSubscriberInterests();
        /// <summary>
        /// Priority defaults to 1 for both Subscribe and Unsubscribe, and the hub-client form also
        /// names a component.
        /// </summary>
        void Subscribe(string clientId, string[] propertyNames, string component, byte priority = 1);
        void Unsubscribe(string clientId, string[] propertyNames, string component, byte priority = 1);
        void Subscribe(IGatewaySubscriber subscriber, string[] propertyNames, byte priority = 1);
        void DetachHubClient(string clientId);
        void DetachSubscriber(IGatewaySubscriber subscriber);
        Task SetOriginPoint(int lat, int lng);
        Task KillBroadcasts();
        IEnumerable<GatewayBroadcastRequest> GetActiveBroadcastRequests();
        Task UpdateSubscriptions();
    }
}
