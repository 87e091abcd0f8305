/*
 * Turns chart series into per-simulation copies for multi-scenario display. ProcessChartAsync
 * first builds a flat list of duplication records, one for each pair of an eligible series index
 * and a simulation chosen for it, and then passes the series JSON array and that list to
 * ChartSeriesJsonNodeDuplicator, which edits the JSON. Which simulations a series gets depends on
 * its data source's MultiScenarioDisplay flag. For flagged scalar time series, it also depends on
 * which data containers hold the time series and on whether the source queries forecast data. Each
 * series gets its own color picker, so later copies get successive palette colors.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Client;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.TimeSeries;
using Lordetro.Em2s.Application.TimeSeries;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services;

public class MultiScenarioChartModifier
{
    /// <summary>
    /// Used only to build the DataSourceContext that resolves a scalar data source to its time
    /// series.
    /// </summary>
    private readonly IServiceProvider serviceProvider;

    /// <summary>
    /// Maps a time series id to the ids of the data containers that hold it, which is how
    /// simulations are matched to a series.
    /// </summary>
    private readonly SpecializedRepositories.ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;

    public MultiScenarioChartModifier(IServiceProvider serviceProvider, SpecializedRepositories.ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository)
    {
        this.serviceProvider = serviceProvider;
        this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
    }

    public async Task ProcessChartAsync(JsonNode jsonNode, IEnumerable<ChartSerie> chartSeries, IInfluxSimulation[] simulations)
    {
        // Each record's Index is the series' position in this list, so chartSeries must be in the
        // same order as the elements of jsonNode's array.
        var duplicationInformations = await GetChartSeriesDuplicationInformationsAsync(chartSeries.ToList(), simulations);

        // AsArray throws InvalidOperationException when the node is not a JsonArray.
        var jsonArray = jsonNode.AsArray();

        var duplicator = new ChartSeriesJsonNodeDuplicator();
        duplicator.DuplicateSeries(jsonArray, duplicationInformations);
    }

    private async Task<List<ChartSerieDuplicationInformation>> GetChartSeriesDuplicationInformationsAsync(List<ChartSerie> chartSeries, IInfluxSimulation[] simulations)
    {
        var results = new List<ChartSerieDuplicationInformation>();

        // An index loop keeps each series' original position even when ineligible series are
        // skipped.
        for (var serieIndex = 0; serieIndex < chartSeries.Count; serieIndex++)
        {
            var chartSerie = chartSeries[serieIndex];
            if (!CanDuplicate(chartSerie))
            {
                continue;
            }
            var serieInformations = await GetChartSerieDuplicationInformationsAsync(serieIndex, chartSerie, simulations);
            results.AddRange(serieInformations);
        }

        return results;
    }

    /// <summary>
    /// Permet de détreminer si la serie peut être dupliqué.
    /// </summary>
    /// <param name="chartSerie"></param>
    /// <returns></returns>
    private bool CanDuplicate(ChartSerie chartSerie)
    {
        // Series whose source is not a simulation data source are never duplicated.
        var simulationDataSource = chartSerie.DataSource as ISimulationDataSource;
        if (simulationDataSource == null)
        {
            return false;
        }
        var udScalarDataSource = simulationDataSource as UDScalarTimeSeriesDataSource;
        if (udScalarDataSource != null)
        {
            // A user-defined scalar source already bound to a scenario id shows that one scenario,
            // so it is not spread across simulations.
            if (udScalarDataSource.ScenarioId.HasValue)
                return false;
        }

        return true;
    }

    private async Task<List<ChartSerieDuplicationInformation>> GetChartSerieDuplicationInformationsAsync(int serieIndex, ChartSerie chartSerie, IInfluxSimulation[] simulations)
    {
        var results = new List<ChartSerieDuplicationInformation>();
        // A fresh picker per series means every series restarts at the first palette entry.
        var colorPicker = new LinearFromArrayColorPicker();

        // Stays empty when the source has neither interface or its flag is false, so such a series
        // yields no records.
        var simulationsUsedByDataSource = new List<IInfluxSimulation>();
        // The scalar branch is tested first, so a source implementing both interfaces is filtered
        // by container and time mode. If its flag is false, it still falls through to the else
        // branch.
        if (chartSerie.DataSource is IScalarTimeSeriesDataSource singleScalarDataSource && singleScalarDataSource.MultiScenarioDisplay)
        {
            simulationsUsedByDataSource = await GetValidSimulationsForTimeSeries(singleScalarDataSource, simulations);
        }
        else if (chartSerie.DataSource is IMultiScenarioDisplayDataSource multiScenarioDisplay && multiScenarioDisplay.MultiScenarioDisplay)
        {

            simulationsUsedByDataSource = simulations.ToList();
        }

        // The first record gets no Color, so it keeps the series' own color. For simulations A, B,
        // C: A is uncolored, B gets the first palette entry and C the second.
        var noChangeToCurrentSerie = true;
        foreach (var simulation in simulationsUsedByDataSource)
        {
            string serieName = null;
            // When Name is set it gets the suffix and DisplayName is copied unchanged. Otherwise
            // Name stays null and DisplayName carries the suffix, e.g. "Flow" and "Scenario 2"
            // give "Flow - Scenario 2".
            if (!string.IsNullOrEmpty(chartSerie.Name))
            {
                serieName = chartSerie.Name + " - " + simulation.DisplayName;
            }

            var serieDisplayName = chartSerie.DisplayName;
            if (string.IsNullOrEmpty(chartSerie.Name))
            {
                serieDisplayName = chartSerie.DisplayName + " - " + simulation.DisplayName;
            }

            var information = new ChartSerieDuplicationInformation()
            {
                Index = serieIndex,
                SimulationId = simulation.Id,
                Name = serieName,
                DisplayName = serieDisplayName,
                ShowInLegend = true,
                Readonly = true,
            };

            if (noChangeToCurrentSerie)
            {
                results.Add(information);
                noChangeToCurrentSerie = false;
            }
            else
            {
                information.Color = colorPicker.PickNextColor();
                results.Add(information);
            }
        }
        return results;
    }

    /// <summary>
    /// Retourne la liste des scénarios valide pour l'affichage de la serie indiqué en paramètre
    /// </summary>
    /// <param name="dataSource"></param>
    /// <param name="simulations"></param>
    /// <returns></returns>
    private async Task<List<IInfluxSimulation>> GetValidSimulationsForTimeSeries(IScalarTimeSeriesDataSource dataSource, IInfluxSimulation[] simulations)
    {
        var results = new List<IInfluxSimulation>();
        // Without a resolvable time series, every simulation stays a candidate.
        var candidateSimulations = simulations.ToList();

        #region REMOVE SIMULATION TIMESERIESCONTAINER MISMATCH
        // The context is stamped with the current UTC time in seconds.
        var dataSourceContext = new DataSourceContext(serviceProvider, DateTimeHelper.UtcNowInSeconds);
        var scalarTimeSeries = dataSource.GetScalarTimeSeries(dataSourceContext);
        if (scalarTimeSeries != null)
        {
            var containersIds = await timeSeriesByDataContainerRepository.GetContainersIdByTimeSeriesIdAsync(scalarTimeSeries.Id);
            // Keeps only simulations whose data container is among the containers that hold this
            // time series.
            candidateSimulations = simulations.Where(s => containersIds.Contains(s.TimeSeriesDataContainer.Id)).ToList();
        }
        #endregion

        var isForecastQuery = dataSource.IsQueryForecastData();

        // Only multi-scenario simulations are checked here. Forecast queries need a scenario in
        // Future or ForecastObservation mode, and other queries need one in Observation or
        // ForecastObservation mode. Simulations of any other type are dropped.
        foreach (var simulation in candidateSimulations.OfType<InfluxSimulationMultiScenario>())
        {
            if (isForecastQuery && simulation.Scenarios.Any(s => s.ScenarioType == Entities.TimeMode.Future || s.ScenarioType == Entities.TimeMode.ForecastObservation))
            {
                results.Add(simulation);
            }
            else if (!isForecastQuery && simulation.Scenarios.Any(s => s.ScenarioType == Entities.TimeMode.Observation || s.ScenarioType == Entities.TimeMode.ForecastObservation))
            {
                results.Add(simulation);
            }
        }

        if (isForecastQuery)
        {
            // User-scenario simulations are kept only for forecast queries, and they come after
            // the multi-scenario ones, so they get later colors.
            results.AddRange(candidateSimulations.OfType<InfluxSimulationUserScenario>());
        }

        return results;
    }

    /// <summary>
    /// Hands out palette entries in array order, each one once.
    /// </summary>
    private sealed class LinearFromArrayColorPicker
    {
        private readonly List<string> remainingColors;
        private readonly string defaultColor = "#000000";

        private readonly string[] possibleColors = { "#0165B6", "#89A200", "#7D2BA1", "#952168", "#2294D2", "#676767", "#B45003", "#42A3BD", "#050608", "#9BC4E5", "#310106", "#04640D", "#FB5514", "#E115C0", "#00587F", "#0BC582", "#FEB8C8", "#9E8317", "#01190F", "#847D81", "#58018B", "#B70639", "#703B01", "#F7F1DF", "#118B8A", "#4AFEFA", "#FCB164", "#796EE6", "#000D2C", "#53495F", "#F95475", "#61FC03", "#5D9608", "#DE98FD", "#98A088", "#4F584E", "#248AD0", "#5C5300", "#9F6551", "#BCFEC6", "#932C70", "#2B1B04", "#B5AFC4", "#D4C67A", "#AE7AA1", "#C2A393", "#0232FD", "#6A3A35", "#BA6801", "#168E5C", "#16C0D0", "#C62100", "#014347", "#233809", "#42083B", "#82785D", "#023087", "#B7DAD2", "#196956", "#8C41BB", "#ECEDFE", "#2B2D32", "#94C661", "#F8907D", "#895E6B", "#788E95", "#FB6AB8", "#1ABC9C", "#2ECC71", "#3498DB", "#9B59B6", "#34495E", "#16A085", "#27AE60", "#2980B9", "#8E44AD", "#2C3E50", "#F1C40F", "#E67E22", "#E74C3C", "#ECF0F1", "#95A5A6", "#F39C12", "#D35400", "#C0392B", "#BDC3C7", "#7F8C8D" };

        public LinearFromArrayColorPicker()
        {
            remainingColors = possibleColors.ToList();
        }

        public string PickNextColor()
        {
            if (remainingColors.Count == 0)
            {
                // Once the palette is used up, every further call returns this same fallback.
                return defaultColor;
            }

            // Taking from the front and removing it keeps the order and prevents repeats.
            var result = remainingColors.ElementAt(0);
            remainingColors.RemoveAt(0);
            return result;
        }
    }
}
