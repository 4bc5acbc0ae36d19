/*
 * A tag-to-value map keyed by tag id alone. It is copied from any dictionary, either through the
 * constructor or through the ToGatewayMessageDelta extension.
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayMessageDelta : Dictionary<GatewayTag, object>
    {
        public GatewayMessageDelta(IDictionary<GatewayTag, object> delta) : base(delta, new GatewayTagComparator())
        {
        }

        /// <summary>
        /// Compares tags only by Id, so tags that differ in Spacing, Max or Length still count as
        /// the same key. Two source entries with the same id make the base constructor throw.
        /// </summary>
        private class GatewayTagComparator : EqualityComparer<GatewayTag>
        {
            public override bool Equals(GatewayTag t1, GatewayTag t2)
            {
                return t1.Id.Equals(t2.Id);
            }

            public override int GetHashCode(GatewayTag tag)
            {
                return tag.Id.GetHashCode();
            }
        }
    }

    public static class GatewayMessageDeltaExtensions
    {
        public static GatewayMessageDelta ToGatewayMessageDelta(this IDictionary<GatewayTag, object> delta) => new GatewayMessageDelta(delta);
    }
}
