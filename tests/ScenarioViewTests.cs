/*
 * Exercises the registered scenario view service on a fresh sample host in every test. Each test
 * picks the REF, Dry weather, Wet weather and Operational simulations and may write a sample
 * inside one simulation so that its container holds a series. It then adapts dashboard JSON or a
 * typed entity details tree, and checks which copies were made for each compared simulation.
 * Dashboard templates carry @ placeholders, which Fill swaps for the sample's ids.
 * WriteInsideAsync and CreateUserScenarioAsync must run before the adapt call, since what a
 * simulation holds and which simulations exist decide the copies.
 */
using System.Collections.ObjectModel;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Tests.Support;
using FendaVia.Influx.TimeSeries;

namespace FendaVia.Influx.Scenario.Tests;

/// <summary>The registered IScenarioViewService adapts dashboards and details pages to compared simulations.</summary>
public class ScenarioViewTests
{
    // A chart (scalar Inflow forecast serie, an entity-attached serie with null options, a UD serie pinned to a scenario) and a table.
    private const string Dashboard = """
        {"title":"Storm network",@restrict"widgets":[
          {"widgetTypeName":"chart-widget","configuration":{"chartConfiguration":{"groups":[{"series":[
            {"name":"Inflow","dataSource":{"type":"scalarTimeSeries","timeSeriesId":"@Inflow","queryForecastData":true,"multiScenarioDisplay":true},"visualOptions":{"color":"#111111"}},
            {"displayName":"Raw rain","dataSource":{"type":"attachedTimeSeries","entityId":"@Area","tag":"RawRain","multiScenarioDisplay":true},"visualOptions":null,"style":null},
            {"displayName":"Rain (dry)","dataSource":{"type":"udScalarTimeSeries","timeSeriesId":"@Rain","scenarioId":"@Dry","multiScenarioDisplay":true}}
          ]}]}}},
          {"widgetTypeName":"sources-table-widget","configuration":{"dataSource":{"type":"sourcesTable","columns":[
            {"name":"Source","type":"Name","multiScenarioDisplay":true},{"name":"Flow","type":"Value","multiScenarioDisplay":true},
            {"name":"Kind","type":"DataType"},{"name":"Flag","type":"Quality","multiScenarioDisplay":true,"width":80}]}}}
        ]}
        """;

