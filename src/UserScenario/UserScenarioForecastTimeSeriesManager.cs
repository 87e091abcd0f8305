using System.Collections.Concurrent;
using System.Threading;
using Microsoft.EntityFrameworkCore;
using FendaVia.Em2s.Core;
using FendaVia.Em2s.Core.TimeSeries.ScalarOccurences;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Core;
using FendaVia.Influx.Models;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// Provides forecast time series data management scoped to a Simulation User Scenario. When all forecast time series data is read from the Scenario Container, further queries from the parent will not be necessary.
/// </summary>
public class UserScenarioForecastTimeSeriesManager : UserScenarioTimeSeriesManagerBase, ITimeSeriesForecastDataManager
{
    /// <summary>
    /// Used only for its Id, which identifies the scenario when simulation changes are pushed.
    /// </summary>
    private readonly InfluxSimulationUserScenario influxSimulationUserScenario;
    private readonly TimeSeriesDataContainer fallbackContainer;

    private readonly ITimeSeriesForecastDataManager timeSeriesForecastManager;

    /// <summary>
    /// Taken from the scenario's template at construction and used to authorize which series may be
    /// written into this scenario.
    /// </summary>
    private readonly Guid templateId;
    private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager;
    private readonly ITimeSeriesForecastDataManager parentForecastTimeSeriesManager;

    /// <summary>
    /// Creates a new instance of the <see cref="UserScenarioForecastTimeSeriesManager"/> class.
    /// </summary>
    /// <param name="influxSimulationUserScenario">The current user scenario instance.</param>
    /// <param name="scenarioContainer">The current user scenario time series container.</param>
    /// <param name="fallbackContainer">The fallback container to use if no current scenario container is available.</param>
    /// <param name="timeSeriesManager">The current user scenario forecast time series manager.</param>
    /// <param name="specializedRepositoriesFactory">The specialized repositories factory.</param>
    /// <param name="scenarioTimeSeriesAssociatedManager">The scenario time series associations manager.</param>
    /// <param name="timeSeriesByDataContainerRepository">The user scenario forecast time series data repository.</param>
    /// <param name="parentForecastTimeSeriesManager">The parent forecast time series manager if data does not exist in scenario time series container.</param>
    public UserScenarioForecastTimeSeriesManager(InfluxSimulationUserScenario influxSimulationUserScenario, 
        TimeSeriesDataContainer scenarioContainer,
        TimeSeriesDataContainer fallbackContainer, 
        ITimeSeriesForecastDataManager timeSeriesManager, 
        ISpecializedRepositoriesFactory specializedRepositoriesFactory,
        IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager,
        ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
        ITimeSeriesForecastDataManager parentForecastTimeSeriesManager)
        : base(scenarioContainer, influxSimulationUserScenario.Template, specializedRepositoriesFactory, timeSeriesByDataContainerRepository)
    {
        this.influxSimulationUserScenario = influxSimulationUserScenario;
        this.fallbackContainer = fallbackContainer;
        this.timeSeriesForecastManager = timeSeriesManager;
        // The template is also handed to the base constructor, so the scenario must have a
        // non-null Template when this manager is built.
        this.templateId = influxSimulationUserScenario.Template.Id;
        this.scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
        this.parentForecastTimeSeriesManager = parentForecastTimeSeriesManager;
    }

