/*
 * Records an outer boundary ring and internal hole rings from the boom position in the gateway
 * state, sampling on a background loop while recording is on. Each sample goes to either the
 * boundary list or the open internal list, depending on recordInternal, and may prune the middle
 * of the last three points when the turn there is too shallow. SaveBoundary closes any open rings,
 * builds a BoundaryMap with one region whose holes are the closed internal rings, upserts it,
 * starts fresh lists and adds the map's path to the spray session. Events report recorded, pruned
 * and cleared points and completed saves.
 */
using Solriren.Data.Database.Repository;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.State;
using Solriren.Shared.Attributes;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Microsoft.Extensions.Options;

namespace Solriren.Domain.Mapping.Boundary; using Region = Solriren.Shared.Models.Mapping.Boundaries.Region;

[UnitTestCoverageExcludeAttribute("Deferred for expediency")]
public class BoundaryMapRecorderService : IBoundaryMapRecorderService
{
    private readonly IBoundaryMapRepository repository;
    private readonly ISpraySessionService spraySessionService;
    private readonly IGatewayService gatewayService;
    private CancellationTokenSource tokenSource;
    private BoundaryMap boundaryMap = new BoundaryMap();
    /// <summary>
    /// Fetched once in the constructor; every later sample reads this same instance's fields rather
    /// than fetching the state again.
    /// </summary>
    private GatewayState state;
    private int minimumResolution;
    private List<(double x, double y)> boundary;
    private List<List<(double x, double y)>> internals;
    private List<(double x, double y)> internalPoints;
    private Status status = Status.OFF;
    private double minimumAngle;
    private int frequency;
    private Side side;
    private bool recordInternal;

    public BoundaryMapRecorderService(IOptions<BoundaryMapRecorderSettings> options,
        ISpraySessionService spraySessionService, 
        IBoundaryMapRepository repository,
        IGatewayService gatewayService)
    {

        this.spraySessionService = spraySessionService;
        this.repository = repository;
        this.gatewayService = gatewayService;

        this.state = this.gatewayService.GetState();

        // Defaults the setpoints to the outermost nozzles when neither is set, e.g. NozzleLocY of
        // [-3000, 0, 3000] gives Left -3000 and Right 3000. This writes into the shared state
        // object itself.
        if (state.LeftSetpoint  == 0 &&
            state.RightSetpoint == 0 &&
            state.NozzleLocY.Length != 0)
        {
            state.LeftSetpoint = state.NozzleLocY.Min();
            state.RightSetpoint = state.NozzleLocY.Max();
        }

        this.minimumResolution = spraySessionService.GetCurrentSpraySession().MinimumResolution;
        this.boundary = new List<(double, double)>();
        this.internals = new List<List<(double, double)>>();
        this.internalPoints = new List<(double, double)>();
        this.minimumAngle = options.Value.MinimumAngle;
        this.frequency = options.Value.Frequency;
        this.side = Side.Right;
    }

    public event BoundaryMapEventHandlers.BoundaryPointRecorded BoundaryPointRecorded;
    public event BoundaryMapEventHandlers.BoundaryPointPruned BoundaryPointPruned;
    public event BoundaryMapEventHandlers.ClearBoundaryPoints ClearBoundaryPoints;
    public event BoundaryMapEventHandlers.BoundarySaved BoundarySaved;

    public IEnumerable<(double, double)> GetBoundaryPoints()
    {
        return boundary;
    }

    /// <summary>
    /// Returns a new outer list holding the closed rings with the still-open ring appended last;
    /// the inner lists are the live ones, not copies.
    /// </summary>
    public IEnumerable<IEnumerable<(double, double)>> GetInternalPoints()
    {
        List<List<(double, double)>> i = new List<List<(double, double)>>(internals);
        i.Add(internalPoints);
        return i;
    }