    /// <summary>
    /// REF comes first in the id list and acts as the main simulation here. Its series and columns
    /// are not copied, and the original Flow and Flag columns are renamed after it.
    /// </summary>
    [Fact]
    public async Task AdaptContent_repeats_multi_scenario_series_and_table_columns_per_compared_simulation()
    {
        await using var host = await SampleHost.StartAsync();
        var (refSim, dry, wet, _) = Simulations(host);
        // Switching Dry to Future and writing Inflow inside it makes Dry the only simulation that
        // both holds Inflow and fits a forecast query, so Inflow gets exactly one copy.
        host.Sample.DryScenario.ScenarioType = TimeMode.Future;
        await WriteInsideAsync(dry, host.Sample.Inflow);

        // The adapted content comes back as a new JSON string. Copies follow the order of the ids
        // passed: Dry before Wet.
        var result = await host.Get<IScenarioViewService>().AdaptContentAsync(Fill(host, Dashboard), [refSim.Id, dry.Id, wet.Id]);

        var root = JsonNode.Parse(result)!;
        Assert.Equal("Storm network", (string?)root["title"]);
        var chart = root["widgets"]![0]!["configuration"]!["chartConfiguration"]!;
        // Tooltip splitting is switched on in the chart options, which the template never sets.
        Assert.True((bool)chart["options"]!["enableTooltipSplit"]!);
        // The three originals stay first and in place, so indexes 3 to 5 are the appended copies:
        // Inflow for Dry, then Raw rain for Dry and Wet. The UD serie pinned to a scenario gets
        // none.
        var series = chart["groups"]![0]!["series"]!.AsArray();
        // Inflow: only Dry holds it and fits a forecast query; Raw rain: every simulation but the main (REF) one.
        Assert.Equal(["Inflow", null, null, "Inflow - Dry weather", null, null], series.Select(s => (string?)s!["name"]));
        // A copy keeps whichever label key its original used, name or displayName, and appends " -
        // " and the simulation's display name.
        Assert.Equal([null, "Raw rain", "Rain (dry)", null, "Raw rain - Dry weather", "Raw rain - Wet weather"], series.Select(s => (string?)s!["displayName"]));
        // Each copy carries its simulation id as __simulationID inside its data source; originals
        // carry no such key, so they read as null.
        Assert.Equal([null, null, null, dry.Id, dry.Id, wet.Id], series.Select(s => (int?)s!["dataSource"]!["__simulationID"]));
        // Every copy is marked readonly and shown in the legend, whatever its original said.
        Assert.All(series.Skip(3), s => Assert.True((bool)s!["readonly"]! && (bool)s["showInLegend"]!));
        // The Inflow copy keeps the original's time series id; only the added simulation id tells
        // it apart.
        Assert.Equal(host.Sample.Inflow.Id, (Guid)series[3]!["dataSource"]!["timeSeriesId"]!);

        // Source (a Name column) and Kind (no multi-scenario flag) stay as they are. Flow and Flag
        // are copied.
        var columns = root["widgets"]![1]!["configuration"]!["dataSource"]!["columns"]!.AsArray();
        // Value and quality columns (not the name one, nor one without multi-scenario display): the original, renamed after
        // the main simulation, and one copy per other simulation, grouped under the original name, after all the originals.
        Assert.Equal(["Source", "REF", "Kind", "REF", "Dry weather", "Wet weather", "Dry weather", "Wet weather"], columns.Select(c => (string?)c!["name"]));
        // groupName ties a renamed original and its copies to the original column name. Source and
        // Kind stay ungrouped.
        Assert.Equal([null, "Flow", null, "Flag", "Flow", "Flow", "Flag", "Flag"], columns.Select(c => (string?)c!["groupName"]));
        // The renamed originals keep no simulationId, since they show the main simulation; only
        // copies carry one.
        Assert.Equal([null, null, null, null, dry.Id, wet.Id, dry.Id, wet.Id], columns.Select(c => (int?)c!["simulationId"]));
        // Copies keep the original's other properties: the last column, the Flag copy for Wet,
        // still has width 80.
        Assert.Equal(80, (int)columns[7]!["width"]!);
    }

    /// <summary>
    /// The same repetition is done on typed objects. The service reaches the chart through a
    /// Panel's children and the table through a ContentPanel's content, and changes both in place.
    /// </summary>
    [Fact]
    public async Task AdaptEntityDetails_repeats_model_output_series_and_table_columns_inside_the_element_tree()
    {
        await using var host = await SampleHost.StartAsync();
        var (_, dry, wet, _) = Simulations(host);
        host.Sample.DryScenario.ScenarioType = TimeMode.Future;
        // Both series are written inside Dry, so holding data cannot explain why only one of them
        // is repeated.
        await WriteInsideAsync(dry, host.Sample.Level);
        await WriteInsideAsync(dry, host.Sample.Inflow);
        var chart = new Chart { Groups = { new ChartGroup { Series = {
            // Level is a model output (flagged for multi-scenario display); Inflow is not, though Dry holds it too.
            new ChartSerie { Name = "Level", DataSource = new ScalarTimeSeriesDataSource { TimeSeriesId = host.Sample.Level.Id, QueryForecastData = true } },
            new ChartSerie { Name = "Inflow", DataSource = new ScalarTimeSeriesDataSource { TimeSeriesId = host.Sample.Inflow.Id, QueryForecastData = true } },
        } } } };
        var table = new TableWidget { DataSource = new SourcesTableDataSource { Columns = {
            new EntitiesSourcesTableColumn { Name = "Source", Type = EntitiesSourcesTableColumnType.Name },
            new EntitiesSourcesTableColumn { Name = "Flow", Type = EntitiesSourcesTableColumnType.Value, MultiScenarioDisplay = true },
        } } };
        var details = new EntityDetails { Children = { new Panel { Children = { chart } }, new ContentPanel { Content = table } } };

        // No simulation is set on the query options and REF is not in the list. The original Flow
        // column is still renamed REF.
        await host.Get<IScenarioViewService>().AdaptEntityDetailsAsync(details, [dry.Id, wet.Id]);

        var series = chart.Groups[0].Series;
        // Only Level is repeated and only for Dry, because Wet holds no Level sample.
        Assert.Equal(["Level", "Inflow", "Level - Dry weather"], series.Select(s => s.Name));
        // The copy is its own ScalarTimeSeriesDataSource: SimulationId points at Dry and
        // TimeSeriesId is unchanged.
        var copy = Assert.IsType<ScalarTimeSeriesDataSource>(series[2].DataSource);
        Assert.Equal((dry.Id, host.Sample.Level.Id), (copy.SimulationId, copy.TimeSeriesId));
        // On typed series the readonly flag is read from ExtensionData.
        Assert.True(series[2].ExtensionData!["readonly"].GetBoolean());
        var columns = ((SourcesTableDataSource)table.DataSource!).Columns;
        Assert.Equal(["Source", "REF", "Dry weather", "Wet weather"], columns.Select(c => c.Name));
        Assert.Equal([null, "Flow", "Flow", "Flow"], columns.Select(c => c.GroupName));
        Assert.Equal([null, null, dry.Id, wet.Id], columns.Select(c => c.SimulationId));
    }

