namespace Solriren.Shared.Helpers
{
    using Attributes;

    /// <summary>
    /// Static helper for performing mathematical calculations specific
    /// to Lat/Long operations.
    /// </summary>
    public static class LatLongHelper
    {
        /// <summary>
        /// Fixed-point degrees with seven decimals: 473000000 becomes 47.3. The double divisor
        /// prevents integer truncation.
        /// </summary>
        private const double OriginScale = 10000000;

        /// <summary>
        /// Divide by 10000000 to get origin Lat/Long
        /// </summary>
        /// <param name="value">value to be divided</param>
        /// <returns>scaled value of origin.</returns>
        [UnitTestCoverageExclude("Deferred for expediency")]
        public static double ScaleOriginLatLong(int value) => value / OriginScale;
    }
}