    /// <summary>
    /// Queries and returns the data samples for a specified collection of time series occurrences, from their Scenario Container if configured.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesForecastDataSamples<TValue>>> GetDataSamplesAsync<TValue>(IReadOnlyList<TimeSeriesBase<TValue>> timeSeries, TimeSeriesForecastDataIntervalQuery query,
        TimeSeriesDataContainer dataContainer, CancellationToken cancellationToken = default)
    {
        var forecastSampleList = new List<TimeSeriesForecastDataSamples<TValue>>();

        // Each series is routed on its own, so one call can mix results from the scenario
        // container, the parent manager and the fallback container; results keep the input order.
        foreach (var timeSeriesOccurence in timeSeries)
        {
            // attempt to retrieve data from current scenario time series container
            if (IsTimeSeriesInScenarioContainer(timeSeriesOccurence.Id))
            {
                var dataSamples = await timeSeriesForecastManager.GetDataSamplesAsync(timeSeriesOccurence, query,
                    scenarioContainer, cancellationToken).ConfigureAwait(false);

                forecastSampleList.Add(new TimeSeriesForecastDataSamples<TValue>(timeSeriesOccurence, dataSamples));
            }
            else
            {
                // The fallback container is used only when no parent manager is configured; with a
                // parent present, the fallback container is never consulted for reads.
                if (parentForecastTimeSeriesManager != null)
                {
                    // The parent manager is called with a one-element list, so it gets one round
                    // trip per series rather than one batched call. The caller's container is
                    // passed on unchanged so the parent can route it by its own rules.
                    var samples = await parentForecastTimeSeriesManager.GetDataSamplesAsync(
                        new List<TimeSeriesBase<TValue>> { timeSeriesOccurence },
                        query, dataContainer, cancellationToken).ConfigureAwait(false);

                    // AddRange is used because the parent returns a list; if the parent returns
                    // none or several entries for the series, the output is no longer one entry
                    // per input series.
                    forecastSampleList.AddRange(samples);
                }
                else
                {
                    // retrieve from default container
                    var dataSamples = await timeSeriesForecastManager.GetDataSamplesAsync(timeSeriesOccurence, query,
                        fallbackContainer, cancellationToken).ConfigureAwait(false);

                    forecastSampleList.Add(new TimeSeriesForecastDataSamples<TValue>(timeSeriesOccurence, dataSamples));
                }
            }
        }


        return forecastSampleList;
    }

    /// <summary>
    /// Queries and returns the aggregated forecast values for a specified collection of time series occurrences over a given time interval with point-in-times filtering slots.
    /// </summary>
    public async Task<IReadOnlyList<TimeSeriesForecasts>> GetForecastsAsync(
        IReadOnlyList<TimeSeriesBase> timeSeries,
        ForecastIntervalQuery query,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        var forecastSampleList = new List<TimeSeriesForecasts>();

        foreach (var timeSeriesOccurence in timeSeries)
        {
            // attempt to retrieve data from current scenario time series container
            if (IsTimeSeriesInScenarioContainer(timeSeriesOccurence.Id))
            {
                var forecastSample = await timeSeriesForecastManager.GetForecastsAsync(timeSeriesOccurence, query,
                    scenarioContainer,
                    cancellationToken).ConfigureAwait(false);

                forecastSampleList.Add(new TimeSeriesForecasts(timeSeriesOccurence,
                    forecastSample));
            }
            else
            {
                // Same routing as in GetDataSamplesAsync: scenario container first, then the
                // parent manager, and the fallback container only when there is no parent.
                if (parentForecastTimeSeriesManager != null)
                {
                    var samples = await parentForecastTimeSeriesManager.GetForecastsAsync(
                        new List<TimeSeriesBase> { timeSeriesOccurence },
                        query, dataContainer, cancellationToken).ConfigureAwait(false);

                    forecastSampleList.AddRange(samples);
                }
                else
                {
                    // retrieve from default container
                    var forecastSample = await timeSeriesForecastManager.GetForecastsAsync(timeSeriesOccurence,
                        query, fallbackContainer,
                        cancellationToken).ConfigureAwait(false);

                    forecastSampleList.Add(new TimeSeriesForecasts(timeSeriesOccurence,
                        forecastSample));
                }
            }
        }


        return forecastSampleList;
    }

    /// <summary>
    /// Saves the supplied forecast values to the Scenario Time Series Container.
    /// </summary>
    public async Task<SavedForecastDataSamplesResult<TValue>> SaveDataSamplesAsync<TValue>(
        IReadOnlyList<TimeSeriesForecastDataSamples<TValue>> timeSeriesForecastDataSamples,
        TimeSeriesDataContainer dataContainer,
        CancellationToken cancellationToken = default)
    {
        // The list of authorized series computed here is discarded; the
        // filtering that matters for change tracking happens in
        // PushForecastTimeSeriesSimulationChanges against allowedTimeSeriesToCopy.
        scenarioTimeSeriesAssociatedManager.GetScenarioAuthorizedTimeSeries(templateId, timeSeriesForecastDataSamples.Select(x => x.TimeSeries), scenarioContainer);

        // Copy forecast series to time series container, similar to in UserScenarioTimeSeriesManagerBase.
        await PushForecastTimeSeriesSimulationChanges(timeSeriesForecastDataSamples, cancellationToken).ConfigureAwait(false);

        // add all TS instances to the scenario container to solve problem with missing TS instance reference for result set
        AddTimeSeriesInstancesToContainer(timeSeriesForecastDataSamples.Select(x => x.TimeSeries));

        // The save always targets the scenario container, whatever container the caller passed, so
        // forecasts written through this manager are later found by the scenario branch of the
        // read methods.
        return await timeSeriesForecastManager.SaveDataSamplesAsync(timeSeriesForecastDataSamples, scenarioContainer,
                cancellationToken).ConfigureAwait(false);

    }
    
    private async Task PushForecastTimeSeriesSimulationChanges<TValue>(IEnumerable<TimeSeriesForecastDataSamples<TValue>> forecastSeries,
        CancellationToken cancellationToken)
    {
        // Only forecasts with at least one data sample and whose series id is a key in
        // allowedTimeSeriesToCopy become simulation changes; a null Forecast or null or empty
        // DataSamples is skipped rather than recorded as a change.
        var allowedTsForecastSeries = forecastSeries.Where(e => e.Forecast?.DataSamples?.Count > 0 
                                         && allowedTimeSeriesToCopy.ContainsKey(e.TimeSeries.Id))
            .Select(s => new TimeSeriesChange(s.TimeSeries, s.Forecast!.DataSamples));
        
        // The projection is lazy, so the filter above runs when the base method enumerates it,
        // against the contents of allowedTimeSeriesToCopy at that moment.
        await PushTimeSeriesSimulationChanges(influxSimulationUserScenario.Id, allowedTsForecastSeries, cancellationToken).ConfigureAwait(false);
    }
}
