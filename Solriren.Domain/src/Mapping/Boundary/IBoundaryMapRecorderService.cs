/*
 * Declares a contract for recording a boundary as latitude/longitude points, with events for
 * recorded, pruned and cleared points and for a saved boundary. Recording is started or paused,
 * then either saved under a name or discarded.
 */
using Solriren.Shared.Models.Mapping.Boundaries;

namespace Solriren.Domain.Mapping.Boundary;

public interface IBoundaryMapRecorderService
{
    event BoundaryMapEventHandlers.BoundaryPointRecorded BoundaryPointRecorded;

    event BoundaryMapEventHandlers.BoundaryPointPruned BoundaryPointPruned;

    event BoundaryMapEventHandlers.ClearBoundaryPoints ClearBoundaryPoints;

    event BoundaryMapEventHandlers.BoundarySaved BoundarySaved;

    IEnumerable<(double latitude, double longitude)> GetBoundaryPoints();

    /// <summary>
    /// Returns nested sequences, so internal points come grouped, unlike the flat list from
    /// GetBoundaryPoints.
    /// </summary>
    IEnumerable<IEnumerable<(double latitude, double longitude)>> GetInternalPoints();

    RecorderStatus GetStatus();

    void SetSide(int side);

    void SetRecordInternal(bool flag);

    void StartRecording();

    void PauseRecording();

    void SaveBoundary(string name, string mapName, int boundaryType);

    void DiscardBoundary();
}