    /// <summary>
    /// Reads the dashboard's scenario settings without adapting anything. The master scenario is
    /// given as a scenario entity id and is resolved to a simulation.
    /// </summary>
    [Fact]
    public async Task GetDashboardScenarioConfiguration_reads_restriction_deselection_and_master_scenario()
    {
        await using var host = await SampleHost.StartAsync();
        var (_, dry, _, _) = Simulations(host);
        var service = host.Get<IScenarioViewService>();

        var configuration = service.GetDashboardScenarioConfiguration(Fill(host,
            """{"restrictToScenario":["@Wet","@Template"],"deselectOperationalScenario":true,"defaultMasterScenario":"@Dry"}"""));

        // Restriction ids come back as strings in the listed order, template id included.
        Assert.Equal([host.Sample.WetScenario.Id.ToString(), host.Sample.Template.Id.ToString()], configuration.RestrictToScenario);
        Assert.True(configuration.DeselectOperationalScenario);
        // The master is given as the Dry scenario entity's id. The result names the Dry weather
        // simulation by its Id and display name and keeps the entity id as EntityId.
        Assert.Equal((dry.Id, "Dry weather", host.Sample.DryScenario.Id),
            (configuration.DefaultMasterScenario!.Id, configuration.DefaultMasterScenario.DisplayName, configuration.DefaultMasterScenario.EntityId));

        // Absent keys give no restriction and no deselection; a master scenario no simulation starts with gives no master.
        var empty = service.GetDashboardScenarioConfiguration("""{"defaultMasterScenario":"6f1c1d0e-0000-4000-8000-000000000001"}""");
        Assert.Equal((null, false, null), (empty.RestrictToScenario, empty.DeselectOperationalScenario, empty.DefaultMasterScenario));
    }

    /// <summary>
    /// The simulation set on the query options counts as the request's main simulation. It gets no
    /// copies, and the original columns take its name.
    /// </summary>
    [Fact]
    public async Task The_main_simulation_of_the_request_is_left_out_and_copies_after_the_first_take_palette_colours()
    {
        await using var host = await SampleHost.StartAsync();
        var (_, dry, wet, operational) = Simulations(host);

        string result;
        // The simulation set inside this Capture block holds for calls made within it, so
        // AdaptContentAsync has to run inside for Wet to count as main.
        using (InfluxAsyncQueryOptions.Capture())
        {
            InfluxAsyncQueryOptions.SetSimulation(wet.Id);
            result = await host.Get<IScenarioViewService>().AdaptContentAsync(Fill(host, Dashboard), [dry.Id, wet.Id, operational.Id]);
        }

        var root = JsonNode.Parse(result)!;
        var series = root["widgets"]![0]!["configuration"]!["chartConfiguration"]!["groups"]![0]!["series"]!.AsArray();
        // Wet, being main, is skipped, so the Raw rain copies are for Dry and Operational in the
        // order of the ids.
        Assert.Equal(["Raw rain - Dry weather", "Raw rain - Operational"], series.Skip(3).Select(s => (string?)s!["displayName"]));
        // The first copy's colour is left unset, later copies take the palette in order.
        Assert.Equal([null, "#0165B6"], series.Skip(3).Select(s => (string?)s!["visualOptions"]!["color"]));
        // The original serie keeps its own colour; only copies are recoloured.
        Assert.Equal("#111111", (string?)series[0]!["visualOptions"]!["color"]);
        var columns = root["widgets"]![1]!["configuration"]!["dataSource"]!["columns"]!.AsArray();
        // The original Flow column is renamed Wet weather after the main simulation, and the
        // copies follow in id order.
        Assert.Equal(["Wet weather", "Dry weather", "Operational"], columns.Where(c => (string?)c!["groupName"] == "Flow").Select(c => (string?)c!["name"]));
    }

