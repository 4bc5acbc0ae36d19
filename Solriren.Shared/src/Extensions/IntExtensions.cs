namespace Solriren.Shared.Extensions
{
    using System;

    /// <summary>
    /// Static class for Integer based additions.
    /// </summary>
    public static class IntExtensions
    {
        #region Int32 extensions

        /// <summary>
        /// Performs snapping to grid on single val of tuple intending to represent a
        /// Lat/Long point.
        /// </summary>
        /// <param name="value">integer to be snapped</param>
        /// <param name="spacing">grid offset size</param>
        /// <returns>a point representing x/y coordinates for snapped location based on
        /// absolute 0/0</returns>
        public static int SnapToGrid(this int value, int spacing)
        {
            // Math.Round rounds halves to even, so with spacing 10, 15 snaps to 20 and 25 also
            // snaps to 20. A spacing of zero gives a non-finite double.
            var i = Math.Round(value / (double)spacing) * spacing;

            return (int)i;
        }

        /// <summary>
        /// Performs snapping to grid on tuple intending to represent a
        /// Lat/Long point.
        /// </summary>
        /// <param name="value">int tuple to be snapped on Item 1 and Item 2</param>
        /// <param name="spacing">grid offset size</param>
        /// <returns>a tuple representing x/y coordinates for snapped location based on
        /// absolute 0/0</returns>
        public static (int x, int y) SnapToGrid(this (int x, int y) value, int spacing)
        {
            // Each axis is snapped on its own against the same spacing, so the result lies on a
            // square grid anchored at 0/0.
            return (value.x.SnapToGrid(spacing), value.y.SnapToGrid(spacing));
        }

        #endregion
    }
}
