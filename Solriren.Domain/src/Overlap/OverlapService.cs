/*
 * Runs a timed loop that, once enough gateway state deltas have arrived, copies the shared
 * GatewayState into a new CycleState each cycle. Coverage, boundary and prescription processors
 * then decide nozzle output, and the result is written back to the gateway. Cells sprayed this
 * cycle, plus backfill cells interpolated between the previous and current boom positions, go into
 * a concurrent buffer keyed by grid cell. Cells recorded far behind the tractor are flushed into
 * the coverage table that later cycles read. Map, unit and boundary-ignore changes arrive through
 * event handlers and take effect on the next cycle.
 */
using System.Collections;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Reflection;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Gateway.Types;
using Solriren.Domain.Mapping;
using Solriren.Domain.Mapping.Boundary;
using Solriren.Domain.Mapping.Messages;
using Solriren.Domain.Mapping.Prescription;
using Solriren.Shared.Attributes;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models;
using Solriren.Shared.Models.Mapping.Boundaries;
using Microsoft.Extensions.Options;

namespace Solriren.Domain.Overlap;
[UnitTestCoverageExclude("Deferred until further time can be invested")]
public class OverlapService : IOverlapService, IGatewaySubscriber, IDisposable
{
	/// <summary>
	/// Number of gateway deltas ReceiveGatewayStateDelta must count before Run leaves its startup
	/// wait.
	/// </summary>
	private const int WaitForStartupMessages = 10;

	/// <summary>
	/// Upper bound on interpolation steps in BackFill; a jump that needs this many steps or more
	/// produces no backfill at all.
	/// </summary>
	private const int MaxStepsCutOff = 1000;

	private readonly IGatewayService gatewayService;

	private readonly IRegionService regionService;

	private readonly ISpraySessionService spraySessionService;

	/// <summary>
	/// Recently sprayed cells keyed by snapped grid coordinate; each item keeps the tractor
	/// position when the cell was last raised and the highest spray value seen, until UpdateBuffer
	/// moves it into coverageTable.
	/// </summary>
	private readonly ConcurrentDictionary<(int X, int Y), OverlapBufferItem> buffer = new ConcurrentDictionary<(int, int), OverlapBufferItem>();

	/// <summary>
	/// Serializes updates to coverageTable inside AddCoverage.
	/// </summary>
	private readonly object coverageLock = new object();

	/// <summary>
	/// Live gateway state; each cycle builds a new CycleState from it rather than reading it
	/// directly.
	/// </summary>
	private readonly GatewayState gatewayState;

	/// <summary>
	/// Target cycle period in milliseconds, taken from the gateway subscription interval; Run
	/// sleeps whatever part of it the cycle did not use.
	/// </summary>
	private readonly ushort maxCycleTime;

	/// <summary>
	/// Selects the conversion factor in UpdateGatewayValues; replaced by
	/// HandlePrescriptionUnitsChanged.
	/// </summary>
	private string prescriptionUnits = "Gallons/Acre";

	/// <summary>
	/// Snapshot for the current cycle; null until the first loop iteration of Run.
	/// </summary>
	private CycleState? state;

	private Solriren.Shared.Models.Mapping.Boundaries.ComposableBoundaryMap? boundaryMap;

	private PrescriptionMap? prescriptionMap;

	private TractorLocation? position;

	/// <summary>
	/// Coverage per grid cell: keys are (X, Y) tuples, values are boxed doubles holding the highest
	/// spray applied; loaded from regionService when Run starts.
	/// </summary>
	private Hashtable coverageTable = new Hashtable();

	/// <summary>
	/// Passed to BoundaryMapProcessor each cycle; set from the spray session's boundary-ignore
	/// event.
	/// </summary>
	private bool overlapBoundary;

	/// <summary>
	/// Counted up to WaitForStartupMessages by incoming deltas and reset when Run ends, so a later
	/// Run waits again.
	/// </summary>
	private int startupMessagesReceived = 0;

	/// <summary>
	/// Grid cell size used for snapping and stepping; read from the spray session when Run starts,
	/// so it is zero before then.
	/// </summary>
	private int minimumResolution;

