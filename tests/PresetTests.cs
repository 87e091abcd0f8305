/*
 * Exercises user-scenario presets end to end against a started SampleHost. It posts to the preset
 * routes over HTTP, then checks stored samples, forecast times and simulation status. Tests build
 * a source scenario with the CreateAsync and WriteInAsync helpers imported from UserScenarioTests.
 * They turn it into a preset through CreatePresetAsync, which posts the request and polls
 * StatusAsync until PresetComputed is set, so later assertions see a finished copy. The last two
 * tests call the previous-sample logic directly, once as a plain function and once through the
 * forecast retriever. Pairs flattens samples into time and value tuples for comparison.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.Scenario.Tests.Support;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;
using static FendaVia.Influx.Scenario.Tests.UserScenarioTests;

namespace FendaVia.Influx.Scenario.Tests;

public class PresetTests
{
    private const string Route = "/api/user-scenarios";

    [Fact]
    public async Task Create_copies_the_source_scenario_into_a_read_only_preset_and_refuses_a_used_name_or_unknown_source()
    {
        await using var host = await SampleHost.StartAsync();
        var source = await CreateAsync(host, "Storm A");
        var edited = source.SimulationTime.AddHours(-1);
        // The edited value sits one hour before the simulation time, inside the copied window, and
        // must reach the preset unchanged.
        await WriteInAsync(source.Id, host.Sample.Inflow, edited, 77);
        var hindcastStart = source.SimulationTime - host.Sample.Template.HindcastHorizon;
        // This value lies three minutes before the hindcast start, outside the window. Once the
        // deletion below leaves no sample exactly at the start, the preset is expected to hold
        // this 55 at the hindcast start, carried forward from the earlier sample.
        await WriteInAsync(source.Id, host.Sample.Inflow, hindcastStart.AddMinutes(-3), 55);
        // The simulation id is set inside the Capture scope so the deletion targets the source
        // scenario's data; criteria with equal bounds remove any sample at exactly the hindcast
        // start.
        using (InfluxAsyncQueryOptions.Capture())
        {
            InfluxAsyncQueryOptions.SetSimulation(source.Id);
            await host.Sample.Inflow.DeleteDataSamplesAsync(new DataSamplesDeletionCriteria(hindcastStart, hindcastStart), default);
        }

        var preset = await CreatePresetAsync(host, "Preset 1", source.Id);

        Assert.True(preset.IsReadOnly);
        Assert.Equal(source.SimulationTime, preset.SimulationTime);
        Assert.Equal([77.0], Stored(host, preset, host.Sample.Inflow, edited));
        Assert.Equal([55.0], Stored(host, preset, host.Sample.Inflow, hindcastStart));
        // The preset holds a single forecast time, equal to the source's simulation time.
        var forecastTime = host.Get<TimeSeriesStore>().GetForecastTimes(preset.ScenarioContainer.Id, host.Sample.Inflow.Id, DateTime.MinValue, DateTime.MaxValue);
        Assert.Equal([source.SimulationTime], forecastTime);

        // The refused name belongs to the ordinary source scenario, not a preset, so a clash with
        // any such scenario is refused; each refusal is checked by its message text only.
        var usedName = await host.Client.PostAsJsonAsync($"{Route}/preset", new { name = "Storm A", simulationId = source.Id });
        Assert.Contains("A simulation with this name already exists.", await usedName.Content.ReadAsStringAsync());
        // No simulation with id 999 is created here, so the source lookup fails.
        var unknownSource = await host.Client.PostAsJsonAsync($"{Route}/preset", new { name = "Preset 2", simulationId = 999 });
        Assert.Contains("The simulation '999' does not exist.", await unknownSource.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task List_details_and_delete_show_the_presets_read_only()
    {
        await using var host = await SampleHost.StartAsync();
        var source = await CreateAsync(host, "Storm A");
        var preset = await CreatePresetAsync(host, "Preset 1", source.Id);
        await CreatePresetAsync(host, "Preset 2", source.Id);

        var presets = await host.Client.GetFromJsonAsync<JsonElement>($"{Route}/presets");
        // The listing order is not relied on, so names are sorted before comparing.
        Assert.Equal(["Preset 1", "Preset 2"], presets.EnumerateArray().Select(p => p.GetProperty("name").GetString()).Order());
        Assert.Equal("Storm template", presets[0].GetProperty("userScenarioTemplateName").GetString());
        // The JSON date is converted to UTC before comparing it with the source simulation time.
        Assert.Equal(source.SimulationTime, presets[0].GetProperty("forecastTime").GetDateTime().ToUniversalTime());
        Assert.True(presets[0].GetProperty("canManage").GetBoolean());

        var details = await host.Client.GetFromJsonAsync<JsonElement>($"{Route}/preset/details/{preset.Id}");
        Assert.Equal("Preset 1", details.GetProperty("name").GetString());
        // Every column of the preset details is read-only and saving is hidden, so a preset cannot
        // be edited through its form.
        Assert.All(details.GetProperty("columnsDefinition").EnumerateArray(), c => Assert.True(c.GetProperty("isReadOnly").GetBoolean()));
        Assert.False(details.GetProperty("displaySettings").GetProperty("showSave").GetBoolean());

        await host.Client.DeleteAsync($"{Route}/preset/{preset.Id}");
        presets = await host.Client.GetFromJsonAsync<JsonElement>($"{Route}/presets");
        Assert.Equal(["Preset 2"], presets.EnumerateArray().Select(p => p.GetProperty("name").GetString()));
    }

    [Fact]
    public async Task Apply_cleans_the_target_forms_and_copies_the_preset_shifted_to_the_target_time()
    {
        // The target uses a template with both the inflow form and this level form, so the apply
        // request covers a series the response later reports as not copied.
        var levelForm = new DataEditForm { Name = "Level form" };
        var levelTemplate = new UserScenarioTemplate { Name = "Level template", HindcastHorizon = TimeSpan.FromHours(6), ForecastHorizon = TimeSpan.FromHours(6) };
        await using var host = await SampleHost.StartAsync(configure: (runtime, sample) =>
        {
            levelForm.TimeSeries.Add(sample.Level);
            levelTemplate.EditForms.Add(sample.InflowForm);
            levelTemplate.EditForms.Add(levelForm);
            runtime.EntityStore.Add(levelForm, levelTemplate);
        });
        var inflow = host.Sample.Inflow;
        var source = await CreateAsync(host, "Storm A");
        var edited = source.SimulationTime.AddHours(-1);
        await WriteInAsync(source.Id, inflow, edited, 77);
        var preset = await CreatePresetAsync(host, "Preset 1", source.Id);
        // The target's forecast time is one hour after the source's, giving a one-hour offset when
        // simulation times follow forecast times.
        var target = await host.Get<IScenarioManager>().CreateAndInitializeUserScenarioAsync(new UserScenarioInfo
        {
            Name = "Storm B", Description = "", TemplateId = levelTemplate.Id, ForecastTime = source.SimulationTime.AddHours(1)
        });
        await WaitForLabelAsync(host, "Storm B", "Initialisé");
        // Every copied sample is shifted by this offset: with one hour, the 77 written one hour
        // before the source time lands one hour before the target time.
        var offset = target.SimulationTime - preset.SimulationTime;
        // This value lies inside the copy window that starts two hours before the target time and
        // must be gone after apply, which shows the target forms are cleaned before copying.
        await WriteInAsync(target.Id, inflow, target.SimulationTime.AddMinutes(-2), 5);

        // The form list includes a random id that matches no form and produces no entry in the
        // response; the target scenario is named only by the X-Simulation-Id header.
        var request = new HttpRequestMessage(HttpMethod.Post, $"{Route}/preset/apply")
        {
            Content = JsonContent.Create(new { presetSimulationId = preset.Id, formsToApply = new[] { host.Sample.InflowForm.Id, levelForm.Id, Guid.NewGuid() }, startCopyTime = target.SimulationTime.AddHours(-2) })
        };
        request.Headers.Add("X-Simulation-Id", target.Id.ToString());
        var response = await host.Client.SendAsync(request);
        // Level is the only series reported as not copied, and its target data is later checked to
        // be empty.
        Assert.Equal(["Level"], (await response.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("nonCopiedTimeSeries").EnumerateArray().Select(n => n.GetString()));
        // Apply completes in the background, so status is polled until Ready, after which Done
        // must also be set.
        await SampleHost.WaitUntilAsync(async () => (await StatusAsync(host, target.Id)).ContainsFlag(InfluxUserSimulationStatus.Ready));

        Assert.True((await StatusAsync(host, target.Id)).ContainsFlag(InfluxUserSimulationStatus.Done));
        Assert.Equal([77.0], Stored(host, target, inflow, edited + offset));
        Assert.Empty(Stored(host, target, inflow, target.SimulationTime.AddMinutes(-2)));
        Assert.Empty(Stored(host, target, host.Sample.Level, target.SimulationTime.AddHours(-1)));
        var forecastTimes = host.Get<TimeSeriesStore>().GetForecastTimes(target.ScenarioContainer.Id, inflow.Id, DateTime.MinValue, DateTime.MaxValue);
        Assert.Contains(preset.SimulationTime + offset, forecastTimes);
    }

    [Fact]
    public void Previous_sample_is_brought_to_the_start_only_when_the_start_falls_between_samples()
    {
        var start = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        DataSample<double> At(int minutes, double value) => new(start.AddMinutes(minutes), value);

        // Traced cases: no samples gives none. A lone sample at minus 10 minutes is moved to the
        // start. Samples at minus 10 and plus 5 move the first to the start and keep the second. A
        // sample exactly at the start leaves the earlier one at minus 10.
        Assert.Empty(TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample(Array.Empty<DataSample<double>>(), start));
        Assert.Equal([(start, 1.0)], Pairs(TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample([At(-10, 1)], start)));
        Assert.Equal([(start, 1.0), (start.AddMinutes(5), 2.0)], Pairs(TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample([At(-10, 1), At(5, 2)], start)));
        Assert.Equal([(start.AddMinutes(-10), 1.0), (start, 2.0)], Pairs(TimeSeriesBaseDataRetriever.SetPreviousSampleAtStartOnOrderedSamplesWithAtMostOnePreviousSample([At(-10, 1), At(0, 2)], start)));
    }

    [Fact]
    public async Task Forecast_retriever_with_previous_report_carries_the_last_earlier_forecast_value_to_the_start()
    {
        await using var host = await SampleHost.StartAsync();
        var series = host.Sample.Discharge;
        var issued = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        // The forecast issued at 12:00 holds 1 at 12:00, 2 at 12:10 and 3 at 12:30.
        await series.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(issued),
            [new DataSample<double>(issued, 1), new DataSample<double>(issued.AddMinutes(10), 2), new DataSample<double>(issued.AddMinutes(30), 3)]));
        var retriever = new ForecastDataRetrieverWithPreviousReport<ScalarTimeSeries, double>();

        // A 12:20 start falls between samples, so the 12:10 value 2 is carried to 12:20. A 12:10
        // start hits a sample exactly, so nothing moves. Either way the forecast keeps its issue
        // time.
        var carried = await retriever.GetForecastDataSamplesAsync(series, issued.AddMinutes(20), issued.AddHours(1), issued, default);
        var exact = await retriever.GetForecastDataSamplesAsync(series, issued.AddMinutes(10), issued.AddHours(1), issued, default);

        Assert.Equal([(issued.AddMinutes(20), 2.0), (issued.AddMinutes(30), 3.0)], Pairs(carried.DataSamples));
        Assert.Equal([(issued.AddMinutes(10), 2.0), (issued.AddMinutes(30), 3.0)], Pairs(exact.DataSamples));
        Assert.Equal(issued, carried.Forecast.Time);
    }

    private static async Task<InfluxSimulationUserScenario> CreatePresetAsync(SampleHost host, string name, int sourceId)
    {
        // A successful create answers 204 with no body, so the preset is found by display name,
        // which also requires that name to be unique among simulations.
        var response = await host.Client.PostAsJsonAsync($"{Route}/preset", new { name, simulationId = sourceId });
        Assert.Equal(HttpStatusCode.NoContent, response.StatusCode);
        var preset = host.Get<IInfluxSimulationManager>().GetSimulations().OfType<InfluxSimulationUserScenario>().Single(s => s.DisplayName == name);
        // Preset copying continues after the response, so status is polled until PresetComputed is
        // set.
        await SampleHost.WaitUntilAsync(async () => (await StatusAsync(host, preset.Id)).ContainsFlag(InfluxUserSimulationStatus.PresetComputed));
        return preset;
    }

    private static async Task<InfluxUserSimulationStatus> StatusAsync(SampleHost host, int simulationId)
    {
        // Each call opens and disposes its own data context, so repeated polls share no tracked
        // entities and read the current status.
        using var context = host.Get<ISpecializedRepositoriesFactory>().CreateDataContext();
        return (await Microsoft.EntityFrameworkCore.EntityFrameworkQueryableExtensions.SingleAsync(context.InfluxUserSimulation, s => s.SimulationId == simulationId)).Status;
    }

    private static (DateTime, double)[] Pairs(IEnumerable<DataSample<double>> samples) => samples.Select(s => (s.Time, s.Value)).ToArray();
}
