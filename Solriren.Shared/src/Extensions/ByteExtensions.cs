namespace Solriren.Shared.Extensions
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Immutable;
    using System.Linq;
    using System.Text;
    using Attributes;
    using IO;
    using Serilog;

    using static System.BitConverter;
    using static System.Reflection.BindingFlags;

    /// <summary>
    /// Class for extensions to use on bytes, byte arrays and
    /// methods related to processing binary data.
    /// </summary>
    public static class ByteExtensions
    {
        /// <summary>
        /// Dictionary of type sizes in bytes.
        /// </summary>
        public static readonly IDictionary<Type, int> TypeSizes;

        private static readonly IDictionary<Type, System.Reflection.MethodInfo> GetMethods;
        private static readonly IDictionary<Type, System.Reflection.MethodInfo> ToMethods;

        static ByteExtensions()
        {
            GetMethods = typeof(BitConverter)
                .GetMethods(Static | Public)
                .Where(p => p.Name.StartsWith("Get") && p.GetParameters().Count() == 1)
                .ToImmutableDictionary(k => k.GetParameters().First().ParameterType);

            ToMethods = typeof(BitConverter)
                .GetMethods(Static | Public)
                .Where(p => p.Name.StartsWith("To") && p.GetParameters().Count() == 2)
                .ToImmutableDictionary(k => k.ReturnType);

            TypeSizes =
                GetMethods.ToImmutableDictionary(k => k.Key, v => Activator.CreateInstance(v.Key).GetBytes().Length);
        }

        /// <summary>
        /// get the underlying bytes from a value in a given
        /// endianness
        /// </summary>
        /// <param name="value">value</param>
        /// <param name="endianness">endianness to use for conversion</param>
        /// <returns>byte array representing value in provided endianness</returns>
        public static byte[] GetBytes(
            this object value,
            Endianness endianness = Endianness.Default) =>
            value switch
            {
                byte byteValue => new[] { byteValue },
                sbyte sbyteValue => new[] { (byte)sbyteValue },
                string stringValue => Encoding.UTF8.GetBytes(stringValue),
                _ => ((byte[])GetMethods[value.GetType()].Invoke(null, new[] { value })).ToEndianness(endianness),
            };

        /// <summary>
        /// convert a byte array into an object in a provided endianness
        /// </summary>
        /// <param name="bytes">bytes to be converted</param>
        /// <param name="offset">starting point of conversion to object</param>
        /// <param name="endianness">endianness of the conversion</param>
        /// <typeparam name="T">type of object</typeparam>
        /// <returns>An instantiated object with the provided parameters converted</returns>
        public static T ToObject<T>(
            this byte[] bytes,
            int offset = 0,
            Endianness endianness = Endianness.Default) => (T)(dynamic)bytes.ToObject(typeof(T), offset, endianness);

        /// <summary>
        /// convert a byte array into an object in a provided endianness
        /// </summary>
        /// <param name="bytes">bytes to be converted</param>
        /// <param name="type">type of object</param>
        /// <param name="offset">starting point of conversion to object</param>
        /// <param name="endianness">endianness of the conversion</param>
        /// <returns>An instantiated object with the provided parameters converted</returns>
        public static object ToObject(
            this byte[] bytes,
            Type type,
            int offset = 0,
            Endianness endianness = Endianness.Default)
        {
            if (type == typeof(byte)) return bytes[offset];
            if (type == typeof(sbyte)) return (sbyte)bytes[offset];
            if (type == typeof(string)) return bytes[offset..].DecodeAscii();

            var newBytes = bytes;
            if (Reverse(endianness))
            {
                var count = Math.Min(bytes.Length, TypeSizes[type]);
                newBytes = new byte[count];
                Array.Copy(bytes, offset, newBytes, 0, count);
                newBytes = newBytes.Reverse().ToArray();
            }

            try
            {
                return ToMethods[type].Invoke(null, new object[] { newBytes, newBytes == bytes ? offset : 0 });
            }
            catch (Exception e)
            {
                Log.Logger.Debug(e.Message, e);
            }

            return null;
        }

        /// <summary>
        /// reverses the bytes if needed for the given endianness and
        /// system endianness
        /// </summary>
        /// <param name="bytes">bytes to possibly reverse</param>
        /// <param name="order">the endianness determined needed to indicate of reverse</param>
        /// <returns>bytes possibly reversed</returns>
        [UnitTestCoverageExclude("Can only test one branch of this at a time")]
        public static byte[] SystemEndianness(this byte[] bytes, Endianness order) =>
            (order == Endianness.Big && IsLittleEndian) ||
            (order == Endianness.Little && !IsLittleEndian) ? bytes.Reverse().ToArray() : bytes;

        /// <summary>
        /// Interpret a empty-terminated ascii encoded buffer to a string [UTF-8].
        /// </summary>
        /// <param name="buffer">a null-terminated buffer containing UTF-8 encoded bytes.</param>
        /// <returns>A <see cref="string"/> containing the source bytes.</returns>
        public static string DecodeAscii(this byte[] buffer)
        {
            var byteTerm = Array.IndexOf(buffer, (byte)'\0', 0);
            byteTerm = byteTerm < 0 ? buffer.Length : byteTerm;
            return Encoding.UTF8.GetString(buffer, 0, byteTerm);
        }

        private static bool Reverse(this Endianness endianness) =>
            IsLittleEndian && endianness == Endianness.Big;

        private static byte[] ToEndianness(this byte[] bytes, Endianness endianness) =>
            Reverse(endianness) ? bytes.Reverse().ToArray() : bytes;
    }
}