	private bool consoleDebug;

	private bool useSeparableOverlapDistances;

	/// <summary>
	/// At least 1000, or twice the boom width when that is larger; e.g. a boom width of 600 gives
	/// 1200. It reads state, so it needs a completed cycle first.
	/// </summary>
	public int RegionSize
	{
		get
		{
			return (int)Math.Max(1000u, state.BoomWidth * 2u);
		}
	}

	public event OverlapEventHandlers.OverlapCycleCompleteHandler? OverlapCycleComplete;

	public OverlapService(IOptions<OverlapServiceSettings> overlapSettings, IOptions<GatewayServiceSettings> gatewaySettings, IGatewayService gatewayService, IRegionService regionService, IBoundaryMapService boundaryMapService, IPrescriptionMapService prescriptionMapService, ISpraySessionService spraySessionService)
	{
		this.gatewayService = gatewayService;
		this.regionService = regionService;
		this.spraySessionService = spraySessionService;
		gatewayState = this.gatewayService.GetState();
		maxCycleTime = gatewaySettings.Value.SubscriptionInterval;
		consoleDebug = gatewaySettings.Value.ConsoleDebug;
		useSeparableOverlapDistances = overlapSettings.Value.EnableSeparableOverlapDistances;
		// Subscribes with the property names from GetSubscriptionProperties so the gateway
		// forwards deltas for those fields.
		this.gatewayService.Subscribe(this, GetSubscriptionProperties(), 1);
		boundaryMapService.BoundaryMapsChanged += HandleBoundaryMapsChange;
		prescriptionMapService.CurrentPrescriptionMapChanged += PrescriptionMapServiceOnCurrentPrescriptionMapChanged;
		spraySessionService.SpraySessionPrescriptionMapUnitsChanged += HandlePrescriptionUnitsChanged;
		spraySessionService.SpraySessionBoundaryIgnoreChanged += HandleBoundaryIgnoreChanged;
	}