    /// <summary>
    /// Copies of a scalar serie depend on the simulation's time mode. A serie querying forecast
    /// data needs Future; one without it needs Observation. The simulation must also hold the
    /// series.
    /// </summary>
    [Fact]
    public async Task A_scalar_serie_is_repeated_only_for_simulations_holding_its_series_in_a_fitting_time_mode()
    {
        await using var host = await SampleHost.StartAsync();
        var (_, dry, wet, operational) = Simulations(host);
        var user = await CreateUserScenarioAsync(host);
        // Dry is set to Future to fit forecast queries, and Wet to Observation to fit plain
        // queries.
        host.Sample.DryScenario.ScenarioType = TimeMode.Future;
        host.Sample.WetScenario.ScenarioType = TimeMode.Observation;
        // Dry, Wet and the user scenario each get an Inflow sample. Discharge is never written
        // anywhere.
        foreach (var simulation in new[] { dry, wet, user })
        {
            await WriteInsideAsync(simulation, host.Sample.Inflow);
        }

        const string chart = """
            {"widgetTypeName":"chart-widget","configuration":{"groups":[{"series":[
              {"name":"Forecast","dataSource":{"type":"scalarTimeSeries","timeSeriesId":"@Inflow","queryForecastData":true,"multiScenarioDisplay":true}},
              {"name":"Observed","dataSource":{"type":"scalarTimeSeries","timeSeriesId":"@Inflow","multiScenarioDisplay":true}},
              {"name":"Discharge","dataSource":{"type":"scalarTimeSeries","timeSeriesId":"@Discharge","multiScenarioDisplay":true}},
              {"name":"Pinned","dataSource":{"type":"udScalarTimeSeries","timeSeriesId":"@Inflow","scenarioId":"@Dry","queryForecastData":true,"multiScenarioDisplay":true}},
              {"name":"Not shown per scenario","dataSource":{"type":"scalarTimeSeries","timeSeriesId":"@Inflow","queryForecastData":true}}
            ]}]}}
            """;
        // The ids are passed in the order Dry, Wet, Operational, Storm A.
        var result = await host.Get<IScenarioViewService>().AdaptContentAsync(Fill(host, chart), [dry.Id, wet.Id, operational.Id, user.Id]);

        // Operational (real-time container, which holds Inflow) is ObservationAndForecast: neither forecast nor observed mode.
        // The user scenario comes after the multi-scenarios and for the forecast serie only; nobody holds Discharge.
        var series = JsonNode.Parse(result)!["configuration"]!["groups"]![0]!["series"]!.AsArray();
        // The five originals come first. The forecast serie is copied for Dry and then Storm A,
        // and the observed serie for Wet. Pinned and the serie without the multi-scenario flag get
        // nothing.
        Assert.Equal(["Forecast - Dry weather", "Forecast - Storm A", "Observed - Wet weather"], series.Skip(5).Select(s => (string?)s!["name"]));
        Assert.Equal([dry.Id, user.Id, wet.Id], series.Skip(5).Select(s => (int)s!["dataSource"]!["__simulationID"]!));
    }

