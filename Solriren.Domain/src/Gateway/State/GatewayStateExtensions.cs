/*
 * Translates between name-keyed state deltas and tag-keyed message deltas for a GatewayState,
 * reading and writing its properties by reflection through the static tag and property maps on
 * GatewayState. Each scalar tag maps to one property. An array property maps a base tag, plus
 * Spacing times the index, to each of its elements. GenerateDynamicTagsAndProperties builds the
 * per-element lookup tables that Apply and SetValue consult for tags missing from the static map;
 * those tables are static, shared by all states, and hold the array instances current when they
 * were built. The two Apply overloads write only values that differ and return the changes keyed
 * the other way.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Solriren.Domain.Gateway.Messages;

namespace Solriren.Domain.Gateway.State
{
    public static class GatewayStateExtensions
    {
        /// <summary>
        /// Time of the most recent FusionPositionEast or FusionPositionNorth write on any state,
        /// shared by all states and first set at type initialization.
        /// </summary>
        private static DateTime lastUpdate = DateTime.UtcNow;

        /// <summary>
        /// Builds a tag-keyed message delta from a name-keyed delta without writing to the state.
        /// </summary>
        public static GatewayMessageDelta GetGatewayMessageDelta(this GatewayState state, GatewayStateDelta delta)
        {
            // Delta keys match property names case-insensitively, because both sides are
            // lower-cased, and each value is converted to the property type; keys matching no
            // property are dropped, and an unconvertible value makes Convert.ChangeType throw.
            List<(GatewayTag, PropertyInfo, Object)> tagsAndPropertiesToValues = delta.Join(
                GatewayState.TagsAndProperties,
                change => change.Key.ToLower(),
                tagsAndProps => tagsAndProps.Value.Name.ToLower(), 
                (change, tagsAndProps) => (tagsAndProps.Key, tagsAndProps.Value, Convert.ChangeType(change.Value, tagsAndProps.Value.PropertyType))).ToList();
            
            // Array-valued changes keep their name and raw value here; AddArrayChanges expands
            // them into one tag per element.
            Dictionary<string, object> arrayedChanges = delta.Join(
                GatewayState.ArrayedTagsAndProperties,
                change => change.Key.ToLower(),
                tagsAndProps => tagsAndProps.Value.Name.ToLower(),
                (change, tagsAndProps) => change).ToDictionary(k => k.Key, v => v.Value);

            // Two delta keys that differ only in case resolve to the same tag, and ToDictionary
            // then throws.
            Dictionary<GatewayTag, object> dic = tagsAndPropertiesToValues.ToDictionary(k => k.Item1, v => v.Item3);
            AddArrayChanges(ref dic, ref state, arrayedChanges);

            return dic.ToGatewayMessageDelta();
        }

        /// <summary>
        /// Writes name-keyed changes into the state and returns only the tags that changed, array
        /// elements included.
        /// </summary>
        public static GatewayMessageDelta Apply(this GatewayState state, GatewayStateDelta delta)
        {
            // The filter compares the current value with the raw incoming value before conversion,
            // so a boxed value of another type, such as int 5 against a double property holding
            // 5.0, counts as changed.
            var known = delta.Join(
                GatewayState.TagsAndProperties,
                change => change.Key.ToLower(), 
                tagsAndProps => tagsAndProps.Value.Name.ToLower(), 
                (change, tagsAndProps) => (change, tagsAndProps))
                .Where(a => !a.tagsAndProps.Value.GetValue(state).Equals(a.change.Value));

            var tagsAndPropertiesToValues = known.Select(a => (a.tagsAndProps.Key, a.tagsAndProps.Value,
                    Convert.ChangeType(a.change.Value, a.tagsAndProps.Value.PropertyType))).ToList();

            var arrayedChanges = delta.Join(
                GatewayState.ArrayedTagsAndProperties,
                change => change.Key.ToLower(),
                tagsAndProps => tagsAndProps.Value.Name.ToLower(),
                (change, tagsAndProps) => change).ToDictionary(k => k.Key, v => v.Value);

            // Scalar writes happen before the result is built, so they stay in the state even if
            // the array expansion below throws.
            tagsAndPropertiesToValues.ForEach(p => p.Item2.SetValue(state, p.Item3));

            var knownChanges = tagsAndPropertiesToValues.ToDictionary(k => k.Item1, v => v.Item3);
            // Replaces each incoming array property and adds one entry per element to
            // knownChanges.
            ApplyArrayedValues(ref knownChanges, ref state, arrayedChanges);

            return knownChanges.ToGatewayMessageDelta();
        }

        /// <summary>
        /// Applies a tag-keyed message delta and returns the changes keyed by property name; tags
        /// outside the static map are treated as array elements.
        /// </summary>
        public static GatewayStateDelta Apply(this GatewayState state, GatewayMessageDelta delta, bool logging = false)
        {
            // Entries whose current value already Equals the incoming value are dropped before any
            // write.
            var tagsAndPropertiesToValues = delta.Join(
                GatewayState.TagsAndProperties,
                change => change.Key,
                tagsAndProps => tagsAndProps.Key, 
                (change, tagsAndProps) => (change, tagsAndProps))
                .Where(a => !a.tagsAndProps.Value.GetValue(state).Equals(a.change.Value))
                .Select(a => (a.tagsAndProps.Value, a.change.Value, a.change.Key.Id)).ToList();


            tagsAndPropertiesToValues.ForEach(p =>
            {
                try
                {
                    p.Item1.SetValue(state, Convert.ChangeType(p.Item2, p.Item1.PropertyType));
                    if (p.Item1.Name == "FusionPositionEast" || p.Item1.Name == "FusionPositionNorth")
                    {
                        // Times the gap between successive fusion position writes: a gap of 350 ms
                        // logs as low, while gaps under 200 ms or over 5000 ms are not logged;
                        // East and North reset the same timestamp.
                        double ms = (DateTime.UtcNow).Subtract(lastUpdate).TotalMilliseconds;
                        if (ms > 200 && ms < 5000)
                        {
                            Console.WriteLine($"{DateTime.UtcNow} Fusion Position Updated Rate Low: {ms} ms");
                        }
                        lastUpdate = DateTime.UtcNow;
                    }
                }
                catch(Exception)
                {
                    // A failed conversion is logged and skipped, and the rest of the delta is
                    // still applied.
                    Console.WriteLine("Failed to cast property: " + p.Item1.Name + " in GatewayStateExtensions at method Apply.");
                }
            });
            // Result values are the raw incoming values from the filtered list, not the converted
            // values written to the state.
            var knownChanges = tagsAndPropertiesToValues.ToDictionary(k => k.Item1.Name, v => v.Item2);
            var existingTags = new Dictionary<GatewayTag, bool>();
            foreach (var dynamicTag in delta.Where(p => !GatewayState.TagsAndProperties.ContainsKey(p.Key)))
            {
                // The lookup tables are rebuilt whenever either table lacks the tag id, for
                // example after a dependent count has grown.
                if (!GatewayState.DynamicTagsAndProperties.ContainsKey(dynamicTag.Key.Id) || !GatewayState.ReverseArrayLookup.ContainsKey(dynamicTag.Key.Id))
                {
                    GenerateDynamicTagsAndProperties(state);
                }
                (Array arr, int i) = GatewayState.DynamicTagsAndProperties[dynamicTag.Key.Id];
                PropertyInfo prop = GatewayState.ReverseArrayLookup[dynamicTag.Key.Id];
                Type type = prop.PropertyType.GetElementType();
                // Both values are converted to the element type so that Equals compares like with
                // like.
                object oldVal = Convert.ChangeType(arr.GetValue(i), type);
                object newVal = Convert.ChangeType(dynamicTag.Value, type);
                //Check if value changed
                if (!oldVal.Equals(newVal))
                {
                    //Set and add
                    arr.SetValue(newVal, i);
                    // The whole array is copied as object[], so one element change reports every
                    // element; later changes to the same property replace the entry with a newer
                    // copy.
                    Array sendArr = arr.Cast<object>().ToArray();
                    if (knownChanges.ContainsKey(prop.Name))
                    {
                        knownChanges[prop.Name] = sendArr;
                    }
                    else
                    {
                        knownChanges.Add(prop.Name, sendArr);
                    }
                }
            }
            return new GatewayStateDelta(knownChanges);
        }

        /// <summary>
        /// Writes a single tag without reporting it. A static tag is converted and set
        /// unconditionally; any other tag is treated as an array element and written only if it
        /// differs after conversion.
        /// </summary>
        public static void SetValue(this GatewayState state, GatewayTag tag, object value)
        {
            //First check if it's a static tag
            if (GatewayState.TagsAndProperties.ContainsKey(tag))
            {
                PropertyInfo prop = GatewayState.TagsAndProperties[tag];
                prop.SetValue(state, Convert.ChangeType(value, prop.PropertyType));
                return;
            }

            //Now check if it's dynamic (only if needed)
            if (!GatewayState.DynamicTagsAndProperties.ContainsKey(tag.Id) || !GatewayState.ReverseArrayLookup.ContainsKey(tag))
            {
                GenerateDynamicTagsAndProperties(state);
            }
            (Array arr, int i) = GatewayState.DynamicTagsAndProperties[tag.Id];
            PropertyInfo arrayProp = GatewayState.ReverseArrayLookup[tag];
            Type type = arrayProp.PropertyType.GetElementType();
            object oldVal = Convert.ChangeType(arr.GetValue(i), type);
            object newVal = Convert.ChangeType(value, type);
            //Check if value changed
            if (!oldVal.Equals(newVal))
            {
                //Set and add
                arr.SetValue(newVal, i);
            }
        }

        /// <summary>
        /// Rebuilds the shared per-element tables for every arrayed property, resizing arrays whose
        /// length no longer matches.
        /// </summary>
        private static void GenerateDynamicTagsAndProperties(GatewayState state)
        {
            foreach(KeyValuePair<GatewayTag, PropertyInfo> tagAndProp in GatewayState.ArrayedTagsAndProperties)
            {
                (GatewayTag tag, PropertyInfo arrayProp) = tagAndProp;
                Array arr = (Array)arrayProp.GetValue(state);
                int length = tag.Max;
                if(!String.IsNullOrEmpty(tag.Dependent))
                {
                    // When Dependent names another property, that property's current value sets
                    // the length: null gives 0, and text that int.Parse rejects throws
                    // FormatException.
                    PropertyInfo lengthProp = GatewayState.PropertyNameDictionary[tag.Dependent];
                    var lengthLabel = lengthProp?.GetValue(state);
                    string? lengthLabelString = null;
                    if(lengthLabel != null)
                    {
                        lengthLabelString = lengthLabel.ToString();
                    }
                    else
                    {
                        lengthLabelString = "0";
                    }
                    length = int.Parse(lengthLabelString);
                }

                if (arrayProp != null && (arrayProp.Name == "NozzleLocX" || arrayProp.Name == "NozzleLocY"))
                {
                    state.secondarysConfigured = true;
                }
                // A null array or one of another length is replaced by a fresh, default-filled
                // array, which discards the old element values; the tables below point at the new
                // instance.
                if (arr?.Length != length)
                {
                    Type type = arrayProp.PropertyType.GetElementType();
                    Array value = Array.CreateInstance(type, length);

                    arrayProp.SetValue(state, value);
                    arr = (Array)arrayProp.GetValue(state);
                }

                for (int i = 0; i < length; i++)
                {
                    int space = i * tag.Spacing;
                    // The element tag is the base Id plus the index times Spacing, truncated to
                    // ushort, so ids past 65535 wrap; for Id 100 and Spacing 2, indexes 0, 1 and 2
                    // give 100, 102 and 104.
                    ushort ptag = (ushort)(tag.Id + space);
                    //DynamicTagsAndProperties
                    if (GatewayState.DynamicTagsAndProperties.ContainsKey(ptag))
                    {
                        // Entries are overwritten, never removed, so after an array shrinks the
                        // tags for higher indexes still refer to the old array.
                        GatewayState.DynamicTagsAndProperties[ptag] = (arr, i);
                    }
                    else
                    {
                        GatewayState.DynamicTagsAndProperties.Add(ptag, (arr, i));
                    }
                    //ReverseArrayLookup
                    if (GatewayState.ReverseArrayLookup.ContainsKey(ptag))
                    {
                        GatewayState.ReverseArrayLookup[ptag] = arrayProp;
                    }
                    else
                    {
                        GatewayState.ReverseArrayLookup.Add(ptag, arrayProp);
                    }
                    //ReverseArrayIndexLookup
                    if(GatewayState.ReverseArrayIndexLookup.ContainsKey(ptag))
                    {
                        GatewayState.ReverseArrayIndexLookup[ptag] = i;
                    }
                    else
                    {
                        GatewayState.ReverseArrayIndexLookup.Add(ptag, i);
                    }
                }
            }
        }
        
        /// <summary>
        /// For each non-empty incoming array, replaces the matching property and adds one tag per
        /// element to dic, whether or not the element changed.
        /// </summary>
        private static void ApplyArrayedValues(ref Dictionary<GatewayTag, object> dic, ref GatewayState state, IDictionary<string, object> properties)
        {
            foreach (var property in properties)
            {
                Array changeArray = ((Array)property.Value);
                if (changeArray.Length > 0)
                {
                    // GetProperty uses the exact key, so a key that matched the join only
                    // case-insensitively is skipped here.
                    PropertyInfo prop = typeof(GatewayState).GetProperty(property.Key);
                    if (prop == null)
                        continue;
                    object t = prop.GetValue(state);
                    // The comparison is by reference, so any new array instance is written even
                    // when its contents are equal.
                    if (t != property.Value)
                    {
                        prop.SetValue(state, property.Value);
                    }
                    // Single throws unless exactly one arrayed property has this name ignoring
                    // case, and dic.Add below throws if an element tag is already present.
                    GatewayTag baseTag = GatewayState.ArrayedTagsAndProperties.Single(tp => tp.Value.Name.Equals(property.Key, StringComparison.CurrentCultureIgnoreCase)).Key;
                    for (int i = 0; i < changeArray.Length; i++)
                    {
                        var newTag = new GatewayTag((ushort)(baseTag.Id + (baseTag.Spacing * i)));
                        dic.Add(newTag, changeArray.GetValue(i));
                    }
                }
            }
            
        }

        /// <summary>
        /// Expands arrays into element tags exactly as ApplyArrayedValues does, but neither reads
        /// nor writes the state.
        /// </summary>
        private static void AddArrayChanges(ref Dictionary<GatewayTag, object> dic, ref GatewayState state, IDictionary<string, object> properties)
        {
            foreach (KeyValuePair<string, object> property in properties)
            {
                Array changeArray = ((Array)property.Value);
                if (changeArray.Length > 0)
                {
                    PropertyInfo prop = typeof(GatewayState).GetProperty(property.Key);
                    if (prop == null)
                        continue;
                    GatewayTag baseTag = GatewayState.ArrayedTagsAndProperties.Single(tp => tp.Value.Name.Equals(property.Key, StringComparison.CurrentCultureIgnoreCase)).Key;
                    for (int i = 0; i < changeArray.Length; i++)
                    {
                        var newTag = new GatewayTag((ushort)(baseTag.Id + (baseTag.Spacing * i)));
                        dic.Add(newTag, changeArray.GetValue(i));
                    }
                }
            }
        }
    }
}