	public async Task Run(CancellationToken cancellationToken)
	{
		// Polls once a second so the gateway state holds received values before the first snapshot
		// is taken.
		while (startupMessagesReceived < WaitForStartupMessages)
		{
			await Task.Delay(1000);
		}
		SpraySession currentSpraySession = spraySessionService.GetCurrentSpraySession();
		minimumResolution = spraySessionService.GetCurrentSpraySession().MinimumResolution;
		CycleState oldState = null;
		// state is null on a first Run; on a repeated Run it still holds the last cycle, so
		// position is refreshed from it.
		if (state != null)
		{
			UpdatePosition();
		}
		// Coverage stored earlier in this spray session seeds the table, so earlier passes count
		// as covered.
		coverageTable = await regionService.GetOverlapperCoverage(spraySessionService.GetCurrentSpraySession().SpraySessionId);
		// Counts cycles in which the tractor position changed; buffering and the completion event
		// begin only after more than five.
		int cyclesAfterWheels = 0;
		TractorLocation oldPositionTemp = position;
		while (!cancellationToken.IsCancellationRequested)
		{
			try
			{
				Stopwatch sw = Stopwatch.StartNew();
				oldState = state;
				// The previous cycle's heading is carried into the new snapshot; it is zero on the
				// first cycle.
				double fusionHeading = oldState?.FusionHeading ?? 0;
				state = new CycleState(gatewayState, fusionHeading, minimumResolution);
				// With no previous snapshot, BackFill compares the state with itself, so every
				// boom delta is zero.
				if (oldState == null)
				{
					oldState = state;
				}
				UpdatePosition();
				// When state.ConnectedToSwathPro is set, the coverage processor is skipped and no
				// spray coordinates are recorded for the cycle.
				if (!state.ConnectedToSwathPro)
				{
					CoverageOverlapProcessor.Process(state, ref coverageTable, useSeparableOverlapDistances);
				}
				if (!state.ConnectedToSwathPro)
				{
					state.SprayedCoordinates = GetSprayCoordinates();
				}
				else
				{
					state.SprayedCoordinates = new Dictionary<(int, int), SprayCoordinate>();
				}
				// BackFill moves oldState's boom positions while stepping, so oldState no longer
				// matches the previous cycle afterwards.
				Dictionary<(int X, int Y), SprayCoordinate> backfill = BackFill(oldState);
				List<SprayCoordinate> actualSpray = new List<SprayCoordinate>();
				// Until more than five moving cycles have passed, backfill is computed but nothing
				// enters the buffer.
				if (cyclesAfterWheels > 5)
				{
					actualSpray = UpdateBuffer(state.SprayedCoordinates, backfill);
				}
				BoundaryMapProcessor.Process(state, boundaryMap, overlapBoundary);
				PrescriptionMapProcessor.Process(state, prescriptionMap);
				// Runs every cycle regardless of the movement count, so nozzle bits reach the
				// gateway from the first cycle.
				UpdateGatewayValues();
				if (cyclesAfterWheels > 5)
				{
					MapCoordinateMessage message = new MapCoordinateMessage(position, actualSpray, null, state.NozzlePositionWithLookahead);
					this.OverlapCycleComplete?.Invoke(this, new OverlapCycleCompleteArgs(message));
				}
				else
				{
					// A change in either X or Y since the previous cycle counts as one moving
					// cycle.
					if (oldPositionTemp != null && (oldPositionTemp.X != position.X || oldPositionTemp.Y != position.Y))
					{
						cyclesAfterWheels++;
					}
					oldPositionTemp = position;
				}
				sw.Stop();
				long cycleTime = sw.ElapsedMilliseconds;
				if (cycleTime > 40 && consoleDebug)
				{
					Console.WriteLine($"Overlap Cycle[{state.NozzleMax}]: {cycleTime}ms");
				}
				// Sleeps the rest of the period; e.g. a 100 ms interval and 30 ms of work gives 70
				// ms, and an overrun clamps to zero.
				await Task.Delay((int)Math.Max(0L, maxCycleTime - cycleTime));
			}
			catch (Exception e)
			{
				// A failed cycle is logged, then the loop waits a full period and continues until
				// cancellation.
				Console.Error.WriteLine("An overlap cycle failed: " + e.Message);
				await Task.Delay(maxCycleTime);
			}
		}
		// Reset so that a later call to Run waits for fresh startup deltas.
		startupMessagesReceived = 0;
	}

	public void ReceiveGatewayStateDelta(GatewayStateDelta delta)
	{
		// Only counts deltas; the cycle reads gatewayState itself, so the delta content is not
		// used here.
		if (startupMessagesReceived < WaitForStartupMessages)
		{
			startupMessagesReceived++;
		}
	}

	public void Dispose()
	{
		gatewayService.DetachSubscriber(this);
	}

