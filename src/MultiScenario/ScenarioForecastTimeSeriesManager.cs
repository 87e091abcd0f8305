/*
 * Scopes forecast data to one scenario by wrapping another ITimeSeriesForecastDataManager. Saves
 * always target the scenario container given at construction, while each read picks a container
 * per time series through GetQueryContainer. Before a save, the series are passed to the
 * associated manager's authorization call and then added to the container. Reads issue one inner
 * call per series concurrently and return the results in input order.
 */
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Repositories;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.MultiScenario;

public class ScenarioForecastTimeSeriesManager : ScenarioTimeSeriesManagerBase, ITimeSeriesForecastDataManager
{
    private readonly TimeSeriesDataContainer scenarioContainer;
    private readonly ITimeSeriesForecastDataManager timeSeriesForecastManager;
    private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager;
    /// <summary>
    /// Taken from scenario.Id at construction and passed to the authorization check on every save.
    /// </summary>
    private readonly Guid scenarioId;


    public ScenarioForecastTimeSeriesManager(ScenarioEntity scenario, TimeSeriesDataContainer scenarioContainer,
        TimeSeriesDataContainer fallbackContainer, ITimeSeriesForecastDataManager timeSeriesForecastManager,
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager) : base(scenario, scenarioContainer,
        fallbackContainer, timeSeriesByDataContainerRepository)
    {
        this.scenarioContainer = scenarioContainer;
        this.timeSeriesForecastManager = timeSeriesForecastManager;
        this.scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
        scenarioId = scenario.Id;
    }

    /// <summary>
    /// Samples are written to scenarioContainer from the constructor, not to the dataContainer
    /// argument.
    /// </summary>
    public Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // This Select is lazy, so the projection runs again each time the authorization call and
        // AddTimeSeriesInstancesToContainer enumerate it.
        var timeseries = timeSeriesForecastDataSamples.Select(x => x.TimeSeries);
        //check if the user can ASSOCIATE time series
        scenarioTimeSeriesAssociatedManager.GetScenarioAuthorizedTimeSeries(scenarioId, timeseries, scenarioContainer);
        //save the timeseries -> the user MIGHT HAVE permissions to INSERT a new time series
        AddTimeSeriesInstancesToContainer(timeseries);

        // Runs only after the authorization call and the container registration have returned
        // without throwing.
        return timeSeriesForecastManager.SaveDataSamplesAsync(timeSeriesForecastDataSamples, scenarioContainer,
            cancellationToken);
    }

    public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesBase<TValue>> timeSeriesList, TimeSeriesForecastDataIntervalQuery query,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        // Task.WhenAll keeps input order, so result i belongs to timeSeriesList[i]. An empty list
        // gives an empty result, and any failing inner call makes the whole await throw.
        return await Task.WhenAll(timeSeriesList.Select(async timeSeries =>
        {
            var timeSeriesQueryContainer = GetQueryContainer(timeSeries);

            // Each series is wrapped in a one-element list so it can be queried against its own
            // container, and element [0] is that series' result.
            return (await timeSeriesForecastManager.GetDataSamplesAsync(new List<TimeSeriesBase<TValue>>(1)
            {
                timeSeries
            }, query, timeSeriesQueryContainer, cancellationToken).ConfigureAwait(false))[0];
        })).ConfigureAwait(false);
    }

    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(IReadOnlyList<TimeSeriesBase> timeSeriesList,
        ForecastIntervalQuery query, TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        // Uses the same per-series fan-out as GetDataSamplesAsync, with results in input order.
        return await Task.WhenAll(timeSeriesList.Select(async timeSeries =>
        {
            var timeSeriesQueryContainer = GetQueryContainer(timeSeries);

            return (await timeSeriesForecastManager.GetForecastsAsync(new List<TimeSeriesBase>(1) { timeSeries }, query,
                timeSeriesQueryContainer, cancellationToken).ConfigureAwait(false))[0];
        })).ConfigureAwait(false);
    }
}
