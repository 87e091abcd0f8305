// The host's sample configuration: a few scalar series with real-time data, a data edit form, a user scenario
// template with its models and a sub-scenario, a default and two non-default scenarios, and a rainfall model.
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.MultiScenario.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.UserScenario;

namespace ScenarioHost;

/// <summary>
/// ExampleHost calls AddTo before building the runtime and SeedAsync after; the constructor links
/// the entities that the properties create.
/// </summary>
public class SampleConfiguration
{
    /// <summary>
    /// Used for the rainfall model's steps and for rounding SeedAsync's end time; SeedAsync's
    /// sample offsets are written as the same five minutes.
    /// </summary>
    public static readonly TimeSpan Step = TimeSpan.FromMinutes(5);

    public SampleConfiguration()
    {
        // Property initializers have already run when this body starts, so the series are set
        // here. Resulting formulas: Level = Inflow × 1, Level = Inflow × 2, Overflow = Level ×
        // 0.5, Discharge = Inflow × 3.
        InitializationModel = new SampleModel { Name = "Level initialization", Input = Inflow, Output = Level };
        ComputeModel = new SampleModel { Name = "Level computation", Input = Inflow, Output = Level, Factor = 2 };
        SubScenarioModel = new SampleModel { Name = "Overflow computation", Input = Level, Output = Overflow, Factor = 0.5 };
        ScenarioModel = new SampleModel { Name = "Discharge computation", Input = Inflow, Output = Discharge, Factor = 3 };
        // Each model also lists its Output among its OutputTimeSeries.
        foreach (var model in new[] { InitializationModel, ComputeModel, SubScenarioModel, ScenarioModel })
        {
            model.OutputTimeSeries.Add(model.Output);
        }

        // The template offers the Inflow form and carries the Rain series, its initialization and
        // compute models, and 6 hours of hindcast and forecast.
        InflowForm.TimeSeries.Add(Inflow);
        Template.TimeSeries.Add(Rain);
        Template.EditForms.Add(InflowForm);
        Template.InitializationModels.Add(InitializationModel);
        Template.ComputeModels.Add(ComputeModel);
        Template.HindcastHorizon = TimeSpan.FromHours(6);
        Template.ForecastHorizon = TimeSpan.FromHours(6);
        // The sub-scenario hangs under the template and runs only the overflow model, which reads
        // Level.
        SubScenario.Parent = Template;
        SubScenario.ModelsToExecute.Add(SubScenarioModel);

        // Chain: model → run (scheduler enabled, 5-minute timeout, 1-hour hindcast, 1 day of
        // history) → source → input, whose series is the Rain gauge.
        RainfallRun.Parent = RainfallModel;
        RainfallRun.Timeout = TimeSpan.FromMinutes(5);
        RainfallRun.RunHistoryToKeep = TimeSpan.FromDays(1);
        RainfallRun.Hindcast = TimeSpan.FromHours(1);
        RainfallRun.InfluxScheduler.Enable = true;
        RainfallRun.Inputs.Add(RainSource);
        RainSource.Parent = RainfallRun;
        RainSource.RainfallInput = RainInput;
        RainInput.TimeSeries = Rain;
        // The catchment points to the rainfall model through RainSetting; a runoff coefficient of
        // 0.5 makes RainfallComputationService turn a raw rain of 2.0 into a net rain of 1.0.
        RainArea.AttachedProperties[typeof(RainSetting)] = new RainSetting { RainfallModel = RainfallModel };
        RainArea.AttachedProperties[typeof(NetRainSetting)] = new NetRainSetting { Enable = true, RunoffCoefficient = 0.5 };
        // These tags equal the names of the items RainfallComputationService returns, "Raw Rain"
        // and "NetRain".
        RainArea.AttachedTimeSeries[FendaVia.Influx.RainArea.RawRainTag] = RawRain;
        RainArea.AttachedTimeSeries["NetRain"] = NetRain;
        RainfallModel.OutputTimeSeries.Add(RawRain);
        RainfallModel.OutputTimeSeries.Add(NetRain);

        // Only the default scenario carries the form and the rainfall run; all three run the
        // discharge model, dry with Inflow and wet with Rain.
        DefaultScenario.EditForms.Add(InflowForm);
        DefaultScenario.ComputeModels.Add(ScenarioModel);
        DefaultScenario.ModelConfigurations.Add(RainfallRun);
        DryScenario.TimeSeries.Add(Inflow);
        DryScenario.ComputeModels.Add(ScenarioModel);
        WetScenario.TimeSeries.Add(Rain);
        WetScenario.ComputeModels.Add(ScenarioModel);
    }

