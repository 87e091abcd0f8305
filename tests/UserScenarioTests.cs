/*
 * Drives user scenarios end to end through the /api/user-scenarios routes and the scenario
 * manager: create, copy, list and details, compute, apply, delete, restart and purge. The scenario
 * worker runs operations in the background, so tests wait on status labels. Stored and RealTime
 * read samples straight from the time series store, the scenario's container or the default one.
 * This lets assertions tell where a value landed.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using Lordetro.Em2s.Application.TimeSeries;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Tests.Support;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Scenario.Services;

namespace FendaVia.Influx.Scenario.Tests;

public class UserScenarioTests
{
    private const string Route = "/api/user-scenarios";

    /// <summary>
    /// The new scenario's Inflow matches real time an hour before its simulation time. Its Level
    /// holds the same value even though real time has no Level sample.
    /// </summary>
    [Fact]
    public async Task Create_initializes_the_scenario_from_real_time_and_refuses_a_taken_or_missing_name()
    {
        await using var host = await SampleHost.StartAsync();
        var scenario = await CreateAsync(host, "Storm A");
        var sample = host.Sample;

        var observedBefore = scenario.SimulationTime.AddHours(-1);
        Assert.Equal(RealTime(host, sample.Inflow, observedBefore), Stored(host, scenario, sample.Inflow, observedBefore));
        Assert.Equal(Stored(host, scenario, sample.Inflow, observedBefore), Stored(host, scenario, sample.Level, observedBefore));
        Assert.Empty(RealTime(host, sample.Level, observedBefore));
        // Creation also registers a worksite container and a tracker simulation for the new
        // scenario id.
        Assert.Contains(host.Get<EquipmentConstraintManager>().WorksiteContainers, w => w.SimulationId == scenario.Id);
        Assert.Contains(host.Get<TimeSeriesTrackerManager>().Calls, c => c.Operation == "AddToTrackerSimulation" && c.SimulationId == scenario.Id);

        // A second Storm A is refused with 409 and a plain-text message.
        var again = await host.Client.PostAsJsonAsync(Route, new { name = "Storm A", description = "", templateId = sample.Template.Id });
        Assert.Equal(HttpStatusCode.Conflict, again.StatusCode);
        Assert.Equal("Name should be unique.", await again.Content.ReadAsStringAsync());
        // A name is required but a description is not: without one the POST still gets 204 and the
        // scenario initializes.
        var nameless = await host.Client.PostAsJsonAsync(Route, new { description = "", templateId = sample.Template.Id });
        Assert.Equal(HttpStatusCode.BadRequest, nameless.StatusCode);
        var undescribed = await host.Client.PostAsJsonAsync(Route, new { name = "Bar N", templateId = sample.Template.Id });
        Assert.Equal(HttpStatusCode.NoContent, undescribed.StatusCode);
        await WaitForLabelAsync(host, "Bar N", "Initialisé");
    }

    [Fact]
    public async Task Create_from_another_scenario_copies_its_data_shifted_to_the_new_forecast_time()
    {
        await using var host = await SampleHost.StartAsync();
        var source = await CreateAsync(host, "Source");
        // A point half an hour before the source's simulation time is overwritten with 99 inside
        // the source.
        var edited = source.SimulationTime.AddMinutes(-30);
        await WriteInAsync(source.Id, host.Sample.Inflow, edited, 99);

        var manager = host.Get<IScenarioManager>();
        // The copy's forecast time is one hour later than the source's, so the copied value is
        // expected one hour later too.
        var copy = await manager.CreateAndInitializeUserScenarioAsync(new UserScenarioInfo
        {
            Name = "Copy", Description = "", TemplateId = host.Sample.Template.Id, ForecastTime = source.SimulationTime.AddHours(1), SimulationIdToCopy = source.Id
        });
        await WaitForLabelAsync(host, "Copy", "Initialisé");

        Assert.Equal([99.0], Stored(host, copy, host.Sample.Inflow, edited.AddHours(1)));
    }

    [Fact]
    public async Task List_details_and_expiry_follow_the_scenarios_and_the_permissions()
    {
        await using var host = await SampleHost.StartAsync();
        await CreateAsync(host, "Storm A");
        // A forecast time three hours in the past makes the scenario end up expired after
        // initialization.
        var older = await host.Get<IScenarioManager>().CreateAndInitializeUserScenarioAsync(new UserScenarioInfo
        {
            Name = "Older", Description = "", TemplateId = host.Sample.Template.Id, ForecastTime = DateTime.UtcNow.AddHours(-3)
        });
        await WaitForLabelAsync(host, "Older", "Simulation expirée");

        var list = await host.Client.GetFromJsonAsync<JsonElement>(Route);
        Assert.Equal(["Storm A", "Older"], list.EnumerateArray().Select(s => s.GetProperty("name").GetString()));
        Assert.True(list[0].GetProperty("canManage").GetBoolean());

        // Revoking the apply permission turns canApply off in the next list response.
        host.Get<Lordetro.Em2s.Application.Authorization.AuthorizationChecker>().Revoke(Security.Permissions.InfluxHierarchicalPermissions.OperatorScenarioApply);
        list = await host.Client.GetFromJsonAsync<JsonElement>(Route);
        Assert.False(list[0].GetProperty("canApply").GetBoolean());

        // Details are asked for by template id. The X-Simulation-Id header picks the scenario that
        // the first column shows.
        var request = new HttpRequestMessage(HttpMethod.Get, $"{Route}/{host.Sample.Template.Id}");
        request.Headers.Add("X-Simulation-Id", older.Id.ToString());
        var details = JsonDocument.Parse(await (await host.Client.SendAsync(request)).Content.ReadAsStringAsync()).RootElement;
        Assert.Equal("Inflow form", details.GetProperty("forms")[0].GetProperty("name").GetString());
        var columns = details.GetProperty("columnsDefinition").EnumerateArray().ToList();
        Assert.Equal([0, 1, 2, 3], columns.Select(c => c.GetProperty("id").GetInt32()));
        Assert.Equal(older.Id, columns[0].GetProperty("simulationId").GetInt32());
        // Four columns: the operator scenario, the operational one without a simulation id, and
        // two predefined ones.
        Assert.Equal(["Operator", "Operational", "Predefined", "Predefined"], columns.Select(c => c.GetProperty("scenarioColumnType").GetString()));
        Assert.Equal(JsonValueKind.Null, columns[1].GetProperty("simulationId").ValueKind);
        Assert.Equal(TimeSpan.FromHours(6), TimeSpan.Parse(details.GetProperty("timeContext").GetProperty("hindcastHorizon").GetString()!));

        // A template id that matches nothing gives 404.
        var unknown = await host.Client.GetAsync($"{Route}/{Guid.NewGuid()}");
        Assert.Equal(HttpStatusCode.NotFound, unknown.StatusCode);
    }

    [Fact]
    public async Task Compute_runs_the_models_in_the_scenario_then_creates_and_runs_the_sub_scenarios()
    {
        await using var host = await SampleHost.StartAsync();
        var scenario = await CreateAsync(host, "Storm A");
        var at = scenario.SimulationTime.AddHours(-1);
        var inflow = Stored(host, scenario, host.Sample.Inflow, at).Single();

        // start-compute answers 204 at once; the label turns Simulé only when the background run
        // ends.
        Assert.Equal(HttpStatusCode.NoContent, (await host.Client.PostAsync($"{Route}/simulations/{scenario.Id}/start-compute", null)).StatusCode);
        await WaitForLabelAsync(host, "Storm A", "Simulé");

        // Level is written as twice the scenario's Inflow inside the scenario only. A sub-scenario
        // "Storm A > Overflow" gets Overflow equal to Inflow.
        Assert.Equal([2 * inflow], Stored(host, scenario, host.Sample.Level, at));
        Assert.Empty(RealTime(host, host.Sample.Level, at));
        var sub = host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationUserScenario>().Single(s => s.DisplayName == "Storm A > Overflow");
        Assert.Equal([inflow], Stored(host, sub, host.Sample.Overflow, at));
        var simulated = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/simulated");
        Assert.Contains(simulated.EnumerateArray(), s => s.GetProperty("displayName").GetString() == "Storm A");
    }

    [Fact]
    public async Task Apply_writes_the_changed_values_to_real_time_and_an_expired_scenario_fails()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        var scenario = await CreateAsync(host, "Storm A");
        // Loops until now lies within 140 seconds of its rounded value, away from the midpoint
        // where rounding flips, so this rounding matches the task's.
        while (Math.Abs((DateTime.UtcNow - DateTime.UtcNow.Round(sample.Template.ModelTimeStep)).TotalSeconds) > 140)
        {
            await Task.Delay(1000); // the task rounds its own clock: keep clear of a rounding boundary
        }

        var now = DateTime.UtcNow.Round(sample.Template.ModelTimeStep);
        // 42 is written inside the scenario at the rounded current time step.
        await WriteInAsync(scenario.Id, sample.Inflow, now, 42);

        await host.Client.PostAsync($"{Route}/simulations/{scenario.Id}/apply-to-real-time", null);
        await WaitForLabelAsync(host, "Storm A", "Appliqué");

        // The applied value appears in real time, tagged User with the template's name, and a
        // compute request is dispatched for Inflow.
        var applied = await sample.Inflow.GetDataSamplesAsync(now.AddMinutes(-5), now.AddMinutes(5));
        Assert.Contains(applied, s => s.Value == 42 && s.Status == DataSampleStatus.User && s.Tag == sample.Template.Name);
        Assert.Contains(host.Get<ComputeDispatcherFactory>().Requests, r => r.TimeSeriesId == sample.Inflow.Id);

        // A negative expiration duration puts the scenario past expiry, so the second apply ends
        // in Erreur.
        sample.Template.ExpirationDuration = TimeSpan.FromHours(-1);
        await host.Client.PostAsync($"{Route}/simulations/{scenario.Id}/apply-to-real-time", null);
        await WaitForLabelAsync(host, "Storm A", "Erreur");
    }

    [Fact]
    public async Task Delete_unregisters_the_scenario_and_clears_its_host_resources()
    {
        await using var host = await SampleHost.StartAsync();
        var scenario = await CreateAsync(host, "Storm A");

        Assert.Equal(HttpStatusCode.NoContent, (await host.Client.DeleteAsync($"{Route}/simulations/{scenario.Id}")).StatusCode);

        Assert.Empty((await host.Client.GetFromJsonAsync<JsonElement>(Route)).EnumerateArray());
        Assert.Null(host.Get<IInfluxSimulationManager>().GetSimulation(scenario.Id));
        Assert.DoesNotContain(host.Get<EquipmentConstraintManager>().WorksiteContainers, w => w.SimulationId == scenario.Id);
        Assert.Contains(host.Get<TimeSeriesTrackerManager>().Calls, c => c.Operation == "ClearTrackerForSimulation" && c.SimulationId == scenario.Id);
    }

    [Fact]
    public async Task Worker_notifies_progress_lists_tasks_and_a_restart_reloads_the_scenarios()
    {
        // The test fixes the database path so a second host can reopen it; keepDatabase stops the
        // first dispose from deleting it.
        var databasePath = Path.Combine(Path.GetTempPath(), $"scenario-tests-{Guid.NewGuid():N}.sqlite");
        int id;
        await using (var host = await SampleHost.StartAsync(databasePath, keepDatabase: true))
        {
            id = (await CreateAsync(host, "Storm A")).Id;
            var notifications = host.Get<NotificationManager>().Notifications;
            // Every notification goes out on the Scenarios thread, and at least one reports
            // progress.
            Assert.All(notifications, n => Assert.Equal("Scenarios", n.ThreadName));
            Assert.Contains(notifications, n => n.Notification is ScenarioProgressNotification);
            Assert.Contains(host.Get<CustomServicesManager>().CustomServices, t => t == typeof(IScenarioTaskManager));
            // A task info built around a compute task reports running, while the task manager
            // lists no task once creation is done.
            var running = ScenarioTaskInfoFactory.Create(new UserScenarioTaskCompute((InfluxSimulationUserScenario)host.Get<IInfluxSimulationManager>().GetSimulation(id)), new TaskProgress());
            Assert.True(running.IsRunning);
            Assert.Empty(host.Get<IScenarioTaskManager>().GetTasks());
        }

        // The restarted host reloads the scenario from the kept file; this dispose deletes the
        // file.
        await using (var restarted = await SampleHost.StartAsync(databasePath))
        {
            Assert.IsType<InfluxSimulationUserScenario>(restarted.Get<IInfluxSimulationManager>().GetSimulation(id));
            Assert.Single((await restarted.Client.GetFromJsonAsync<JsonElement>(Route)).EnumerateArray());
            Assert.NotNull(await restarted.Get<IUserScenarioInfoService>().GetUserScenarioInfoAsync(id));
            Assert.Null(await restarted.Get<IUserScenarioInfoService>().GetUserScenarioInfoAsync(id + 100));
        }
    }

    [Fact]
    public async Task Purge_marks_scenarios_past_their_retention_deleted_and_purges_their_container()
    {
        await using var host = await SampleHost.StartAsync();
        var scenario = await CreateAsync(host, "Storm A");
        // A negative retention puts the scenario past retention at once.
        host.Sample.Template.RetentionDuration = TimeSpan.FromHours(-1);
        // A separate task manager is built from the app's services so its loop delays can be
        // shortened. Start and Stop bracket the wait for the deletion.
        var purger = ActivatorUtilitiesCreate<ScenarioTaskManager>(host);
        purger.LoopDelay = 20;
        purger.DeletionLoopDelayMultiplier = 1;
        purger.Start();
        await SampleHost.WaitUntilAsync(() => Task.FromResult(host.Get<IInfluxSimulationManager>().GetSimulation(scenario.Id) is null));
        purger.Stop();

        // After the purge the scenario's container holds no series and the list is empty.
        Assert.Empty(host.Get<TimeSeriesStore>().GetSeriesIds(scenario.ScenarioContainer.Id));
        Assert.Empty((await host.Client.GetFromJsonAsync<JsonElement>(Route)).EnumerateArray());
    }

    /// <summary>
    /// Posts with the description equal to the name, expects 204 and waits for Initialisé. It then
    /// finds the scenario by display name, and Single fails if two share it.
    /// </summary>
    internal static async Task<InfluxSimulationUserScenario> CreateAsync(SampleHost host, string name)
    {
        var response = await host.Client.PostAsJsonAsync(Route, new { name, description = name, templateId = host.Sample.Template.Id });
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        await WaitForLabelAsync(host, name, "Initialisé");
        return host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationUserScenario>().Single(s => s.DisplayName == name);
    }

    /// <summary>
    /// A match needs the name, the label and no operation in progress, so a label shown while work
    /// continues does not end the wait.
    /// </summary>
    internal static Task WaitForLabelAsync(SampleHost host, string name, string label) => SampleHost.WaitUntilAsync(async () =>
    {
        var list = await host.Get<IScenarioManager>().GetUserScenariosAsync();
        return list.Any(s => s.Name == name && s.StatusResponse.Label == label && !s.OperationInProgress);
    });

    internal static async Task WriteInAsync(int simulationId, ScalarTimeSeries series, DateTime time, double value)
    {
        using (InfluxAsyncQueryOptions.Capture())
        {
            InfluxAsyncQueryOptions.SetSimulation(simulationId);
            await series.SaveDataSamplesAsync([new DataSample<double>(time, value)]);
        }
    }

    /// <summary>
    /// Reads observed samples at exactly one time point from the scenario's own container.
    /// </summary>
    internal static double[] Stored(SampleHost host, InfluxSimulationUserScenario scenario, ScalarTimeSeries series, DateTime time)
        => host.Get<TimeSeriesStore>().GetObserved<double>(scenario.ScenarioContainer.Id, series.Id, time, time).Select(s => s.Value).ToArray();

    /// <summary>
    /// Same read on the default container, which holds the real-time data.
    /// </summary>
    internal static double[] RealTime(SampleHost host, ScalarTimeSeries series, DateTime time)
        => host.Get<TimeSeriesStore>().GetObserved<double>(host.Get<TimeSeriesDataContainerManager>().Default.Id, series.Id, time, time).Select(s => s.Value).ToArray();

    /// <summary>
    /// Builds an instance that is not taken from the container, resolving its constructor
    /// parameters from the app's services.
    /// </summary>
    private static T ActivatorUtilitiesCreate<T>(SampleHost host)
        => Microsoft.Extensions.DependencyInjection.ActivatorUtilities.CreateInstance<T>(host.App.Services);
}