    /// <summary>
    /// Status is the enum name (OFF, ON or PAUSED) and Side is 0 for left, 1 for right. The lists
    /// are handed out live, so a later save replaces them while a discard empties them.
    /// </summary>
    public RecorderStatus GetStatus()
    {
        return new RecorderStatus
        {
            Status = status.ToString("G"),
            Side = side == Side.Left ? 0 : 1,
            Internal = recordInternal,
            SaveEnabled = boundary.Any() || internals.Any(i => i.Any()) || internalPoints.Any(),
            BoundaryPoints = boundary,
            InternalPoints = internalPoints,
            Internals = internals,
            LeftSetpoint = state.LeftSetpoint,
            RightSetpoint = state.RightSetpoint
        };
    }

    public void SetSide(int side)
    {
        // Any value other than 0 selects the right side.
        this.side = side == 0 ? Side.Left : Side.Right;
    }

    public void SetRecordInternal(bool flag)
    {
        // If changing from internal to outside, close the open region
        if (recordInternal && !flag)
        {
            CloseInternalRegion();
        }
        this.recordInternal = flag;
    }

    /// <summary>
    /// Closes the ring by repeating its first point, reports that point, moves the list into
    /// internals and starts a new empty one. Does nothing when the open ring is empty.
    /// </summary>
    public void CloseInternalRegion()
    {
        if (internalPoints.Any())
        {
            internalPoints.Add(internalPoints[0]);
            this.BoundaryPointRecorded?.Invoke(this, new BoundaryPointRecordedArgs(internalPoints[0], true));
            internals.Add(internalPoints);
            internalPoints = new List<(double x, double y)>();
        }
    }

    public void StartRecording()
    {
        // From OFF or PAUSED a new token and loop are started; points already recorded are kept,
        // so a resumed recording keeps appending to the same lists.
        if (status != Status.ON)
        {
            status = Status.ON;
            tokenSource = new CancellationTokenSource();
            CancellationToken token = tokenSource.Token;
            Task.Run(() => Record(token));
        }
    }

    public void PauseRecording()
    {
        this.status = Status.PAUSED;
        // The loop exits the next time it checks the token, which is after its current delay has
        // run out.
        tokenSource?.Cancel();
    }

    public void SaveBoundary(string name, string mapName, int boundaryType)
    {
        // Closing any open internal ring first makes sure it is included among the holes below.
        SetRecordInternal(false);
        this.status = Status.OFF;
        tokenSource?.Cancel();
        
        
        // Closes the outer ring by repeating its first point; an empty boundary instead gets two
        // (0, 0) points, so boundary[0] below always exists.
        if (boundary.Count > 0)
        {
            boundary.Add(boundary[0]);
        }
        else
        {
            boundary.Add((0, 0));
            boundary.Add((0, 0));
        }
        this.BoundaryPointRecorded?.Invoke(this, new BoundaryPointRecordedArgs(boundary[0], false));

        // This local shadows the field of the same name; the stored path is the map's name.
        var boundaryMap = new BoundaryMap
        {
            Name = name,
            OriginPoint = new Coordinate
            {
                Y = state.GpsLatOrigin,
                X = state.GpsLongOrigin
            },
            Path = name, 
            Regions = new List<Region>()
        };

        Region region = new Region
        {
            SprayType = boundaryType,
            Boundary = new ShapePath(boundary.Select(p => new Coordinate {X = p.x, Y = p.y}).ToList()),
            Holes = new List<ShapePath>()
        };

        foreach (var internalList in internals)
        {
            region.Holes.Add(new ShapePath(internalList.Select(p =>
                new Coordinate { X = p.x, Y = p.y }).ToList()));
        }

        boundaryMap.Regions.Add(region);

        // Blocks until the upsert finishes, so the lists are not reset until the map has been
        // stored.
        repository.UpsertBoundaryMap(boundaryMap).Wait();

        // Reset for a new recording
        this.boundary = new List<(double x, double y)>();
        this.internalPoints = new List<(double x, double y)>();
        this.internals = new List<List<(double x, double y)>>();

        // Update the spray session
        ISet<string> paths = spraySessionService.GetCurrentSpraySession().BoundaryMapPaths;
        // The paths come from a set, so saving under a name that is already present adds no
        // duplicate.
        paths.Add(boundaryMap.Path);
            
        spraySessionService.SetBoundaryMaps(paths.ToArray(), mapName);
        this.ClearBoundaryPoints?.Invoke(this, new EventArgs());
        this.BoundarySaved?.Invoke(this, paths.ToArray());
    }