	/// <summary>
	/// Steps the previous boom position toward the current one and records cells under each active
	/// nozzle at every step, so cells passed between two cycles are still marked. A change in
	/// nozzle count, or zero nozzles, gives an empty result.
	/// </summary>
	private Dictionary<(int X, int Y), SprayCoordinate> BackFill(CycleState previousState)
	{
		Dictionary<(int, int), SprayCoordinate> backfillSpray = new Dictionary<(int, int), SprayCoordinate>();
		if (previousState.NozzleMax != state.NozzleMax || state.NozzleMax == 0)
		{
			return backfillSpray;
		}
		int dN = state.BoomPositionN - previousState.BoomPositionN;
		int dE = state.BoomPositionE - previousState.BoomPositionE;
		int dDn = state.BoomPositionDn - previousState.BoomPositionDn;
		int dDe = state.BoomPositionDe - previousState.BoomPositionDe;
		double backDelta = Math.Sqrt(Math.Pow(previousState.NozzlePosition[0].X - state.NozzlePosition[0].X, 2.0) + Math.Pow(previousState.NozzlePosition[0].Y - state.NozzlePosition[0].Y, 2.0));
		double forwardDelta = Math.Sqrt(Math.Pow(previousState.NozzlePosition[previousState.NozzleMax - 1].X - state.NozzlePosition[state.NozzleMax - 1].X, 2.0) + Math.Pow(previousState.NozzlePosition[previousState.NozzleMax - 1].Y - state.NozzlePosition[state.NozzleMax - 1].Y, 2.0));
		double posDelta = Math.Max(backDelta, forwardDelta);
		// The step count is the larger travel of the first and last nozzle divided by half the
		// resolution; e.g. 250 travel at resolution 50 gives 250 / 25 = 10 steps.
		int count = (int)(posDelta / (minimumResolution / 2));
		if (count < MaxStepsCutOff)
		{
			for (int c = 0; c < count; c++)
			{
				// Each step adds an integer share of the total boom motion to previousState, then
				// recomputes its nozzle positions.
				previousState.BoomPositionN += dN / count;
				previousState.BoomPositionE += dE / count;
				previousState.BoomPositionDn += dDn / count;
				previousState.BoomPositionDe += dDe / count;
				previousState.CalculateNozzlePositions();
				for (int n = 0; n < previousState.NozzleMax; n++)
				{
					// Nozzles that are switched off or have a zero duty cycle add no cells.
					if (!previousState.NozzleSpray[n] || previousState.NozzleAADutyCycle[n] == 0)
					{
						continue;
					}
					SprayData nozzleData = previousState.AppliedSprayData[n];
					List<(int X, int Y)> nozzleCoordinates = GetNozzleCoordinates(n, previousState);
					if (nozzleData != null)
					{
						// nozzleData is the object held in AppliedSprayData, so the average prior
						// coverage added here accumulates over the steps.
						nozzleData.Value += GetTotalSprayed(nozzleCoordinates);
						foreach (var coordinate in nozzleCoordinates)
						{
							// The first nozzle and step to reach a cell keep it.
							if (!backfillSpray.ContainsKey(coordinate))
							{
								backfillSpray.Add(coordinate, new SprayCoordinate
								{
									X = coordinate.X,
									Y = coordinate.Y,
									Data = nozzleData
								});
							}
						}
					}
				}
			}
		}
		return backfillSpray;
	}

	/// <summary>
	/// Builds gateway property names from member-access lambdas, so renaming a GatewayState
	/// property also changes the subscription.
	/// </summary>
	private string[] GetSubscriptionProperties()
	{
		List<string> subscriptions = new List<Expression<Func<GatewayState, object>>>
		{
			(GatewayState p) => p.OverlapComp,
			(GatewayState p) => p.GroundSpeed,
			(GatewayState p) => p.FusionHeadingVectorEast,
			(GatewayState p) => p.FusionHeadingVectorNorth,
			(GatewayState p) => p.FusionPositionEast,
			(GatewayState p) => p.FusionPositionNorth,
			(GatewayState p) => p.BoomPositionN,
			(GatewayState p) => p.BoomPositionE,
			(GatewayState p) => p.BoomPositionDn,
			(GatewayState p) => p.BoomPositionDe,
			(GatewayState p) => p.NozzleAAAppRate,
			(GatewayState p) => p.NozzleAADutyCycle,
			(GatewayState p) => p.NozzleMax,
			(GatewayState p) => p.NozzleLocX,
			(GatewayState p) => p.NozzleLocY,
			(GatewayState p) => p.NozzleWidth,
			(GatewayState p) => p.NozzleErrorCode,
			(GatewayState p) => p.GpsLatOrigin,
			(GatewayState p) => p.GpsLongOrigin,
			(GatewayState p) => p.SidewardOverlapDistance,
			(GatewayState p) => p.BoundaryDistance,
			(GatewayState p) => p.OverlapRate,
			(GatewayState p) => p.LookAheadTime,
			(GatewayState p) => p.BoomPositionDirection,
			(GatewayState p) => p.BoomPositionRadius,
			(GatewayState p) => p.SystemRate1Index,
			(GatewayState p) => p.SystemRate1Index,
			(GatewayState p) => p.SystemRate1Target0,
			(GatewayState p) => p.SystemRate1Target1,
			(GatewayState p) => p.SystemRate1Target2
		}.Select(delegate(Expression<Func<GatewayState, object>> p)
		{
			// Boxing a value-typed property to object wraps the access in a Convert
			// UnaryExpression, which this unwraps; a plain MemberExpression goes through the
			// fallback branch.
			MemberExpression? obj = (p.Body as UnaryExpression)?.Operand as MemberExpression;
			string name = ((!(obj is MemberExpression res)) ? ((p.Body as MemberExpression).Member as PropertyInfo) : (res.Member as PropertyInfo)).Name;
			return name;
		}).ToList();
		return subscriptions.ToArray();
	}

