/*
 * Response record carrying the names of time series that were not copied.
 */
namespace FendaVia.Influx.Scenario
{
    public record AppliedPresetResponse
    {
        public string[] NonCopiedTimeSeries { get; init; }
    }
}
