namespace Solriren.Shared.Extensions
{
    using System;
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Static class for 32bit unsigned integer based additions.
    /// </summary>
    public static class Int32UExtensions
    {
        #region UInt32 extensions

        /// <summary>
        /// Break down a 32-bit bitfield into a tuple.
        /// </summary>
        /// <typeparam name="T">Enumeration with bit indices as values.</typeparam>
        /// <param name="errorBits">32-bit bitwise field.</param>
        /// <returns>A tuple of lists of represented (Item1) and disabled (Item2) bit indices</returns>
        public static (List<string> FlagsInError, List<string> FlagsNotInError) GetErrorFlagTuple<T>(this uint errorBits)
        {
            var ret = (new List<string>(), new List<string>());
            // BitArray index n is bit n of the value only on little-endian machines, because
            // GetBytes follows system byte order. For example, 5 sets indices 0 and 2.
            var bits = new BitArray(BitConverter.GetBytes(errorBits));
            // Enum values must be int-backed and between 0 and 31. Otherwise the unboxing cast or
            // the BitArray indexer throws.
            foreach (int flagBit in Enum.GetValues(typeof(T)))
            {
                var flagName = Enum.GetName(typeof(T), flagBit);
                if (bits[flagBit]) ret.Item1.Add(flagName);
                else ret.Item2.Add(flagName);
            }

            return ret;
        }

        #endregion
    }
}