	private void UpdatePosition()
	{
		position = new TractorLocation
		{
			X = state.FusionPositionEast,
			Y = state.FusionPositionNorth,
			Heading = state.FusionHeading
		};
	}

	/// <summary>
	/// Builds per-nozzle SprayData for this cycle and maps every cell under each active nozzle to
	/// it. Nozzles with a zero duty cycle get a zeroed record and no cells; a cell under several
	/// nozzles keeps the lowest index.
	/// </summary>
	private Dictionary<(int, int), SprayCoordinate> GetSprayCoordinates()
	{
		Dictionary<(int, int), SprayCoordinate> sprayCoordinateData = new Dictionary<(int, int), SprayCoordinate>();
		double? maxPrescriptionRate = prescriptionMap?.Regions.Max((Solriren.Shared.Models.Mapping.Boundaries.Region r) => r.Value);
		for (int x = 0; x < state.NozzleMax; x++)
		{
			if (state.NozzleAADutyCycle[x] == 0)
			{
				state.AppliedSprayData[x] = new SprayData
				{
					State = 0,
					Value = 0.0,
					ErrorCode = state.NozzleErrorCode[x],
					TargetRate = 0.0
				};
				continue;
			}
			// Value starts at the nozzle's app rate and gains the average prior coverage of its
			// cells. TargetRate uses the cycle-wide rate when it is set, otherwise the nozzle's
			// prescription rate.
			SprayData sprayData = new SprayData
			{
				State = (state.NozzleReducedRate[x] ? 100 : 100),
				Value = state.NozzleAAAppRate[x],
				ErrorCode = state.NozzleErrorCode[x],
				TargetRate = (state.TargetRate ?? state.NozzlePrescriptionRate[x])
			};
			List<(int X, int Y)> points = GetNozzleCoordinates(x);
			sprayData.Value += GetTotalSprayed(points);
			state.AppliedSprayData[x] = sprayData;
			foreach (var coordinate in points)
			{
				if (!sprayCoordinateData.ContainsKey(coordinate))
				{
					sprayCoordinateData.Add(coordinate, new SprayCoordinate
					{
						X = coordinate.X,
						Y = coordinate.Y,
						Data = sprayData
					});
				}
			}
		}
		return sprayCoordinateData;
	}

	/// <summary>
	/// Returns each grid cell in a square reaching half the nozzle width plus one on every side.
	/// E.g. a nozzle at X 1000 with width 100 gives bounds 949 and 1051, snapped to the resolution,
	/// then stepped by the resolution; cs defaults to the current state.
	/// </summary>
	private List<(int X, int Y)> GetNozzleCoordinates(int index, CycleState? cs = null)
	{
		if (cs == null)
		{
			cs = state;
		}
		List<(int, int)> points = new List<(int, int)>();
		Position nozzlePos = cs.NozzlePosition[index];
		ushort nozzleWidth = cs.NozzleWidth[index];
		int xMin = (nozzlePos.X - nozzleWidth / 2 - 1).SnapToGrid(minimumResolution);
		int yMin = (nozzlePos.Y - nozzleWidth / 2 - 1).SnapToGrid(minimumResolution);
		int xMax = (nozzlePos.X + nozzleWidth / 2 + 1).SnapToGrid(minimumResolution);
		int yMax = (nozzlePos.Y + nozzleWidth / 2 + 1).SnapToGrid(minimumResolution);
		for (int x = xMin; x <= xMax; x += minimumResolution)
		{
			for (int y = yMin; y <= yMax; y += minimumResolution)
			{
				points.Add((x, y));
			}
		}
		return points;
	}