    [Fact]
    public async Task RestrictToScenario_keeps_listed_scenarios_and_templates_and_unchanged_content_when_nothing_is_left()
    {
        await using var host = await SampleHost.StartAsync();
        var (refSim, dry, wet, operational) = Simulations(host);
        var user = await CreateUserScenarioAsync(host);
        var service = host.Get<IScenarioViewService>();
        // REF first makes it the main simulation, so it never becomes a copy.
        int[] all = [refSim.Id, dry.Id, wet.Id, operational.Id, user.Id];

        // The @restrict marker is replaced here before Fill runs; Fill removes the marker only
        // where it is still present.
        var restricted = await service.AdaptContentAsync(Fill(host, Dashboard.Replace("@restrict", "\"restrictToScenario\":[\"@Wet\",\"@Template\"],")), all);
        // There are four original columns, then three copies each for Flow and Flag: Wet,
        // Operational and Storm A.
        var columns = JsonNode.Parse(restricted)!["widgets"]![1]!["configuration"]!["dataSource"]!["columns"]!.AsArray();
        // Dry weather is not listed; the default multi-scenario (Operational) always passes; Storm A by its template.
        Assert.Equal(4 + 2 * 3, columns.Count);
        // The three Flow copies come right after the originals, in id order.
        Assert.Equal(["Wet weather", "Operational", "Storm A"], columns.Skip(4).Take(3).Select(c => (string?)c!["name"]));

        // Nothing left (REF is never kept by a restriction, Dry is not listed), or no id: the content comes back as given.
        var nothingLeft = Fill(host, Dashboard.Replace("@restrict", "\"restrictToScenario\":[\"@Template\"],"));
        // Assert.Same checks that the very string passed in is returned when no compared
        // simulation remains.
        Assert.Same(nothingLeft, await service.AdaptContentAsync(nothingLeft, [refSim.Id, dry.Id]));
        var plain = Fill(host, Dashboard);
        Assert.Same(plain, await service.AdaptContentAsync(plain, []));
        // An id that matches no simulation is treated like no id at all.
        Assert.Same(plain, await service.AdaptContentAsync(plain, [999]));
    }

    /// <summary>
    /// REF is found by its simulation type, and Single throws unless exactly one exists. The other
    /// three are found by display name.
    /// </summary>
    private static (IInfluxSimulation Ref, IInfluxSimulation Dry, IInfluxSimulation Wet, IInfluxSimulation Operational) Simulations(SampleHost host)
    {
        var manager = host.Get<IInfluxSimulationManager>();
        return (manager.GetSimulations().Single(s => s.SimulationType == InfluxSimulationType.REF), manager.GetSimulationByName("Dry weather")!,
            manager.GetSimulationByName("Wet weather")!, manager.GetSimulationByName("Operational")!);
    }

    /// <summary>Writes one sample of the series inside the simulation, so the simulation's container holds it.</summary>
    private static async Task WriteInsideAsync(IInfluxSimulation simulation, ScalarTimeSeries series)
    {
        using (InfluxAsyncQueryOptions.Capture())
        {
            // Setting the simulation inside Capture routes the save into that simulation's
            // container. The setting ends with the block.
            InfluxAsyncQueryOptions.SetSimulation(simulation.Id);
            // The sample is stamped at midnight UTC today with value 1; only its presence matters
            // to the tests.
            await series.SaveDataSamplesAsync([new FendaVia.Em2s.TimeSeries.DataSample<double>(DateTime.UtcNow.Date, 1)]);
        }
    }

    /// <summary>Creates the user scenario "Storm A" from the sample template and waits for its initialization.</summary>
    private static async Task<IInfluxSimulation> CreateUserScenarioAsync(SampleHost host)
    {
        // The POST returns before initialization ends; the scenario worker does the rest in the
        // background.
        var response = await host.Client.PostAsJsonAsync("/api/user-scenarios", new { name = "Storm A", description = "Compared storm", templateId = host.Sample.Template.Id });
        response.EnsureSuccessStatusCode();
        // Waits until no listed user scenario reports an operation in progress, and then looks the
        // new simulation up by display name.
        await SampleHost.WaitUntilAsync(async () =>
            (await host.Client.GetFromJsonAsync<JsonElement>("/api/user-scenarios")).EnumerateArray().All(s => !s.GetProperty("operationInProgress").GetBoolean()));
        return host.Get<IInfluxSimulationManager>().GetSimulationByName("Storm A")!;
    }

    private static string Fill(SampleHost host, string json) => json.Replace("@restrict", "")
        .Replace("@Inflow", host.Sample.Inflow.Id.ToString()).Replace("@Rain", host.Sample.Rain.Id.ToString())
        .Replace("@Discharge", host.Sample.Discharge.Id.ToString()).Replace("@Area", host.Sample.RainArea.Id.ToString())
        .Replace("@Dry", host.Sample.DryScenario.Id.ToString()).Replace("@Wet", host.Sample.WetScenario.Id.ToString())
        .Replace("@Operational", host.Sample.DefaultScenario.Id.ToString()).Replace("@Template", host.Sample.Template.Id.ToString());
}
