/*
 * Holds spray data keyed by (X, Y) for the cells of an axis-aligned box, plus any errors found
 * while building it. The box is fixed at construction. AddWithinBoundingBox keeps only points with
 * min ≤ X < max and min ≤ Y < max, and a later point for the same cell replaces the earlier one.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;

namespace Solriren.Domain.Mapping;

[UnitTestCoverageExclude("Deferred")]
public class Region
{
    public Region(int minX, int minY, int maxX, int maxY)
    {
        LowerLeftBound = new Position { X = minX, Y = minY };
        UpperRightBound = new Position { X = maxX, Y = maxY };
    }

    public ConcurrentDictionary<(int, int), SprayData> Coordinates { get; set; } = new ConcurrentDictionary<(int, int), SprayData>();

    public List<Solriren.Shared.Models.Error> Errors { get; set; } = new List<Solriren.Shared.Models.Error>();
    public Position LowerLeftBound { get; }
    public Position UpperRightBound { get; }
    /// <summary>
    /// Derived from the bounds, so X from 0 to 5000 gives a Width of 5000.
    /// </summary>
    public int Width => UpperRightBound.X - LowerLeftBound.X;
    public int Height => UpperRightBound.Y - LowerLeftBound.Y;

    public void AddWithinBoundingBox(ICollection<SprayCoordinate> sprayCoordinates)
    {
        foreach (var coord in sprayCoordinates.Where(c =>
                     c.X >= LowerLeftBound.X &&
                     c.Y >= LowerLeftBound.Y &&
                     c.X < UpperRightBound.X &&
                     c.Y < UpperRightBound.Y))
            Coordinates.AddOrUpdate((coord.X, coord.Y), coord.Data,
                (key, oldValue) => coord.Data);
    }
}