    public void DiscardBoundary()
    {
        this.status = Status.OFF;
        tokenSource?.Cancel();
        // Clearing in place also empties any lists handed out earlier by GetStatus.
        boundary.Clear();
        internalPoints.Clear();
        internals.Clear();
        this.ClearBoundaryPoints?.Invoke(this, new EventArgs());
    }

    private async Task Record(CancellationToken token)
    {
        while (!token.IsCancellationRequested)
        {
            // The flag is read once, so the add, the event and the pruning below all use the same
            // list even if the flag changes partway through the iteration.
            bool isInternal = recordInternal;
            int setpoint = side == Side.Right ? state.RightSetpoint : state.LeftSetpoint;
            var point = CalculatePosition(setpoint);
            if (isInternal)
            {
                internalPoints.Add((point.Item1, point.Item2));
            }
            else
            {
                boundary.Add((point.Item1, point.Item2));
            }
            BoundaryPointRecorded?.Invoke(this, new BoundaryPointRecordedArgs((point.Item1, point.Item2), isInternal));
            PrunePoints(isInternal);
            // The delay is not given the token, so a cancel takes effect only after the full wait.
            await Task.Delay(frequency);
        }
    }

    private void PrunePoints(bool isInternal)
    {
        // Only the newest three points are checked on each sample: a is the newest, b the middle
        // one and c the oldest.
        List<(double x, double y)> points = isInternal ? internalPoints : boundary;
        int count = points.Count;
        if (count < 3)
        {
            return;
        }
        var a = points[count - 1];
        var b = points[count - 2];
        var c = points[count - 3];

        var angle = CalculateAngle(a, b, c);
        if (angle < minimumAngle)
        {
            // Removes the middle point b, so nearly straight runs collapse to their end points as
            // sampling goes on.
            points.RemoveAt(points.Count - 2);
            BoundaryPointPruned?.Invoke(this, new BoundaryPointPrunedArgs(b, isInternal));
        }
    }

    /// <summary>
    /// Returns, in radians, how far the path turns at b: the bearings b to c and b to a are taken
    /// with Atan2(dx, dy), and their difference is compared with a straight line. For c=(0,0),
    /// b=(1,0), a=(2,0) the bearings are -π/2 and π/2, so the angle is -π and the result is 0; for
    /// a=(1,1) the result is π/2. A difference of exactly 0, meaning a and c lie in the same
    /// direction from b, also returns 0.
    /// </summary>
    private double CalculateAngle(
        (double x, double y) a,
        (double x, double y) b,
        (double x, double y) c)
    {
        double d = (c.x - b.x);
        double e = (c.y - b.y);
        double f = (a.x - b.x);
        double g =  (a.y - b.y);
        double angle = Math.Atan2(d, e) -  Math.Atan2(f, g);
        double result = (angle == 0) ? 0 : Math.Abs(Math.PI - Math.Abs(angle));
        return result;
    }

    private (int, int) CalculatePosition(int setpoint)
    {
        int N = state.BoomPositionN;

        // Integer arithmetic throughout, so the division truncates toward zero. For N=5000,
        // setpoint=3000 and BoomPositionDe=500 this gives 5000 + (-1500000)/1000 = 3500.
        int lat = N + (0 - setpoint * state.BoomPositionDe) / 1000;

        int E = state.BoomPositionE;

        int lon = E + (0 + setpoint * state.BoomPositionDn) / 1000;

        // The result is ordered (x, y), i.e. longitude before latitude.
        return (lon, lat);
    }

    private enum Side
    {
        Left, Right
    }

    private enum Status
    {
        OFF,
        ON,
        PAUSED
    }
}