	/// <summary>
	/// Straight-line distance from the current fusion position, truncated to int.
	/// </summary>
	private int GetPointDelta(int x, int y)
	{
		double c = Math.Sqrt(Math.Pow(x - state.FusionPositionEast, 2.0) + Math.Pow(y - state.FusionPositionNorth, 2.0));
		return (int)c;
	}

	/// <summary>
	/// Offers backfill cells first, then current cells, and returns those that were new or raised a
	/// stored value. Buffered cells recorded more than 16000 from the current position are then
	/// moved into coverageTable.
	/// </summary>
	private List<SprayCoordinate> UpdateBuffer(Dictionary<(int X, int Y), SprayCoordinate> coords, Dictionary<(int X, int Y), SprayCoordinate> backfill)
	{
		List<SprayCoordinate> actualSpray = new List<SprayCoordinate>();
		foreach (KeyValuePair<(int, int), SprayCoordinate> coordinate in backfill)
		{
			if (AddToBuffer(coordinate.Key, coordinate.Value.Data.Value))
			{
				actualSpray.Add(coordinate.Value);
			}
		}
		foreach (KeyValuePair<(int, int), SprayCoordinate> coordinate in coords)
		{
			if (AddToBuffer(coordinate.Key, coordinate.Value.Data.Value))
			{
				actualSpray.Add(coordinate.Value);
			}
		}
		foreach (KeyValuePair<(int X, int Y), OverlapBufferItem> item in buffer)
		{
			if (GetPointDelta(item.Value.StartPointX, item.Value.StartPointY) > 16000)
			{
				AddCoverage((item.Key.X, item.Key.Y, item.Value.SprayApplied));
				buffer.TryRemove(item.Key, out _);
			}
		}
		return actualSpray;
	}

	/// <summary>
	/// True when the cell is new or the value exceeds the stored one; a raise also resets the
	/// recorded tractor position, keeping the cell buffered longer. Equal or lower values change
	/// nothing.
	/// </summary>
	private bool AddToBuffer((int X, int Y) key, double value)
	{
		if (!buffer.ContainsKey(key))
		{
			return buffer.TryAdd(key, new OverlapBufferItem(state.FusionPositionEast, state.FusionPositionNorth, value));
		}
		if (buffer.TryGetValue(key, out var originalitem) && value > originalitem.SprayApplied)
		{
			OverlapBufferItem updateValue = new OverlapBufferItem(state.FusionPositionEast, state.FusionPositionNorth, value);
			// TryUpdate replaces only if the stored item is still the one just read; otherwise it
			// returns false.
			return buffer.TryUpdate(key, originalitem, updateValue);
		}
		return false;
	}

