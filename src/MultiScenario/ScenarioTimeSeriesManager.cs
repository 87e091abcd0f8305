/*
 * Routes one scenario's time-series operations between a scenario container and a fallback
 * container. Deletions, property calls and sample saves always go to the scenario container,
 * whatever container argument is passed. Saving samples also records each series as an instance
 * held in that container. Reads then pick a container for each series: the scenario container if
 * the series is a recorded instance or explicitly belongs to the scenario, otherwise the fallback.
 * The base class builds both lookups in its constructor and shares the routing with the derived
 * manager.
 */
using System.Collections.Concurrent;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Scenario.MultiScenario;
/// <summary>
/// Implements ITimeSeriesManager to manage time series within the context of a MultiScenario data container.
/// </summary>
public class ScenarioTimeSeriesManager : ScenarioTimeSeriesManagerBase, ITimeSeriesManager
{
    private readonly TimeSeriesDataContainer _scenarioContainer;
    private readonly ITimeSeriesManager _timeSeriesManager;
    private readonly IScenarioTimeSeriesAssociatedManager _scenarioTimeSeriesAssociatedManager;

    /// <summary>
    /// Kept so saves can identify the scenario to the associated manager.
    /// </summary>
    private readonly Guid _scenarioId;

    public ScenarioTimeSeriesManager(ScenarioEntity scenario, 
        TimeSeriesDataContainer scenarioContainer, 
        TimeSeriesDataContainer fallbackContainer, 
        ITimeSeriesManager timeSeriesManager, 
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager)
        : base(scenario, scenarioContainer, fallbackContainer, timeSeriesByDataContainerRepository)
    {
        _scenarioContainer = scenarioContainer;
        _timeSeriesManager = timeSeriesManager;
        _scenarioId = scenario.Id;
        _scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
    }

    public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, 
        TimeSeriesDataSamplesDeletionOptions options, 
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // The dataContainer argument is not used; deletion always targets the scenario container,
        // as do the other forwarding methods below.
        return _timeSeriesManager.DeleteDataSamplesAsync(criteria, options, _scenarioContainer, cancellationToken);
    }

    public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria,
        TimeSeriesDataSamplesStatusRecordsDeletionOptions options, 
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        return _timeSeriesManager.DeleteDataSamplesStatusRecordsAsync(criteria, options, _scenarioContainer, cancellationToken);
    }

    public Task<ITimeSeriesProperties> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries,
        TimeSeriesDataContainer dataContainer, 
        CancellationToken cancellationToken = new CancellationToken())
    {
        return _timeSeriesManager.GetPropertiesAsync(timeSeries, _scenarioContainer, cancellationToken);
    }

    public Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, 
        ITimeSeriesPersistableProperties properties, 
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        return _timeSeriesManager.SavePropertiesAsync(timeSeries, properties, _scenarioContainer, cancellationToken);
    }

    public Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        var timeSeries = timeSeriesDataSamples.Select(x => x.TimeSeries).ToList();
        
        // Passes the scenario id, the series being saved and the scenario container to the
        // associated manager before anything is written.
        _scenarioTimeSeriesAssociatedManager.GetScenarioAuthorizedTimeSeries(_scenarioId, timeSeries, _scenarioContainer);
        // Recording the series before the save makes later reads in GetDataSamplesAsync resolve
        // them to the scenario container instead of the fallback.
        AddTimeSeriesInstancesToContainer(timeSeries);
        return _timeSeriesManager.SaveDataSamplesAsync(timeSeriesDataSamples, _scenarioContainer, cancellationToken);
    }

    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeriesList,
        InstantTimeSeriesQuery query, 
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // Each series is queried on its own because series in one call may resolve to different
        // containers. The single-item result list is unwrapped with [0]. Task.WhenAll keeps
        // results in input order, so if series A resolves to the scenario container and B to the
        // fallback, the result is still [A's samples, B's samples].
        var tasks = timeSeriesList
            .Select(async timeSeries =>
            {
                var queryContainer = GetQueryContainer(timeSeries);

               return (await _timeSeriesManager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>> { timeSeries }, query, queryContainer, cancellationToken)
                    .ConfigureAwait(false))[0];
            })
            .ToList();

        return await Task.WhenAll(tasks).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeriesList,
        IntervalTimeSeriesQuery query, 
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = new CancellationToken())
    {
        // Same per-series routing and ordering as the instant-query overload, applied to interval
        // queries.
        var tasks = timeSeriesList
            .Select(async timeSeries =>
            {
                var queryContainer = GetQueryContainer(timeSeries);

                return (await _timeSeriesManager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>> { timeSeries }, query, queryContainer, cancellationToken)
                    .ConfigureAwait(false))[0];
            })
            .ToList();

        return await Task.WhenAll(tasks).ConfigureAwait(false);
    }
}

public abstract class ScenarioTimeSeriesManagerBase
{
    private readonly TimeSeriesDataContainer _scenarioContainer;
    private readonly TimeSeriesDataContainer _fallbackContainer;
    /// <summary>
    /// Series the scenario lists as explicitly its own, keyed by Id; this set is fixed at
    /// construction.
    /// </summary>
    private readonly Dictionary<Guid, ITimeSeries> _timeSeriesWhichBelongsToScenario;
    /// <summary>
    /// Ids of series known to be held in the scenario container, with each id stored as both key
    /// and value. It is a concurrent dictionary because saves add ids after construction while
    /// reads check it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, Guid> _timeSeriesInstances;

    protected ScenarioTimeSeriesManagerBase(ScenarioEntity scenario, 
        TimeSeriesDataContainer scenarioContainer, 
        TimeSeriesDataContainer fallbackContainer, 
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository)
    {
        _scenarioContainer = scenarioContainer;
        _fallbackContainer = fallbackContainer;
        // ToDictionary throws if the scenario lists two series with the same Id.
        _timeSeriesWhichBelongsToScenario = scenario.GetTimeSeriesWhichExplicitlyBelongsToScenario().ToDictionary(ts => ts.Id, ts => ts as ITimeSeries);

        // Blocks on the repository call, so the constructor does not return until the container's
        // series ids are loaded.
        var timeSeriesIds = timeSeriesByDataContainerRepository
            .GetTimeSeriesIdByContainerIdAsync(scenarioContainer.Id)
            .GetAwaiter()
            .GetResult();

        _timeSeriesInstances = new ConcurrentDictionary<Guid, Guid>(timeSeriesIds
            .ToDictionary(i => i, i => i));
    }

    public bool IsTimeSeriesExplicitlyBelongsToScenario(Guid id)
    {
        return _timeSeriesWhichBelongsToScenario!.ContainsKey(id);
    }

    protected TimeSeriesDataContainer GetQueryContainer(TimeSeriesBase timeSeries)
    {
        // For example, a series that was saved through this manager, or one the scenario lists
        // explicitly, is read from the scenario container, and any other series is read from the
        // fallback.
        return _timeSeriesInstances.ContainsKey(timeSeries.Id) ||
               IsTimeSeriesExplicitlyBelongsToScenario(timeSeries.Id) 
            ? _scenarioContainer 
            : _fallbackContainer;
    }

    protected void AddTimeSeriesInstancesToContainer(IEnumerable<ITimeSeries> timeSeries)
    {
        foreach (var ts in timeSeries)
        {
            // TryAdd skips ids already present, so saving the same series again leaves the set
            // unchanged.
            _timeSeriesInstances.TryAdd(ts.Id, ts.Id);
        }
    }
}
