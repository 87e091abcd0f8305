// The host's sample model: the smallest model that reads its input series and writes an output series in the ambient simulation.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;

namespace ScenarioHost;

/// <summary>Writes Output = Input x Factor for every input sample of the day around the execution time.</summary>
public class SampleModel : Model, ITask
{
    public required ScalarTimeSeries Input { get; init; }

    public required ScalarTimeSeries Output { get; init; }

    public double Factor { get; init; } = 1;

    public void Execute(IInfluxTaskExecutionContext context)
    {
        var samples = Input.GetDataSamplesAsync(context.CurrentTime.AddDays(-1), context.CurrentTime.AddDays(1)).GetAwaiter().GetResult();
        Output.SaveDataSamples(samples.Select(s => new DataSample<double>(s.Time, s.Value * Factor)).ToList());
    }
}