    public ScalarTimeSeries Rain { get; } = new() { Name = "Rain gauge" };
    public ScalarTimeSeries Inflow { get; } = new() { Name = "Inflow" };
    public ScalarTimeSeries Level { get; } = new() { Name = "Level" };
    public ScalarTimeSeries Overflow { get; } = new() { Name = "Overflow" };
    public ScalarTimeSeries Discharge { get; } = new() { Name = "Discharge" };
    public ScalarTimeSeries RawRain { get; } = new() { Name = "Catchment raw rain" };
    public ScalarTimeSeries NetRain { get; } = new() { Name = "Catchment net rain" };

    /// <summary>A calculated series: computed from Discharge (a link of the time-series dependency graph).</summary>
    public ScalarTimeSeries DischargeVolume { get; } = new() { Name = "Discharge volume" };

    public DataEditForm InflowForm { get; } = new() { Name = "Inflow form" };

    public SampleModel InitializationModel { get; }
    public SampleModel ComputeModel { get; }
    public SampleModel SubScenarioModel { get; }
    public SampleModel ScenarioModel { get; }

    public UserScenarioTemplate Template { get; } = new() { Name = "Storm template", Description = "Inflow edits on the storm network" };
    public SubScenario SubScenario { get; } = new() { Name = "Overflow" };

    public ScenarioEntity DefaultScenario { get; } = new() { Name = "Operational", IsDefaultScenario = true, ScenarioType = TimeMode.ObservationAndForecast };
    public ScenarioEntity DryScenario { get; } = new() { Name = "Dry weather", ScenarioType = TimeMode.ObservationAndForecast };
    public ScenarioEntity WetScenario { get; } = new() { Name = "Wet weather", ScenarioType = TimeMode.ObservationAndForecast };

    public RainfallModel RainfallModel { get; } = new() { Name = "Rainfall", ComputeStep = Step, ResultStep = Step };
    public RainfallExecutionConfiguration RainfallRun { get; } = new() { Name = "Rainfall run" };
    public RainfallInput RainInput { get; } = new() { Name = "Gauge input" };
    public RainfallSourceInput RainSource { get; } = new() { Name = "Gauge source" };
    public Catchment RainArea { get; } = new() { Name = "North catchment" };

    public void AddTo(EntityStore store)
    {
        store.Add(Rain, Inflow, Level, Overflow, Discharge, RawRain, NetRain, InflowForm,
            InitializationModel, ComputeModel, SubScenarioModel, ScenarioModel, Template, SubScenario,
            DefaultScenario, DryScenario, WetScenario, RainfallModel, RainfallRun, RainInput, RainSource, RainArea, DischargeVolume);
        // Each id is the MD5 of type name, slash and entity name; the 16-byte hash fills the Guid
        // exactly, so the same type and name would give the same id.
        foreach (var entity in store.Entities)
        {
            // The same configuration keeps the same ids from one start to the next, as a stored configuration does.
            entity.Id = new Guid(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(entity.GetType().Name + "/" + entity.Name)));
        }

        store.TimeSeriesDependencyGraph.AddDependency(Discharge, DischargeVolume); // after the ids are set: the graph keeps ids
    }

    /// <summary>
    /// Real-time data: 12 hours of observed rain and inflow every 5 minutes up to <paramref name="now"/> (each sample
    /// received at its own time), and an inflow forecast for the next 6 hours issued at <paramref name="now"/>.
    /// </summary>
    public async Task SeedAsync(DateTime now)
    {
        // end is the last Step boundary not after now: if rounding lands after now, one step comes
        // off, e.g. 10:03 rounded to 10:05 gives 10:00.
        var end = now.Round(Step) > now ? now.Round(Step) - Step : now.Round(Step);
        // i = 0 is end − 720 minutes and i = 144 is end: 12 hours, both ends included.
        var times = Enumerable.Range(0, 145).Select(i => end.AddMinutes(-5 * (144 - i))).ToList();
        // Rain repeats 0, 0.5 … 2.5 every six samples; inflow below repeats 10 … 21 every twelve.
        await Rain.SaveDataSamplesAsync(times.Select((t, i) => new DataSample<double>(t, i % 6 * 0.5) { UpdatedTime = t }).ToList());
        await Inflow.SaveDataSamplesAsync(times.Select((t, i) => new DataSample<double>(t, 10 + i % 12) { UpdatedTime = t }).ToList());
        // 72 forecast times run from end + 5 to end + 360 minutes, just after the last
        // observation; the forecast is issued at end, not now, with values 20 … 25 repeating.
        var forecastTimes = Enumerable.Range(1, 72).Select(i => end.AddMinutes(5 * i));
        await Inflow.SaveForecastDataSamplesAsync(new ForecastDataSamples<double>(new Forecast(end),
            forecastTimes.Select((t, i) => new DataSample<double>(t, 20 + i % 6) { UpdatedTime = end }).ToList()));
    }
}
