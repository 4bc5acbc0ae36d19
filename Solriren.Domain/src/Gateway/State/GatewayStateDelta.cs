/*
 * Wraps a string-keyed map of objects as a gateway state delta, with an extension method that
 * converts any such dictionary.
 */
using System.Collections.Generic;

namespace Solriren.Domain.Gateway.State;

public class GatewayStateDelta : Dictionary<string, object>
{
    /// <summary>
    /// The base constructor copies the entries into a new dictionary that uses default string key
    /// comparison; a null argument throws.
    /// </summary>
    public GatewayStateDelta(IDictionary<string, object> delta) : base(delta)
    {
    }
}

public static class GatewayStateDeltaExtensions
{
    public static GatewayStateDelta ToGatewayStateDelta(
        this IDictionary<string, object> delta
    ) => new(delta);
}
