/*
 * Covers the rainfall model task registered for the sample run. It is started through
 * TaskRegistrationService as a scheduled or user run, or directly through Execute and
 * ExecuteOffline. Most tests write gauge rain with WriteRainAsync, run the task and take the
 * resulting RainfallModelExecution from ModelExecutionRepository. AssertRainAsync then checks raw
 * and net rain over that execution's window and returns the step times, which callers count or
 * compare with dispatcher requests. The window is read from the execution itself, forecast time
 * minus hindcast up to forecast time plus forecast, so assertions follow whatever times the run
 * chose. Other tests check history purging, input collection across run configurations and
 * key-value tables for catchment collections.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution;
using FendaVia.Influx.Scenario.Tests.Support;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Scenario.Tests;

/// <summary>Rainfall runs of the sample "Rainfall run" (spin-up 6 h, hindcast 1 h, 5-minute period and step, runoff 0.5).</summary>
public class RainfallTests
{
    private const string RunName = "Rainfall run";
    /// <summary>
    /// Both the spacing of the written gauge rain and the rounding checks use this five-minute
    /// step, matching the run's period.
    /// </summary>
    private static readonly TimeSpan Step = TimeSpan.FromMinutes(5);

    [Fact]
    public async Task Scheduled_run_is_registered_and_purges_old_runs_then_saves_raw_and_net_rain()
    {
        await using var host = await SampleHost.StartAsync();
        // The run is registered under its configuration name, does not start at startup, uses its
        // run configuration's scheduler and has not run yet.
        var registered = host.Get<TaskRegistrationService>().Tasks[RunName];
        Assert.False(registered.Configuration.RunImmediatelyAfterStartup);
        Assert.Same(host.Sample.RainfallRun.InfluxScheduler, registered.Configuration.Scheduler);
        Assert.Equal(0, registered.RunCount);

        var repository = host.Get<ModelExecutionRepository>();
        // A successful two-day-old execution exists beforehand; afterward only the new execution
        // remains, so the run purges it.
        repository.CreateNewModelExecution<RainfallModelExecution>(host.Sample.RainfallModel, RunName, DateTime.UtcNow.AddDays(-2)).ExecutionEnd(true);
        var rain = await WriteRainAsync(host);

        await host.Get<TaskRegistrationService>().RunNowAsync(RunName);

        var run = Assert.Single(repository.Executions.OfType<RainfallModelExecution>());
        Assert.True(run.Succeeded);
        // The run directory ends with the execution id padded to eight digits, so id 42 gives
        // 00000042.
        Assert.Equal(Path.Combine(InfluxEnvironment.DataDirectory, "Multi Scenario Rainfall", "Rainfall", $"{run.Id:00000000}"), run.RunDirectory);
        Assert.True(Directory.Exists(run.RunDirectory));
        Assert.Equal(run.ForecastTime, run.ForecastTime.Round(Step));
        // The hindcast equals the 6 h spin-up and there is no forecast part.
        Assert.Equal((TimeSpan.FromHours(6), TimeSpan.Zero), (run.Hindcast, run.Forecast));
        var rawTimes = await AssertRainAsync(host, run, rain);
        // Each saved series gets exactly one request on the run's dispatcher, and its sample times
        // are exactly the raw rain times in the window.
        var requests = host.Get<ComputeDispatcherFactory>().Requests.Where(r => r.DispatcherName == "Rainfall - Rainfall run").ToList();
        Assert.Equal(rawTimes, requests.Single(r => r.TimeSeriesId == host.Sample.RawRain.Id).SampleTimes);
        Assert.Equal(rawTimes, requests.Single(r => r.TimeSeriesId == host.Sample.NetRain.Id).SampleTimes);
        Assert.Equal(1, registered.RunCount);
    }

    [Fact]
    public async Task User_run_uses_the_default_last_hour_and_waits_for_the_step_without_timeout()
    {
        await using var host = await SampleHost.StartAsync();
        // The task is taken from the registration so Execute can be called directly with a custom
        // context and progress handler.
        var task = (RainfallModelTask)host.Get<TaskRegistrationService>().Tasks[RunName].Task;
        var rain = await WriteRainAsync(host);
        var before = DateTime.UtcNow;

        // Default user options cover the last hour, ending on a five-minute boundary within half a
        // step (2.5 minutes) of the moment the test ran.
        var options = Assert.IsType<RainfallUserRunUserParameters>(task.GetUserRunDefaultOptions());
        Assert.Equal(TimeSpan.FromHours(1), options.EndTime - options.StartTime);
        Assert.Equal(options.EndTime, options.EndTime.Round(Step));
        Assert.InRange(options.EndTime, before.AddMinutes(-2.5), DateTime.UtcNow.AddMinutes(2.5));

        // With no time allowed a scheduled run would return at once; a user run still waits for its (slowed) time step.
        host.Sample.RainfallRun.Timeout = TimeSpan.Zero;
        var progress = new TaskProgress();
        // Sleeping 300 ms when progress reports 90 percent makes the step outlast the zero timeout
        // set above.
        progress.ProgressChanged += (_, _) => Thread.Sleep(progress.Percent == 90 ? 300 : 0);
        // The context passes the options as user parameters and false as the startup flag.
        task.Execute(new TaskExecutionContext(host.Runtime.EntityStore, CancellationToken.None, options, false, progress, DateTime.UtcNow, []));

        var run = Assert.Single(host.Get<ModelExecutionRepository>().Executions.OfType<RainfallModelExecution>());
        Assert.True(run.Succeeded);
        // A user run's forecast time is the end of its window, so the whole hour is hindcast.
        Assert.Equal((options.EndTime, TimeSpan.FromHours(1), TimeSpan.Zero), (run.ForecastTime, run.Hindcast, run.Forecast));
        Assert.NotEmpty(await AssertRainAsync(host, run, rain));
    }

    [Fact]
    public async Task Offline_startup_step_deletes_this_configurations_history_then_runs()
    {
        await using var host = await SampleHost.StartAsync();
        var task = (RainfallModelTask)host.Get<TaskRegistrationService>().Tasks[RunName].Task;
        var repository = host.Get<ModelExecutionRepository>();
        var now = DateTime.UtcNow;
        // Two executions of this configuration, one finished an hour ago and one unfinished three
        // days ahead, plus one of another configuration named Radar run.
        repository.CreateNewModelExecution<RainfallModelExecution>(host.Sample.RainfallModel, RunName, now.AddHours(-1)).ExecutionEnd(true);
        repository.CreateNewModelExecution<RainfallModelExecution>(host.Sample.RainfallModel, RunName, now.AddDays(3));
        var other = repository.CreateNewModelExecution<RainfallModelExecution>(host.Sample.RainfallModel, "Radar run", now.AddHours(-1));
        var rain = await WriteRainAsync(host);

        // The startup step removes both executions of this configuration and keeps the Radar run
        // one first in the list. It then adds a successful run whose window reaches back the 6 h
        // spin-up.
        task.ExecuteOffline(OfflineContext(host, isStartupTask: true));

        var executions = repository.Executions.OfType<RainfallModelExecution>().ToList();
        Assert.Equal(2, executions.Count);
        Assert.Same(other, executions[0]);
        Assert.True(executions[1].Succeeded);
        Assert.Equal(TimeSpan.FromHours(6), executions[1].Hindcast);
        Assert.NotEmpty(await AssertRainAsync(host, executions[1], rain));

        // A later step keeps the history.
        task.ExecuteOffline(OfflineContext(host, isStartupTask: false));
        // The count covers all executions: the Radar run one, the startup run and the new one.
        Assert.Equal(3, repository.Executions.Count);
    }

    [Fact]
    public async Task Model_inputs_are_the_distinct_inputs_of_its_run_configurations()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        // A second run configuration under the same model reads a new radar input and the sample
        // rain input again.
        var radar = new RainfallInput { Name = "Radar input" };
        var radarRun = new RainfallExecutionConfiguration { Name = "Radar run", Parent = sample.RainfallModel };
        radarRun.Inputs.Add(new RainfallSourceInput { RainfallInput = radar });
        radarRun.Inputs.Add(new RainfallSourceInput { RainfallInput = sample.RainInput });
        host.Runtime.EntityStore.Add(radar, radarRun);

        // Each input is listed once, the sample input before the radar one, whether read from the
        // entity store or from a save-changes context; a context with no children yields nothing.
        Assert.Equal(new[] { sample.RainInput, radar }, sample.RainfallModel.GetInputs(host.Runtime.EntityStore));
        Assert.Equal(new[] { sample.RainInput, radar }, sample.RainfallModel.GetInputs(new SaveChangesContext(host.Runtime.EntityStore)));
        Assert.Empty(sample.RainfallModel.GetInputs(new SaveChangesContext(new EntityStore())));
    }

    [Fact]
    public async Task User_window_is_rounded_to_the_period_and_the_forecast_time_clamped_into_it()
    {
        await using var host = await SampleHost.StartAsync();
        var registration = host.Get<TaskRegistrationService>();
        var repository = host.Get<ModelExecutionRepository>();
        var rain = await WriteRainAsync(host);
        // Rounding now to the step makes the window edges in the requests below sit one minute off
        // five-minute boundaries.
        var now = DateTime.UtcNow.Round(Step);

        // Past window: the forecast time is its end (not rounded), start and end are rounded to 5 minutes.
        await registration.RunNowAsync(RunName, new RainfallUserRunUserParameters { StartTime = now.AddHours(-3).AddMinutes(1), EndTime = now.AddHours(-2).AddMinutes(-1) });
        var past = repository.Executions.OfType<RainfallModelExecution>().Last();
        // Traced: start now-3h+1m rounds to now-3h and end now-2h-1m rounds to now-2h. Because the
        // forecast time stays now-2h-1m, hindcast 59 minutes and forecast 1 minute reproduce the
        // rounded window. That hour holds 13 five-minute steps, both ends counted.
        Assert.Equal((now.AddHours(-2).AddMinutes(-1), TimeSpan.FromMinutes(59), TimeSpan.FromMinutes(1)), (past.ForecastTime, past.Hindcast, past.Forecast));
        Assert.Equal(13, (await AssertRainAsync(host, past, rain)).Count);

        // Future window: the forecast time is its start; there is no rain yet, nothing is saved, the run still succeeds.
        await registration.RunNowAsync(RunName, new RainfallUserRunUserParameters { StartTime = now.AddHours(1), EndTime = now.AddHours(2) });
        var future = repository.Executions.OfType<RainfallModelExecution>().Last();
        Assert.Equal((now.AddHours(1), TimeSpan.Zero, TimeSpan.FromHours(1)), (future.ForecastTime, future.Hindcast, future.Forecast));
        Assert.True(future.Succeeded);
        // Nothing raw is stored from just after now to three hours ahead.
        Assert.Empty(await host.Sample.RawRain.GetDataSamplesAsync(now.AddMinutes(1), now.AddHours(3)));
    }

    [Fact]
    public async Task Failed_run_is_recorded_and_ignored_then_the_start_follows_the_last_successful_run()
    {
        await using var host = await SampleHost.StartAsync();
        var registration = host.Get<TaskRegistrationService>();
        var repository = host.Get<ModelExecutionRepository>();
        var rain = await WriteRainAsync(host);

        // A zero compute step makes the run throw ArgumentException out of RunNowAsync. The
        // execution is still recorded as failed with that error, and no raw rain is written over
        // the last seven hours.
        host.Sample.RainfallModel.ComputeStep = TimeSpan.Zero;
        await Assert.ThrowsAsync<ArgumentException>(() => registration.RunNowAsync(RunName));
        var failed = Assert.Single(repository.Executions.OfType<RainfallModelExecution>());
        Assert.False(failed.Succeeded);
        Assert.Contains("computation step must be positive", failed.Errors);
        Assert.Empty(await host.Sample.RawRain.GetDataSamplesAsync(DateTime.UtcNow.AddHours(-7), DateTime.UtcNow));

        // The failed run is not a valid execution: the window reaches back by the spin-up.
        host.Sample.RainfallModel.ComputeStep = Step;
        await registration.RunNowAsync(RunName);
        var first = repository.Executions.OfType<RainfallModelExecution>().Last();
        Assert.Equal(TimeSpan.FromHours(6), first.Hindcast);

        // The next run starts at the last successful forecast time minus the 1 h hindcast.
        await registration.RunNowAsync(RunName);
        var second = repository.Executions.OfType<RainfallModelExecution>().Last();
        Assert.Equal(first.ForecastTime.AddHours(-1), second.ForecastTime - second.Hindcast);
        Assert.NotEmpty(await AssertRainAsync(host, second, rain));
    }

    [Fact]
    public async Task Collection_saved_as_table_gets_key_value_tables_and_its_children_are_skipped()
    {
        await using var host = await SampleHost.StartAsync();
        var sample = host.Sample;
        // Input results are persisted, so a plain gauge input series is expected to receive the
        // rain.
        sample.RainfallModel.PersistInputResult = true;
        // The collection is saved as tables, and the child catchment sits under it.
        var collection = new ModellingCatchmentCollection { Name = "South catchments", SaveAsTableTimeseries = true };
        var child = new Catchment { Name = "South catchment", Parent = collection };
        var rawTable = new KeyValueTableTimeSeries { Name = "South raw rain table" };
        var inputTable = new KeyValueTableTimeSeries { Name = "South gauge table" };
        ScalarTimeSeries childRaw = new(), childInput = new(), childNet = new(), northInput = new();
        // Both the collection and its child use the sample rainfall model.
        foreach (var area in new RainArea[] { collection, child })
        {
            area.AttachedProperties[typeof(RainSetting)] = new RainSetting { RainfallModel = sample.RainfallModel };
        }

        collection.AttachedEntities["Raw Rain"] = new AttachedEntityMapping<KeyValueTableTimeSeries> { Entity = rawTable };
        // The input table is keyed by the collection id, the model id and the input name joined by
        // underscores, while the raw rain table uses the plain name.
        collection.AttachedEntities[$"{collection.Id}_{sample.RainfallModel.Id}_Gauge input"] = new AttachedEntityMapping<KeyValueTableTimeSeries> { Entity = inputTable };
        // The child's runoff coefficient of 0.25 replaces the model's 0.5 for its net rain.
        child.AttachedProperties[typeof(NetRainSetting)] = new NetRainSetting { Enable = true, RunoffCoefficient = 0.25 };
        child.AttachedTimeSeries["Raw Rain"] = childRaw;
        child.AttachedTimeSeries["Gauge input"] = childInput;
        child.AttachedTimeSeries["NetRain"] = childNet;
        // The sample rain area, outside the collection, gets a plain input series.
        sample.RainArea.AttachedTimeSeries["Gauge input"] = northInput;
        host.Runtime.EntityStore.Add(collection, child);
        var rain = await WriteRainAsync(host);

        await host.Get<TaskRegistrationService>().RunNowAsync(RunName);

        var run = Assert.Single(host.Get<ModelExecutionRepository>().Executions.OfType<RainfallModelExecution>());
        var (start, end) = (run.ForecastTime - run.Hindcast, run.ForecastTime);
        var times = await AssertRainAsync(host, run, rain);
        // Each table row lists the collection then the child as id=value pairs, both holding the
        // gauge rain at that time; 3 mm gives "collectionId=3;childId=3" with the real ids.
        var expectedRows = times.Select(t => (t, $"{collection.Id}={rain[t]};{child.Id}={rain[t]}")).ToList();
        foreach (var table in new[] { rawTable, inputTable })
        {
            var samples = await table.GetDataSamplesAsync(start, end);
            Assert.Equal(expectedRows, samples.Select(s => (s.Time, string.Join(";", s.Value.Rows.Select(r => $"{r[0]}={r[1]}")))));
        }

        // The area outside the collection gets its input as a plain series. The child's raw and
        // input series stay empty, as the collection's tables carry them. The child's net rain
        // uses 0.25, so 3 mm gives 0.75.
        Assert.Equal(times.Select(t => (t, rain[t])), (await northInput.GetDataSamplesAsync(start, end)).Select(s => (s.Time, s.Value)));
        Assert.Empty(await childRaw.GetDataSamplesAsync(start, end));
        Assert.Empty(await childInput.GetDataSamplesAsync(start, end));
        Assert.Equal(times.Select(t => (t, rain[t] * 0.25)), (await childNet.GetDataSamplesAsync(start, end)).Select(s => (s.Time, s.Value)));
    }

    /// <summary>Writes gauge rain (1 to 4 mm, repeating) every 5 minutes over the last 8 hours; returns it by time.</summary>
    private static async Task<Dictionary<DateTime, double>> WriteRainAsync(SampleHost host)
    {
        var now = DateTime.UtcNow;
        // Round can land after now; then one step is taken back so the last sample is at or before
        // now, so if 12:03 rounds to 12:05 the last sample is at 12:00.
        var last = now.Round(Step) > now ? now.Round(Step) - Step : now.Round(Step);
        // 97 samples span 8 hours at 12 per hour plus the latest one; values cycle 1, 2, 3, 4
        // going back in time from that latest sample.
        var rain = Enumerable.Range(0, 97).ToDictionary(i => last.AddMinutes(-5 * i), i => 1.0 + i % 4);
        await host.Sample.Rain.SaveDataSamplesAsync(rain.Select(p => new DataSample<double>(p.Key, p.Value)).ToList());
        return rain;
    }

    /// <summary>
    /// Checks the catchment's raw rain over the run's window is the gauge rain at each step (one gauge sample per
    /// 5-minute step, one input) and its net rain half of it; returns the times.
    /// </summary>
    private static async Task<List<DateTime>> AssertRainAsync(SampleHost host, ModelExecution run, Dictionary<DateTime, double> rain)
    {
        // Both window ends are included, so a 6 h hindcast with no forecast covers up to 73 gauge
        // steps.
        var (start, end) = (run.ForecastTime - run.Hindcast, run.ForecastTime + run.Forecast);
        var expected = rain.Where(p => p.Key >= start && p.Key <= end).OrderBy(p => p.Key).ToList();
        var raw = await host.Sample.RawRain.GetDataSamplesAsync(start, end);
        var net = await host.Sample.NetRain.GetDataSamplesAsync(start, end);
        Assert.Equal(expected.Select(p => (p.Key, p.Value)), raw.Select(s => (s.Time, s.Value)));
        Assert.Equal(expected.Select(p => (p.Key, p.Value * 0.5)), net.Select(s => (s.Time, s.Value)));
        return expected.Select(p => p.Key).ToList();
    }

    /// <summary>
    /// Offline runs get no user parameters, only the startup flag.
    /// </summary>
    private static TaskExecutionContext OfflineContext(SampleHost host, bool isStartupTask) =>
        new(host.Runtime.EntityStore, CancellationToken.None, null, isStartupTask, new TaskProgress(), DateTime.UtcNow, []);

    private sealed class SaveChangesContext(IExecutionEntityStore store) : IInfluxEntitySaveChangesContext
    {
        /// <summary>
        /// Children are found by scanning the store for entities whose parent has the given id,
        /// then filtering by type; an empty store yields none.
        /// </summary>
        public IEnumerable<T> GetChildren<T>(Guid parentId) => store.Entities.Where(e => e.Parent?.Id == parentId).OfType<T>();
    }
}
