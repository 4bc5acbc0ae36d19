/*
 * Turns a broadcast request into a list of tag ids paired with readable property names, for
 * display. Names come from GatewayState's static lookup tables. When a tag is missing from the
 * dynamic or reverse-array table, GenerateDynamicTagsAndProperties rebuilds those tables from the
 * state's current array properties. It registers one id per array element. Plain tags fall back to
 * TagsAndProperties, and unknown ids are shown as "?".
 */
using Solriren.Domain.Gateway.State;

namespace Solriren.Domain.Gateway.Messages
{
    public class GatewayBroadcastRequestDebug : GatewayRequest
    {
        public List<TagIdAndPropName> Tags { get => this.tagsAndProps; }
        private List<TagIdAndPropName> tagsAndProps;

        public GatewayBroadcastRequestDebug(GatewayBroadcastRequest request, GatewayState state) : base(0, 0, 0, 64)
        {
            // Keeps the request's expected response size. It shares the request's header object in
            // place of the one the base constructor built.
            this.ExpectedResponseSize = request.ExpectedResponseSize;
            this.Header = request.Header;

            this.tagsAndProps = new List<TagIdAndPropName>();

            request.Tags.ForEach(t =>
            {
                var result = request.Tags.Select(tag => tag.Id).GroupBy(id => id);
                var tagCounts = new Dictionary<ushort, int>();
                foreach (var group in result)
                {
                    tagCounts.Add(group.Key, group.Count());
                }

                var tagName = "?";
                // Regeneration runs whenever the tag is absent from either lookup table.
                if (!GatewayState.DynamicTagsAndProperties.ContainsKey(t.Id) || !GatewayState.ReverseArrayLookup.ContainsKey(t))
                {
                    GenerateDynamicTagsAndProperties(state);
                }

                // An array element is shown as its property name plus its index. For example,
                // index 2 of an array property shows as Name[2].
                if (GatewayState.ReverseArrayLookup.ContainsKey(t))
                {
                    var arrayIndex = string.Empty;
                    if(GatewayState.ReverseArrayIndexLookup.ContainsKey(t))
                    {
                        arrayIndex = $"[{GatewayState.ReverseArrayIndexLookup[t]}]";
                    }

                    tagName = $"{GatewayState.ReverseArrayLookup[t].Name}{arrayIndex}";
                }
                else
                {
                    // A non-array tag uses its plain property name, or "?" if the tag is not
                    // registered.
                    tagName = GatewayState.TagsAndProperties.ContainsKey(t) ? GatewayState.TagsAndProperties[t].Name : "?";
                }

                this.tagsAndProps.Add(new TagIdAndPropName(t.Id, tagName));
            });
        }

        /// <summary>
        /// Rebuilds the per-element id tables for every arrayed property on the given state. The
        /// element count is the tag's Max, unless a dependent property is named. In that case the
        /// dependent property's current value is parsed as an int, and a null value counts as 0.
        /// </summary>
        private static void GenerateDynamicTagsAndProperties(GatewayState state)
        {
            foreach (var tagAndProp in GatewayState.ArrayedTagsAndProperties)
            {
                var gatewayTag = tagAndProp.Key;
                var property = tagAndProp.Value;
                var currentValue = (Array)property.GetValue(state);

                int max = gatewayTag.Max;
                if (!string.IsNullOrEmpty(gatewayTag.Dependent))
                {
                    var dependentProperty = GatewayState.PropertyNameDictionary[gatewayTag.Dependent];
                    var value = dependentProperty?.GetValue(state)?.ToString() ?? "0";
                    max = int.Parse(value);
                }

                // When the state's array is null or has the wrong length, a new array of default
                // elements replaces it on the state. Earlier element values are not carried over.
                if (currentValue?.Length != max)
                {
                    var elementType = property.PropertyType.GetElementType();
                    var newArray = Array.CreateInstance(elementType, max);
                    property.SetValue(state, newArray);
                    currentValue = (Array)property.GetValue(state);
                }

                for (var i = 0; i < max; i++)
                {
                    // Element i maps to id Tag.Id + i * Spacing. For example, Id 200, Spacing 2
                    // and Max 3 give ids 200, 202 and 204. The cast to ushort wraps ids above
                    // 65535.
                    var gap = i * gatewayTag.Spacing;
                    var id = (ushort)(gatewayTag.Id + gap);

                    // Existing entries are overwritten rather than added again. Repeated
                    // regeneration therefore leaves each id pointing at the latest array instance
                    // and index.
                    if (GatewayState.DynamicTagsAndProperties.ContainsKey(id))
                    {
                        GatewayState.DynamicTagsAndProperties[id] = (currentValue, i);
                    }
                    else
                    {
                        GatewayState.DynamicTagsAndProperties.Add(id, (currentValue, i));
                    }

                    if (GatewayState.ReverseArrayLookup.ContainsKey(id))
                    {
                        GatewayState.ReverseArrayLookup[id] = property;
                    }
                    else
                    {
                        GatewayState.ReverseArrayLookup.Add(id, property);
                    }

                    if(GatewayState.ReverseArrayIndexLookup.ContainsKey(id))
                    {
                        GatewayState.ReverseArrayIndexLookup[id] = i;
                    }
                    else
                    {
                        GatewayState.ReverseArrayIndexLookup.Add(id, i);
                    }
                }
            }
        }
    }
}
