/*
 * Starts a sample host per test and checks the multi-scenario side end to end. It covers one
 * simulation and data container per scenario plus a shared default, and their survival across a
 * restart on one database. It also covers the HTTP routes listing scenarios and comparison
 * columns, how a scenario's reads and writes split between its own container and real time,
 * applying a scenario to real time, and how the task launcher spreads a model run over scenario
 * simulations. InSimulationAsync sets the simulation id in a captured query-options scope, so the
 * action's reads and writes target that simulation, or real time when the id is null.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.Tests.Support;
using FendaVia.Influx.Security.Permissions;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Application.TimeSeries;
using ScenarioHost;

namespace FendaVia.Influx.Scenario.Tests;

/// <summary>Multi-scenario simulations, scenario listings, scenario-scoped series, apply to real time, task runner launcher, container criteria.</summary>
public class MultiScenarioTests
{
    /// <summary>
    /// Computed once, when the class is first used, so every host started during the run reads
    /// through the same two-day window.
    /// </summary>
    private static readonly DateTime From = DateTime.UtcNow.AddDays(-1), To = DateTime.UtcNow.AddDays(1);

    [Fact]
    public async Task Startup_adds_one_simulation_per_scenario_and_a_shared_default_one()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        var em2s = host.Get<ISimulationManager>();

        var dry = Simulation(host, "Dry weather");
        // Each scenario simulation shares its id with the platform simulation named
        // "MultiScenario_" plus the scenario id, and its data container bears that same name.
        Assert.Equal(em2s.Get(new SimulationCriteria()).Single(s => s.Name == $"MultiScenario_{sample.DryScenario.Id}").Id, dry.Id);
        Assert.Equal($"MultiScenario_{sample.DryScenario.Id}", dry.TimeSeriesDataContainer.Name);
        Assert.Equal($"MultiScenario_{sample.WetScenario.Id}", Simulation(host, "Wet weather").TimeSeriesDataContainer.Name);

        var shared = Assert.Single(host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationDefaultMultiScenario>());
        // The shared default uses the platform's default simulation id, shows as "Operational" and
        // reads the "Default" container.
        Assert.Equal((em2s.GetDefault().Id, "Operational", "Default"), (shared.Id, shared.DisplayName, shared.TimeSeriesDataContainer.Name));

        var calls = host.Get<TimeSeriesTrackerManager>().Calls;
        // The tracker is extended for the scenario model once per scenario simulation that uses
        // it.
        Assert.Contains(new TrackerCall("ExtendTrackerForSimulation", sample.ScenarioModel.Id, dry.Id), calls);
        Assert.Contains(new TrackerCall("ExtendTrackerForSimulation", sample.ScenarioModel.Id, Simulation(host, "Wet weather").Id), calls);
    }

    [Fact]
    public async Task Restart_on_the_same_database_finds_the_scenario_simulations_again()
    {
        // A unique temporary file per run. The first host keeps it so the second opens the same
        // database.
        var path = Path.Combine(Path.GetTempPath(), $"scenario-tests-{Guid.NewGuid():N}.sqlite");
        int[] firstIds;
        await using (var first = await SampleHost.StartAsync(path, keepDatabase: true))
        {
            firstIds = [Simulation(first, "Dry weather").Id, Simulation(first, "Wet weather").Id];
        }

        await using var second = await SampleHost.StartAsync(path);
        // Equal ids show the simulations were found again rather than created anew.
        Assert.Equal(firstIds, new[] { Simulation(second, "Dry weather").Id, Simulation(second, "Wet weather").Id });
        var rows = second.Get<ISimulationManager>().Get(new SimulationCriteria());
        // Exactly two scenario rows and one real-time row, so the restart added no duplicates.
        Assert.Equal(2, rows.Count(s => s.Name.StartsWith("MultiScenario_")));
        Assert.Single(rows, s => s.Name == "RealTime");
    }

    [Fact]
    public async Task A_model_configuration_extends_its_parent_model_and_one_without_parent_stops_initialization()
    {
        var orphan = new RainfallExecutionConfiguration { Name = "Orphan run" };
        var path = Path.Combine(Path.GetTempPath(), $"scenario-tests-{Guid.NewGuid():N}.sqlite");
        SampleConfiguration? started = null;
        // The configure callback adds a scenario holding the sample's rainfall run, which has a
        // parent, and a configuration without one. Startup must then fail with the orphan's id in
        // the message.
        var error = await Assert.ThrowsAsync<InvalidOperationException>(() => SampleHost.StartAsync(path, (runtime, sample) =>
        {
            // Kept so the sample entities can still be reached after StartAsync throws, since no
            // host object is returned.
            started = sample;
            var gauge = new ScenarioEntity { Name = "Gauge" };
            gauge.ModelConfigurations.Add(sample.RainfallRun);
            gauge.ModelConfigurations.Add(orphan);
            runtime.EntityStore.Add(orphan, gauge);
        }));

        // The host never started: stop the scenario worker the runtime had started, then look at what was done.
        HostServices.Get<IScenarioTaskManager>().Stop();
        Assert.Equal($"Invalid runConfiguration '{orphan.Id}' - Parent model not found.", error.Message);
        var simulations = HostServices.Get<IInfluxSimulationManager>().GetSimulations();
        var gaugeSimulation = simulations.OfType<InfluxSimulationMultiScenario>().Single(s => s.DisplayName == "Gauge");
        // The Gauge simulation was still created, and the tracker was extended with the rainfall
        // run's parent model for it before the orphan stopped initialization.
        Assert.Contains(HostServices.Get<TimeSeriesTrackerManager>().Calls, c => c.SimulationId == gaugeSimulation.Id && c.ModelId == started!.RainfallModel.Id);
        // Initialization stopped before the shared default simulation was added.
        Assert.Empty(simulations.OfType<InfluxSimulationDefaultMultiScenario>());
        await ((IAsyncDisposable)HostServices.Services).DisposeAsync();
        // Pooled SQLite connections would otherwise keep the file open and make the delete fail.
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        File.Delete(path);
    }

    [Fact]
    public async Task Multiscenario_routes_list_the_scenarios_and_give_details_or_404()
    {
        await using var host = await SampleHost.StartAsync();
        var list = await host.Client.GetFromJsonAsync<JsonElement>("/api/multiscenarios");
        // Only the two scenarios are listed; the default scenario is not among them.
        Assert.Equal(["Dry weather", "Wet weather"], list.EnumerateArray().Select(s => s.GetProperty("name").GetString()));
        Assert.Equal(Simulation(host, "Dry weather").Id, list[0].GetProperty("simulationId").GetInt32());
        Assert.True(list[0].GetProperty("canManage").GetBoolean() && list[0].GetProperty("canApply").GetBoolean());

        var details = await host.Client.GetFromJsonAsync<JsonElement>($"/api/multiscenarios/{host.Sample.DryScenario.Id}");
        Assert.Equal("Dry weather", details.GetProperty("name").GetString());
        Assert.Equal(0, details.GetProperty("forms").GetArrayLength());
        Assert.False(details.GetProperty("displaySettings").GetProperty("showSimulate").GetBoolean());
        Assert.True(details.GetProperty("displaySettings").GetProperty("showSave").GetBoolean());
        // The comparison columns of the dry scenario start with "Par défaut", followed by both
        // scenarios.
        Assert.Equal(["Par défaut", "Dry weather", "Wet weather"], Names(details));

        var unknown = Guid.NewGuid();
        var missing = await host.Client.GetAsync($"/api/multiscenarios/{unknown}");
        Assert.Equal(HttpStatusCode.NotFound, missing.StatusCode);
        // An unknown scenario id yields 404 with a plain text body naming the id.
        Assert.Equal($"Cannot find the requested scenario {unknown} nor the associated groups.", await missing.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task Hidden_scenarios_are_not_listed_and_the_flags_follow_the_permissions()
    {
        // The callback hides the wet scenario before startup. Revoking the apply permission then
        // clears canApply but leaves canManage set.
        await using var host = await SampleHost.StartAsync(configure: (_, sample) => sample.WetScenario.HideScenario = true);
        host.Get<AuthorizationChecker>().Revoke(InfluxHierarchicalPermissions.PredefinedScenarioApply);

        var list = await host.Client.GetFromJsonAsync<JsonElement>("/api/multiscenarios");
        var dry = Assert.Single(list.EnumerateArray());
        Assert.Equal("Dry weather", dry.GetProperty("name").GetString());
        Assert.True(dry.GetProperty("canManage").GetBoolean());
        Assert.False(dry.GetProperty("canApply").GetBoolean());
    }

    [Fact]
    public async Task Column_ids_run_in_order_from_the_operator_column_and_leave_out_ignored_scenarios()
    {
        await using var host = await SampleHost.StartAsync();
        var dryId = Simulation(host, "Dry weather").Id;
        // The header asks for the view from inside the dry simulation. That view opens with a
        // writable operator-input column bound to it and leaves the dry scenario out of the
        // comparison.
        var request = new HttpRequestMessage(HttpMethod.Get, $"/api/multiscenarios/{host.Sample.DryScenario.Id}") { Headers = { { "X-Simulation-Id", dryId.ToString() } } };
        var inDry = await (await host.Client.SendAsync(request)).Content.ReadFromJsonAsync<JsonElement>();
        var columns = inDry.GetProperty("columnsDefinition").EnumerateArray().ToList();
        Assert.Equal([0, 1, 2], columns.Select(c => c.GetProperty("id").GetInt32()));
        Assert.Equal(["Saisie Opérateur", "Par défaut", "Wet weather"], Names(inDry));
        Assert.Equal(dryId, columns[0].GetProperty("simulationId").GetInt32());
        Assert.False(columns[0].GetProperty("isReadOnly").GetBoolean());

        // Changing the live default scenario's ignore list affects the next request. Dry drops out
        // of the operational columns and the remaining ids renumber from 0.
        host.Sample.DefaultScenario.ScenariosToIgnoreForComparison.Add(host.Sample.DryScenario);
        var operational = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/operational");
        Assert.Equal(["Par défaut", "Wet weather"], Names(operational));
        Assert.Equal([0, 1], operational.GetProperty("columnsDefinition").EnumerateArray().Select(c => c.GetProperty("id").GetInt32()));
    }

    [Fact]
    public async Task Scenario_routes_list_operational_simulated_associations_and_typed_series()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        var operational = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/operational");
        Assert.Equal("Inflow form", Assert.Single(operational.GetProperty("forms").EnumerateArray()).GetProperty("name").GetString());
        Assert.Equal(["Par défaut", "Dry weather", "Wet weather"], Names(operational));

        var simulated = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/simulated");
        Assert.Equal(["Operational", "Dry weather", "Wet weather"], simulated.EnumerateArray().Select(s => s.GetProperty("displayName").GetString()));
        Assert.Equal(sample.WetScenario.Id, simulated[2].GetProperty("entityId").GetGuid());

        var all = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios");
        // The template comes first, then its sub-scenario, named as template/sub, then the two
        // multi-scenario entries.
        Assert.Equal([sample.Template.Id, sample.SubScenario.Id, sample.DryScenario.Id, sample.WetScenario.Id], all.EnumerateArray().Select(s => s.GetProperty("id").GetGuid()));
        Assert.Equal(["Storm template", "Storm template/Overflow", "Dry weather", "Wet weather"], all.EnumerateArray().Select(s => s.GetProperty("name").GetString()));

        var dry = await host.Client.GetFromJsonAsync<JsonElement>($"/api/scenarios/{sample.DryScenario.Id}/timeseries");
        // Each series is paired with its type label, and the labels come back with their {0} and
        // {1} placeholders unfilled.
        Assert.Equal(["Inflow:Non modifiée ({0})", "Discharge:Résultats de modèle", "Discharge volume:Résultat de {0} ({1})"],
            dry.GetProperty("series").EnumerateArray().Select(s => $"{s.GetProperty("name").GetString()}:{s.GetProperty("type").GetString()}"));
        var template = await host.Client.GetFromJsonAsync<JsonElement>($"/api/scenarios/{sample.Template.Id}/timeseries");
        Assert.Contains(template.GetProperty("series").EnumerateArray(), s => s.GetProperty("name").GetString() == "Inflow" && s.GetProperty("type").GetString() == "Métier ({0})");
    }

    [Fact]
    public async Task A_user_scenario_is_listed_as_simulated_only_once_its_status_allows_analysis()
    {
        await using var host = await SampleHost.StartAsync();
        await host.Client.PostAsJsonAsync("/api/user-scenarios", new { name = "Storm A", description = "", templateId = host.Sample.Template.Id });
        await WaitForStatusAsync(host, "Initialisé");
        // At "Initialisé" the user scenario is not yet listed as simulated, so the count stays at
        // the three fixed entries.
        Assert.Equal(3, (await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/simulated")).GetArrayLength());

        var simulationId = (await host.Client.GetFromJsonAsync<JsonElement>("/api/user-scenarios"))[0].GetProperty("simulationId").GetInt32();
        await host.Client.PostAsync($"/api/user-scenarios/simulations/{simulationId}/start-compute", null);
        await WaitForStatusAsync(host, "Simulé");
        var simulated = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/simulated");
        Assert.Equal(["Operational", "Dry weather", "Wet weather", "Storm A"], simulated.EnumerateArray().Take(4).Select(s => s.GetProperty("displayName").GetString()));
        // Once simulated, the user scenario appears fourth, carrying the template's id and a start
        // date string.
        Assert.Equal(host.Sample.Template.Id, simulated[3].GetProperty("entityId").GetGuid());
        Assert.Equal(JsonValueKind.String, simulated[3].GetProperty("startDate").ValueKind);
    }

    [Fact]
    public async Task A_scenario_reads_what_it_owns_or_wrote_from_its_container_and_the_rest_from_real_time()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        int dry = Simulation(host, "Dry weather").Id, wet = Simulation(host, "Wet weather").Id;

        // The dry scenario owns Inflow, so the series is read only from its own container, which
        // is still empty. Wet reads Inflow from real time.
        Assert.Empty(await ReadAsync(sample.Inflow, dry)); // owned, not yet edited
        Assert.Equal(145, (await ReadAsync(sample.Inflow, wet)).Length);
        Assert.Equal(145, (await ReadAsync(sample.Rain, dry)).Length);
        // The time of the last real-time Inflow sample serves as the forecast time for both
        // forecast reads.
        var forecastTime = (await ReadAsync(sample.Inflow, null)).Last().Time;
        Assert.Empty(await InSimulationAsync(dry, () => sample.Inflow.GetForecastDataSamplesAsync(From, To, forecastTime)));
        // The dry container holds no forecast for Inflow, while wet gets the real-time forecast's
        // 72 samples.
        Assert.Equal(72, (await InSimulationAsync(wet, () => sample.Inflow.GetForecastDataSamplesAsync(From, To, forecastTime))).Length);

        // A write in the scenario goes to its container, and from then on that series is read there.
        await InSimulationAsync(dry, () => sample.Rain.SaveDataSamplesAsync([new DataSample<double>(forecastTime, 7)]));
        Assert.Equal([7.0], (await ReadAsync(sample.Rain, dry)).Select(s => s.Value));
        // Real time keeps its 145 Rain samples; only the dry container holds the written 7.
        Assert.Equal(145, (await ReadAsync(sample.Rain, null)).Length);
    }

    [Fact]
    public async Task Apply_to_real_time_copies_the_value_valid_now_in_the_scenario_as_a_user_sample()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        int dry = Simulation(host, "Dry weather").Id, wet = Simulation(host, "Wet weather").Id;
        // An edit one minute ago in dry, so it is the value in force when the scenario is applied.
        await InSimulationAsync(dry, () => sample.Inflow.SaveDataSamplesAsync([new DataSample<double>(DateTime.UtcNow.AddMinutes(-1), 42)]));

        // The worker runs one task at a time: once the dry copy is there, the wet one (owning Rain gauge, never edited) is done.
        Assert.Equal(HttpStatusCode.NoContent, (await host.Client.PostAsync($"/api/multiscenarios/simulations/{wet}/apply-to-real-time", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NoContent, (await host.Client.PostAsync($"/api/multiscenarios/simulations/{dry}/apply-to-real-time", null)).StatusCode);
        // Applying runs in the background, so the test polls until a tagged real-time sample shows
        // up.
        await SampleHost.WaitUntilAsync(async () => (await ReadAsync(sample.Inflow, null)).Any(s => s.Tag != null));

        var copy = Assert.Single(await ReadAsync(sample.Inflow, null), s => s.Tag != null);
        // The copy is stored with user status and tagged with the scenario's display name.
        Assert.Equal((42.0, DataSampleStatus.User, "Dry weather"), (copy.Value, copy.Status, copy.Tag));
        // Applying the wet scenario copied nothing to Rain, since Rain was never edited there.
        Assert.DoesNotContain(await ReadAsync(sample.Rain, null), s => s.Tag != null);
        // A compute request was recorded for Inflow covering exactly the copied sample's time.
        Assert.Contains(host.Get<ComputeDispatcherFactory>().Requests, r => r.TimeSeriesId == sample.Inflow.Id && r.SampleTimes.SequenceEqual([copy.Time]));
    }

    [Fact]
    public async Task The_launcher_runs_a_model_task_once_per_scenario_simulation_using_the_model()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        int dry = Simulation(host, "Dry weather").Id, wet = Simulation(host, "Wet weather").Id;
        var editTime = DateTime.UtcNow.AddMinutes(-30);
        await InSimulationAsync(dry, () => sample.Inflow.SaveDataSamplesAsync([new DataSample<double>(editTime, 100)]));

        var context = NewContext(host);
        await host.Get<ITaskRunnerLauncher>().RunTaskAsync(sample.ScenarioModel, context);

        // One subtask per simulation using the model, real time included. Order() makes the check
        // independent of run order.
        Assert.Equal(["Dry weather", "Operational", "Wet weather"], context.Progress.SubTasks.Select(s => s.Name).Order());
        var realTime = await ReadAsync(sample.Discharge, null);
        // In real time the model writes each Inflow value times three into Discharge.
        Assert.Equal((await ReadAsync(sample.Inflow, null)).Select(s => s.Value * 3), realTime.Select(s => s.Value));
        // Dry's own Inflow holds only the edit, so its Discharge holds one sample at that time:
        // 100 times 3 gives 300.
        Assert.Equal([(editTime, 300.0)], (await ReadAsync(sample.Discharge, dry)).Select(s => (s.Time, s.Value)));
        // Wet reads Inflow from real time, so its Discharge values match the real-time ones.
        Assert.Equal(realTime.Select(s => s.Value), (await ReadAsync(sample.Discharge, wet)).Select(s => s.Value));
    }

    [Fact]
    public async Task The_launcher_matches_run_configurations_and_runs_an_unused_task_once_in_the_current_context()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        var wet = Simulation(host, "Wet weather").Id;
        var launcher = host.Get<ITaskRunnerLauncher>();

        var rainfallRun = new RecordingRunTask(sample.RainfallRun);
        var context = NewContext(host);
        await launcher.RunTaskAsync(rainfallRun, context);
        Assert.Equal(new int?[] { null }, rainfallRun.Simulations); // the default scenario's configuration: real time
        Assert.Equal(["Operational"], context.Progress.SubTasks.Select(s => s.Name));

        context = NewContext(host);
        await InSimulationAsync(wet, () => launcher.RunTaskAsync(sample.ComputeModel, context)); // used by no scenario
        // A task used by no scenario runs directly in the current wet context, with no subtasks.
        Assert.Empty(context.Progress.SubTasks);
        Assert.Equal(145, (await ReadAsync(sample.Level, wet)).Length);
        // The Level results go only to the wet container; real time gets none.
        Assert.Empty(await ReadAsync(sample.Level, null));
    }

    [Fact]
    public async Task Container_criteria_name_the_default_container_and_the_multi_scenario_ones()
    {
        await using var host = await SampleHost.StartAsync();
        var names = host.Get<IInfluxTimeSeriesDataContainerCriteriaProvider>().GetDataContainerCriteria().ContainersNames;
        // "Default" names a container exactly, while "MultiScenario_" acts as a prefix.
        Assert.Equal(["Default", "MultiScenario_"], names);
        // Every scenario container matches a listed name, either exactly or by a prefix ending in
        // an underscore.
        Assert.All(host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationMultiScenario>(),
            s => Assert.Contains(names, n => s.TimeSeriesDataContainer.Name == n || (n.EndsWith('_') && s.TimeSeriesDataContainer.Name.StartsWith(n))));
    }

    /// <summary>
    /// Single throws when no scenario simulation, or more than one, has the display name.
    /// </summary>
    private static InfluxSimulationMultiScenario Simulation(SampleHost host, string name)
        => host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationMultiScenario>().Single(s => s.DisplayName == name);

    private static IEnumerable<string?> Names(JsonElement details)
        => details.GetProperty("columnsDefinition").EnumerateArray().Select(c => c.GetProperty("name").GetString());

    private static TaskExecutionContext NewContext(SampleHost host)
        => new(host.Get<IExecutionEntityStore>(), CancellationToken.None, null, false, new TaskProgress(), DateTime.UtcNow, []);

    private static Task<DataSample<double>[]> ReadAsync(ScalarTimeSeries series, int? simulationId)
        => InSimulationAsync(simulationId, () => series.GetDataSamplesAsync(From, To));

    /// <summary>
    /// The simulation id is set inside the Capture scope, and the using block disposes that scope
    /// once the awaited action completes.
    /// </summary>
    private static async Task<T> InSimulationAsync<T>(int? simulationId, Func<Task<T>> action)
    {
        using (InfluxAsyncQueryOptions.Capture())
        {
            InfluxAsyncQueryOptions.SetSimulation(simulationId);
            return await action();
        }
    }

    /// <summary>
    /// Adapts an action without a result by returning a dummy true through the generic overload.
    /// </summary>
    private static Task InSimulationAsync(int? simulationId, Func<Task> action)
        => InSimulationAsync(simulationId, async () => { await action(); return true; });

    /// <summary>
    /// Succeeds only while exactly one user scenario exists and its status label equals the given
    /// text.
    /// </summary>
    private static Task WaitForStatusAsync(SampleHost host, string label)
        => SampleHost.WaitUntilAsync(async () => (await host.Client.GetFromJsonAsync<JsonElement>("/api/user-scenarios")) is var list
            && list.GetArrayLength() == 1 && list[0].GetProperty("statusResponse").GetProperty("label").GetString() == label);

    /// <summary>
    /// Records the simulation id that is current at each Execute. This shows which simulation, or
    /// real time as null, the launcher ran the configuration's task in.
    /// </summary>
    private sealed class RecordingRunTask(RunConfigurationBase configuration) : ITaskWithRunConfiguration
    {
        private readonly ConcurrentQueue<int?> simulations = new();

        /// <summary>
        /// Returns a copy of the queue, in the order the executions were recorded.
        /// </summary>
        public IReadOnlyList<int?> Simulations => simulations.ToList();

        public RunConfigurationBase RunConfiguration => configuration;

        public void Execute(IInfluxTaskExecutionContext context) => simulations.Enqueue(InfluxAsyncQueryOptions.SimulationId);
    }
}
