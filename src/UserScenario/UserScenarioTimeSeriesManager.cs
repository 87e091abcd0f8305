/*
 * Routes time series reads and writes for one user scenario through a wrapped time series manager,
 * sending every save and delete to the scenario container whatever container the caller passes.
 * Reads are routed one series at a time. Series the base class reports as held in the scenario
 * container are read there. Others go to the parent scenario's manager when one was supplied, and
 * otherwise to the fallback container. Sample saves first push changes for series listed as
 * copyable, then register the series and write them.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <inheritdoc/>
public class UserScenarioTimeSeriesManager : UserScenarioTimeSeriesManagerBase, ITimeSeriesManager
{
    private readonly InfluxSimulationUserScenario influxSimulationUserScenario;
    /// <summary>
    /// Read only for series that are not in the scenario container, and only when no parent manager
    /// was supplied.
    /// </summary>
    private readonly TimeSeriesDataContainer fallbackContainer;
    /// <summary>
    /// Does the actual storage work; every call to it names either the scenario container or the
    /// fallback container explicitly.
    /// </summary>
    private readonly ITimeSeriesManager timeSeriesManager;
    /// <summary>
    /// Taken from the scenario's template once, and passed to the authorization lookup on each
    /// sample save.
    /// </summary>
    private readonly Guid templateId;
    private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager;
    /// <summary>
    /// Optional. When set, it takes over from the fallback container for series outside the
    /// scenario container and receives the caller's container unchanged.
    /// </summary>
    private readonly ITimeSeriesManager? parentTimeSeriesManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserScenarioTimeSeriesManager"/> class.
    /// </summary>
    /// <param name="influxSimulationUserScenario">The influx simulation user scenario automatizable that drives this instance.</param>
    /// <param name="scenarioContainer">The scenario container used to store time series data samples of user scenario.</param>
    /// <param name="fallbackContainer">The fallback container used to retrieve time series data samples of user scenario, when user scenario time series are not found in user scenario container.</param>
    /// <param name="timeSeriesManager">The time series manager in charge of populate user scenario time series relying on its own timestamp (useful in reporting, for copying non-simulation time series to user scenario container).</param>
    /// <param name="specializedRepositoriesFactory">The specialized repositories factory.</param>
    /// <param name="scenarioTimeSeriesAssociatedManager">The scenario time series associated manager.</param>
    /// <param name="timeSeriesByDataContainerRepository">The time series by DataContainer repository.</param>
    /// <param name="parentTimeSeriesManager">The time series manager of parent (simulation) scenario.</param>
    public UserScenarioTimeSeriesManager(
        InfluxSimulationUserScenario influxSimulationUserScenario,
        TimeSeriesDataContainer scenarioContainer,
        TimeSeriesDataContainer fallbackContainer,
        ITimeSeriesManager timeSeriesManager,
        ISpecializedRepositoriesFactory specializedRepositoriesFactory,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager,
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
        ITimeSeriesManager? parentTimeSeriesManager)
        : base(scenarioContainer, influxSimulationUserScenario.Template, specializedRepositoriesFactory, timeSeriesByDataContainerRepository)
    {
        this.influxSimulationUserScenario = influxSimulationUserScenario;
        this.fallbackContainer = fallbackContainer;
        this.timeSeriesManager = timeSeriesManager;
        // Cached so that each save reuses the template id without going back through the scenario
        // object.
        this.templateId = influxSimulationUserScenario.Template.Id;
        this.scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
        this.parentTimeSeriesManager = parentTimeSeriesManager;
    }

    /// <inheritdoc/>
    public Task<DeletedDataSamplesResult> DeleteDataSamplesAsync(TimeSeriesDataSamplesDeletionCriteria criteria, TimeSeriesDataSamplesDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // The caller's container is ignored, so deletion can only affect the scenario container
        // and never parent or fallback data.
        return timeSeriesManager.DeleteDataSamplesAsync(criteria, options, scenarioContainer, cancellationToken);
    }

    /// <inheritdoc/>
    public Task DeleteDataSamplesStatusRecordsAsync(TimeSeriesDataSamplesStatusRecordsDeletionCriteria criteria, TimeSeriesDataSamplesStatusRecordsDeletionOptions options, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // The container argument is ignored here too; status records are deleted only from the
        // scenario container.
        return timeSeriesManager.DeleteDataSamplesStatusRecordsAsync(criteria, options, scenarioContainer, cancellationToken);
    }

    /// <summary>
    /// Declared with new, so it hides the base member. The branch order sets the precedence:
    /// scenario container first, then parent manager, then fallback container.
    /// </summary>
    public new async Task<ITimeSeriesProperties?> GetPropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        if (IsTimeSeriesInScenarioContainer(timeSeries.Id))
        {
            return await timeSeriesManager.GetPropertiesAsync(timeSeries, scenarioContainer, cancellationToken).ConfigureAwait(false);
        }
        else if (parentTimeSeriesManager != null)
        {
            return await parentTimeSeriesManager.GetPropertiesAsync(timeSeries, dataContainer, cancellationToken).ConfigureAwait(false);
        }

        return await timeSeriesManager.GetPropertiesAsync(timeSeries, fallbackContainer, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public new async Task SavePropertiesAsync<TValue>(TimeSeriesBase<TValue> timeSeries, ITimeSeriesPersistableProperties properties, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // The series is registered before its properties are written, so it stays registered even
        // if the write below throws.
        AddTimeSeriesInstancesToContainer(new List<ITimeSeries>() { timeSeries });
        await timeSeriesManager.SavePropertiesAsync(timeSeries, properties, scenarioContainer, cancellationToken).ConfigureAwait(false);
    }

    /// <inheritdoc/>
    public new async Task<SavedDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesDataSamples<TValue>> timeSeriesDataSamples, TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        scenarioTimeSeriesAssociatedManager.GetScenarioAuthorizedTimeSeries(templateId, timeSeriesDataSamples.Select(x => x.TimeSeries), scenarioContainer);
        // Changes are pushed before the series are registered or stored, so if the push fails,
        // nothing is saved.
        await PushObservedTimeSeriesSimulationChanges(timeSeriesDataSamples, cancellationToken).ConfigureAwait(false);
        AddTimeSeriesInstancesToContainer(timeSeriesDataSamples.Select(x => x.TimeSeries));
        // The caller's container is ignored and the samples go to the scenario container.
        return await timeSeriesManager.SaveDataSamplesAsync<TValue>(timeSeriesDataSamples, scenarioContainer, cancellationToken).ConfigureAwait(false);
    }

    public new async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries,
        InstantTimeSeriesQuery query,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        // Results follow the input order. A series sent to the parent adds whatever entries the
        // parent returns, so the result count can differ from the input count.
        var ret = new List<TimeSeriesDataSamples<TValue>>();
        foreach (var serie in timeSeries)
        {
            if (IsTimeSeriesInScenarioContainer(serie.Id))
            {
                var values = await timeSeriesManager.GetDataSamplesAsync(serie, query, scenarioContainer, cancellationToken).ConfigureAwait(false);
                ret.Add(new TimeSeriesDataSamples<TValue>(serie, values));
            }
            else
            {
                if (parentTimeSeriesManager != null)
                {
                    // The single series is wrapped in a one-element list to use the parent's list
                    // overload, and it keeps the caller's container.
                    ret.AddRange(await parentTimeSeriesManager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>>() { serie }, query, dataContainer, cancellationToken).ConfigureAwait(false));
                }
                else
                {
                    // Unlike the interval overload, samples read from the fallback container here
                    // are returned without any time filtering.
                    var values = await timeSeriesManager.GetDataSamplesAsync(serie, query, fallbackContainer, cancellationToken).ConfigureAwait(false);
                    ret.Add(new TimeSeriesDataSamples<TValue>(serie, values));
                }
            }
        }
        return ret;
    }

    public new async Task<IReadOnlyList<TimeSeriesDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeries,
        IntervalTimeSeriesQuery query,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        // Uses the same routing as the instant overload. Only the fallback branch differs, by
        // filtering on simulation time.
        var ret = new List<TimeSeriesDataSamples<TValue>>();
        foreach (var serie in timeSeries)
        {
            if (IsTimeSeriesInScenarioContainer(serie.Id))
            {
                var values = await timeSeriesManager.GetDataSamplesAsync(serie, query, scenarioContainer, cancellationToken).ConfigureAwait(false);
                ret.Add(new TimeSeriesDataSamples<TValue>(serie, values));
            }
            else
            {
                if (parentTimeSeriesManager != null)
                {
                    ret.AddRange(await parentTimeSeriesManager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>>() { serie }, query, dataContainer, cancellationToken).ConfigureAwait(false));
                }
                else
                {
                    var values = await timeSeriesManager.GetDataSamplesAsync(serie, query, fallbackContainer, cancellationToken).ConfigureAwait(false);
                    // Both times must be strictly earlier than the simulation time. With a
                    // simulation time of 12:00, a sample at 11:00 updated at 11:30 is kept. One at
                    // 11:00 updated at 12:30 is dropped, and so is one at exactly 12:00.
                    values = values.Where(d => d.Time < influxSimulationUserScenario.SimulationTime && d.UpdatedTime < influxSimulationUserScenario.SimulationTime).ToReadOnlyCollection();
                    ret.Add(new TimeSeriesDataSamples<TValue>(serie, values));
                }
            }
        }
        return ret;
    }

    /// <summary>
    /// Selects the saved series whose changes must be pushed to the user scenario, identified by
    /// its own id rather than the template id.
    /// </summary>
    private async Task PushObservedTimeSeriesSimulationChanges(IEnumerable<ITimeSeriesDataSamples> series, CancellationToken cancellationToken)
    {
        // Series with no samples are skipped, as are series whose id is not a key of the base
        // class's copy list.
        var allowedToCopySeries = series.Where(s => s.DataSamples.Count > 0 && allowedTimeSeriesToCopy.ContainsKey(s.TimeSeries.Id));
        var serieListChange = allowedToCopySeries.Select(s => new TimeSeriesChange(s));
        // The filter and projection are deferred and run only when the push enumerates them. If no
        // series qualifies, an empty sequence is pushed.
        await PushTimeSeriesSimulationChanges(influxSimulationUserScenario.Id, serieListChange, cancellationToken).ConfigureAwait(false);
    }
}
