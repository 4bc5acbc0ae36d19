namespace Solriren.Shared.Extensions
{
    using Newtonsoft.Json;

    /// <summary>
    /// Static class for Object based additions.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Serializes an object to a JSON string.
        /// </summary>
        /// <param name="value">object to be serialized</param>
        /// <param name="formatting">formatting option</param>
        /// <returns>JSON representation of the object</returns>
        public static string ToJson(
            this object value,
            Formatting formatting = Formatting.Indented) => JsonConvert.SerializeObject(value, formatting);

        /// <summary>
        /// Deserializes a JSON string to an object of the given type.
        /// </summary>
        /// <param name="value">JSON string to be deserialized</param>
        /// <typeparam name="T">type of the resulting object</typeparam>
        /// <returns>the deserialized object</returns>
        public static T FromJson<T>(this string value) => JsonConvert.DeserializeObject<T>(value);
    }
}
