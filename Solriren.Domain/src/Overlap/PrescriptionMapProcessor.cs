using System;
using Solriren.Domain.Gateway.Types;
using Solriren.Shared.Models.Mapping.Boundaries;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;

namespace Solriren.Domain.Overlap;

using Mapping;
using Mapping.Messages;

[UnitTestCoverageExclude("Deferred for expediency")]
public static class PrescriptionMapProcessor
{
    /// <summary>
    /// Only nozzles that are spraying get a rate, and only when the cycle targets a prescription;
    /// with no map, nothing in the state is changed.
    /// </summary>
    public static void Process(CycleState state, PrescriptionMap prescriptionMap)
    {
        if (prescriptionMap == null || !state.TargetRateType.Equals(TargetRateType.PrescriptionTarget))
        {
            return;
        }

        for (int i = 0; i < state.NozzleMax; i++)
        {
            if (!state.NozzleSpray[i])
            {
                continue;
            }

            Shared.Models.Position position = state.NozzlePositionWithLookahead[i];

            Coordinate nozzlePointCoordinate = new Coordinate()
            {
                X = position.X,
                Y = position.Y
            };

            // The first region whose boundary holds the nozzle wins, so list order decides
            // overlaps; later regions are never checked for that nozzle.
            for(int j = 0; j < prescriptionMap?.Regions.Count; j++)
            {
                var region = prescriptionMap.Regions[j];

                bool isInside = region.Boundary.IsPointInPolygon(nozzlePointCoordinate);
                if (!isInside) continue;

                //point is inside the polygon, check if we have holes in the boundary (region)
                // and if the point is inside any holes, which would make it not valid for its prescription
                int insideHolesCount = 0;
                foreach (var hole in region.Holes)
                {
                    bool isInsideHole = hole.IsPointInPolygon(nozzlePointCoordinate);
                    if (isInsideHole)
                        insideHolesCount += 1;
                }

                // An even count of containing holes leaves the point filled, e.g. inside a hole
                // within a hole (2) keeps the region's rate, inside one hole (1) does not.
                if (insideHolesCount % 2 == 0)
                {
                    //Now since we can apply, let us bring in the applicationRate
                    state.NozzlePrescriptionRate[i] = region.Value;
                }

                // Stops the search even when a hole excluded the point, so an overlapping later
                // region cannot supply a rate.
                break;
            }
        }
    }
}
