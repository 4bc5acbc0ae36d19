namespace Solriren.Domain.Gateway
{
    /// <summary>
    /// Raised once, when the first response of the hub has been applied to the state.
    /// </summary>
    public class GatewayReadyArgs : EventArgs
    {
    }
}
