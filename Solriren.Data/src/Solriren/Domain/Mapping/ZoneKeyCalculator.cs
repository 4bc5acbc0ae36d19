/*
 * Maps coordinates onto a square grid whose side is fieldChunkSize. A point's zone key is the
 * floored lower corner, written as "minX minY". A region's keys come from flooring its minimum,
 * ceiling its maximum, and stepping between the two.
 */
using Solriren.Shared.Attributes;
using System;
using System.Collections.Generic;

namespace Solriren.Domain.Mapping
{
    [UnitTestCoverageExcludeAttribute("Deferred")]
    public static class ZoneKeyCalculator
    {
        public static int ZoneValueMin(int fieldChunkSize, int coordinate)
        {
            // Uses floor rather than truncation, so negative values round down: with size 64,000,
            // 70,000 gives 64,000 and -1 gives -64,000.
            return (int)(Math.Floor(1.0 * coordinate / fieldChunkSize) * fieldChunkSize);
        }
        public static int ZoneValueMax(int fieldChunkSize, int coordinate)
        {
            return (int)(Math.Ceiling(1.0 * coordinate / fieldChunkSize) * fieldChunkSize);
        }
        public static string GetZoneKey(int fieldChunkSize, int x, int y)
        {
            var minX = ZoneValueMin(fieldChunkSize, x);
            var minY = ZoneValueMin(fieldChunkSize, y);

            return $"{minX} {minY}";
        }
        public static ICollection<string> GetZoneKeysForRegion(int fieldChunkSize, int minX, int minY, int maxX, int maxY)
        {
            var zoneKeySet = new HashSet<string>();
            minX = ZoneValueMin(fieldChunkSize, minX);
            minY = ZoneValueMin(fieldChunkSize, minY);
            maxX = ZoneValueMax(fieldChunkSize, maxX);
            maxY = ZoneValueMax(fieldChunkSize, maxY);
            // Example: with size 64,000, an x range of 70,000 to 130,000 becomes 64,000 to
            // 192,000, so the loop visits 64,000 and 128,000. The HashSet drops repeated keys.
            for (int x = minX; x < maxX; x += fieldChunkSize)
            {
                var roundX = (x / fieldChunkSize) * fieldChunkSize;
                for (int y = minY; y < maxY; y += fieldChunkSize)
                {
                    var roundY = (y / fieldChunkSize) * fieldChunkSize;
                    zoneKeySet.Add($"{roundX} {roundY}");
                }
            }
            return zoneKeySet;
        }
    }
}
