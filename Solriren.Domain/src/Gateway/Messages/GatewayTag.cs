/*
 * GatewayTag serves both as an attribute and as a value. It holds a numeric id and, for arrayed
 * properties, the id step between elements, the element count, an optional dependent property that
 * overrides that count, and a fixed byte width. Equality and hashing use only Id, and a ushort
 * converts implicitly to a bare tag. The extensions build tag lists from tag sequences or from
 * property names, matched without regard to case against GatewayState's plain and arrayed tables.
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayTag : Attribute
    {
        public GatewayTag(ushort id, int spacing = 0, int max = 1, string dependant = null, int length = 0)
        {
            Id = id;
            Spacing = spacing;
            Max = max;
            Dependent = dependant;
            Length = length;
        }

        public int Length { get; set; }
        public ushort Id { get; }
        public int Spacing { get; }
        public int Max { get; }
        public string Dependent { get; }

        public static implicit operator GatewayTag(ushort id) => new GatewayTag(id);
        /// <summary>
        /// Expands to count tags stepping by Spacing. For example, Id 200, Spacing 2 and count 3
        /// give 200, 202 and 204. The new tags keep only their ids.
        /// </summary>
        public GatewayTags ToGatewayTags(int count)
        {
            var tags = new List<GatewayTag>();

            for (var i = 0; i < count; i++)
            {
                tags.Add(new GatewayTag((ushort)(this.Id + (this.Spacing * i))));
            }

            return tags.ToGatewayTags();
        }

        public override bool Equals(object obj)
        {
            if (obj is not GatewayTag tag)
            {
                return false;
            }

            return this.Id.Equals(tag.Id);
        }

        public override int GetHashCode()
        {
            return this.Id.GetHashCode();
        }
    }

    public static class GatewayTagExtensions
    {
        public static GatewayTags ToGatewayTags(this IEnumerable<GatewayTag> tags) => new GatewayTags(tags);

        public static GatewayTags ToGatewayTags(this string[] properties)
        {
            var tags = GatewayState.TagsAndProperties.Join(properties, tagsAndProps => tagsAndProps.Value.Name.ToLower(), p => p.ToLower(), (tagsAndProps, p) => tagsAndProps.Key).ToGatewayTags();

            // An arrayed property adds only its base tag, not its per-element ids.
            var arrTags = GatewayState.ArrayedTagsAndProperties.Join(properties, tagsAndProps => tagsAndProps.Value.Name.ToLower(), p => p.ToLower(), (tagsAndProps, p) => tagsAndProps.Key);
            tags.AddRange(arrTags);
            return tags;
        }
    }

    public class GatewayTags : List<GatewayTag>
    {
        public GatewayTags(IEnumerable<GatewayTag> tags) : base(tags)
        {
        }
    }
}
