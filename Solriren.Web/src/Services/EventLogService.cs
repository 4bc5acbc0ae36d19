using MongoDB.Bson;
using MongoDB.Driver;
using Solriren.Data.Database.Repository;
using Solriren.Domain.Extensions;
using Solriren.Domain.Gateway;
using Solriren.Domain.Gateway.EventLogging;
using Solriren.Domain.Gateway.Models;
using Solriren.Domain.Gateway.State;
using Solriren.Domain.Mapping;
using Solriren.Shared.Extensions;
using Solriren.Shared.Models;

namespace Solriren.Web.Services;

/// <summary>
/// Keeps the gateway's system errors: it decodes the six error bit fields of the hub into the
/// current error state and writes each newly raised error to the event log.
/// </summary>
public class EventLogService : IEventLogService, IGatewaySubscriber
{
    private static readonly Dictionary<string, Func<uint, (List<string> FlagsInError, List<string> FlagsNotInError)>> ErrorFields = new()
    {
        { nameof(GatewayState.HubCoreBits), bits => bits.GetErrorFlagTuple<HubCoreErrors>() },
        { nameof(GatewayState.HubCommBits), bits => bits.GetErrorFlagTuple<NavAndCommunicationsErrors>() },
        { nameof(GatewayState.HubSubnetBits), bits => bits.GetErrorFlagTuple<VcmDropErrors>() },
        { nameof(GatewayState.HubSectBits), bits => bits.GetErrorFlagTuple<SectionalControlErrors>() },
        { nameof(GatewayState.SensBits), bits => bits.GetErrorFlagTuple<SensorActuatorErrors>() },
        { nameof(GatewayState.ProcessBits), bits => bits.GetErrorFlagTuple<ProcessErrors>() },
    };

    private readonly IEventLogRepository repository;
    private readonly IGatewayErrorRepository gatewayErrorRepository;
    private readonly ISpraySessionService spraySessionService;
    private readonly GatewayState state;
    private readonly ErrorState errorState = new();

    public EventLogService(IEventLogRepository repository, IGatewayErrorRepository gatewayErrorRepository, IGatewayService gatewayService, ISpraySessionService spraySessionService)
    {
        this.repository = repository;
        this.gatewayErrorRepository = gatewayErrorRepository;
        this.spraySessionService = spraySessionService;
        state = gatewayService.GetState();
        gatewayService.Subscribe(this, ErrorFields.Keys.ToArray());
    }

    public event EventLogChangeHandler.GatewaySystemErrorHandler GatewaySystemErrorChanged;

    public void ReceiveGatewayStateDelta(GatewayStateDelta delta)
    {
        foreach (var (field, bits) in delta.Where(d => ErrorFields.ContainsKey(d.Key)))
        {
            var (inError, notInError) = ErrorFields[field](Convert.ToUInt32(bits));
            List<Error> raised;
            lock (errorState)
            {
                notInError.ForEach(flag => errorState.Errors.Remove(flag));
                raised = inError.Where(flag => !errorState.Errors.ContainsKey(flag)).Select(NewError).ToList();
                raised.ForEach(error => errorState.Errors[error.ErrorCode] = error);
            }

            raised.ForEach(error => _ = RaiseAsync(error));
        }
    }

    public async Task<ICollection<LogEvent>> Find(List<SortDefinition<LogEvent>> logEventSorts, FilterDefinition<LogEvent> filter, int skip, int limit)
    {
        return await repository.Find(logEventSorts, filter, skip, limit);
    }

    public Task<long> Count(FilterDefinition<LogEvent> filter) => repository.CountAsync(filter);

    public ErrorState GetErrorState()
    {
        lock (errorState)
        {
            return new ErrorState { Errors = new Dictionary<string, Error>(errorState.Errors) };
        }
    }

    public async Task<List<Error>> GetFieldChunkSystemErrors(string zoneKey, string spraySessionId)
    {
        return (await repository.FindError(zoneKey, spraySessionId)).Select(e => e.ToError()).ToList();
    }

    private Error NewError(string flag) => new()
    {
        ErrorCode = flag,
        Description = gatewayErrorRepository.GetGatewayErrors().FirstOrDefault(e => e.ErrorCode == flag)?.Description ?? flag,
        Position = new Position { X = state.FusionPositionEast, Y = state.FusionPositionNorth },
        ErrorType = ErrorType.System,
    };

    /// <summary>
    /// Tells the listeners and writes the error to the log with its session and zone.
    /// </summary>
    private async Task RaiseAsync(Error error)
    {
        try
        {
            await (GatewaySystemErrorChanged?.Invoke(this, new GatewaySystemErrorArgs(error)) ?? Task.CompletedTask);
            var session = spraySessionService.GetCurrentSpraySession();
            await repository.UpsertLogEvent(new LogEvent
            {
                Id = ObjectId.GenerateNewId(),
                Timestamp = DateTime.UtcNow,
                Level = "Error",
                Properties = new Dictionary<string, object>
                {
                    { "ErrorType", error.ErrorType.ToString() },
                    { "ErrorCode", error.ErrorCode },
                    { "Description", error.Description },
                    { "FusionPositionEast", error.Position.X },
                    { "FusionPositionNorth", error.Position.Y },
                    { "SpraySessionId", session.SpraySessionId },
                    { "ZoneKey", ZoneKeyCalculator.GetZoneKey(session.FieldChunkSize, error.Position.X, error.Position.Y) },
                },
            });
        }
        catch (Exception e)
        {
            Serilog.Log.Error(e, "Gateway error {ErrorCode} was not logged", error.ErrorCode);
        }
    }
}