	/// <summary>
	/// Sends one delta per cycle with seven apply words holding one bit per spraying nozzle.
	/// Converted prescription rates are added when a prescription target is active, and seven
	/// border words for reduced-rate nozzles when the sideward distance is non-negative.
	/// </summary>
	private void UpdateGatewayValues()
	{
		Dictionary<string, object> gatewayDelta = new Dictionary<string, object>();
		if (prescriptionMap != null && state.TargetRateType.Equals(TargetRateType.PrescriptionTarget))
		{
			double liters = 3785.41;
			double acres = 2.47105;
			double pounds = 8.3453;
			double conversion = 1.0;
			// Gallons/Acre gives 3785.41 × 2.47105 ≈ 9353.9, so a rate of 10 is sent as 93539
			// after truncation; Pounds/Acre divides that by 8.3453 to about 1120.9; other units
			// pass unchanged.
			double rate = prescriptionUnits switch
			{
				"Gallons/Acre" => liters * acres, 
				"Pounds/Acre" => 1.0 / pounds * liters * acres, 
				_ => conversion, 
			};
			uint[] convertedPrescriptionRate = state.NozzlePrescriptionRate.Select((double v) => (uint)(v * rate)).ToArray();
			gatewayDelta.Add("NozzleAppRate", convertedPrescriptionRate);
		}
		uint[] outputBits = new uint[7];
		for (byte i = 0; i < state.NozzleMax; i++)
		{
			if (state.NozzleSpray[i])
			{
				SetOverlapBit(i, ref outputBits);
			}
		}
		gatewayDelta.Add("OverlapApply0", outputBits[0]);
		gatewayDelta.Add("OverlapApply1", outputBits[1]);
		gatewayDelta.Add("OverlapApply2", outputBits[2]);
		gatewayDelta.Add("OverlapApply3", outputBits[3]);
		gatewayDelta.Add("OverlapApply4", outputBits[4]);
		gatewayDelta.Add("OverlapApply5", outputBits[5]);
		gatewayDelta.Add("OverlapApply6", outputBits[6]);
		if (state.SidewardOverlapDistance >= 0)
		{
			uint[] borderBits = new uint[7];
			for (byte i = 0; i < state.NozzleMax; i++)
			{
				if (state.NozzleReducedRate[i])
				{
					SetOverlapBit(i, ref borderBits);
				}
			}
			gatewayDelta.Add("OverlapBorder0", borderBits[0]);
			gatewayDelta.Add("OverlapBorder1", borderBits[1]);
			gatewayDelta.Add("OverlapBorder2", borderBits[2]);
			gatewayDelta.Add("OverlapBorder3", borderBits[3]);
			gatewayDelta.Add("OverlapBorder4", borderBits[4]);
			gatewayDelta.Add("OverlapBorder5", borderBits[5]);
			gatewayDelta.Add("OverlapBorder6", borderBits[6]);
		}
		gatewayService.SendAsync(new GatewayStateDelta(gatewayDelta));
	}

	private void SetOverlapBit(byte nozzle, ref uint[] bits)
	{
		// Nozzle 40 selects word 1; C# masks an int shift count to its low five bits, so it sets
		// bit 8.
		int leg = nozzle / 32;
		bits[leg] = bits[leg] | (uint)(1 << nozzle);
	}

	/// <summary>
	/// Keeps the larger of the stored and new values for a cell; stored values are read back with a
	/// cast to double.
	/// </summary>
	private void AddCoverage((int X, int Y, double SprayApplied) point)
	{
		lock (coverageLock)
		{
			if (coverageTable.ContainsKey((point.X, point.Y)))
			{
				if ((double)coverageTable[(point.X, point.Y)] < point.SprayApplied)
				{
					coverageTable[(point.X, point.Y)] = point.SprayApplied;
				}
			}
			else
			{
				coverageTable.Add((point.X, point.Y), point.SprayApplied);
			}
		}
	}

	/// <summary>
	/// Averages stored values over the points present in coverageTable; e.g. 3 of 9 points stored
	/// as 2, 4 and 6 give 4. Returns 0 when none are present.
	/// </summary>
	private double GetTotalSprayed(List<(int X, int Y)> points)
	{
		List<double> tempValues = new List<double>();
		foreach (var point in points)
		{
			if (coverageTable.ContainsKey(point))
			{
				tempValues.Add((double)coverageTable[point]);
			}
		}
		if (tempValues.Count > 0)
		{
			return tempValues.Average();
		}
		return 0.0;
	}

	private Task HandleBoundaryMapsChange(object? sender, BoundaryMapsChangedArgs e)
	{
		// An empty boundary map is stored as null, so BoundaryMapProcessor receives no map.
		boundaryMap = ((e.BoundaryMap.Regions.Count > 0) ? e.BoundaryMap : null);
		return Task.CompletedTask;
	}

	private Task PrescriptionMapServiceOnCurrentPrescriptionMapChanged(object? sender, PrescriptionMapChangedArgs args)
	{
		prescriptionMap = args.PrescriptionMap;
		return Task.CompletedTask;
	}

	private void HandleBoundaryIgnoreChanged(object? sender, bool ignore)
	{
		overlapBoundary = ignore;
	}

	private void HandlePrescriptionUnitsChanged(object? sender, string units)
	{
		prescriptionUnits = units;
	}
}
