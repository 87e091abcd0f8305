/*
 * Holds the settings for one copy of a chart series: Index selects the source series, and the
 * other properties overwrite the copy's fields.
 */
namespace FendaVia.Influx.Scenario.Services
{
    internal class ChartSerieDuplicationInformation
    {
        public int Index { get; set; }

        public string? Name { get; internal set; }

        public string? DisplayName { get; internal set; }

        public bool ShowInLegend { get; internal set; }

        public bool Readonly { get; internal set; }

        public double? Opacity { get; internal set; }

        public int SimulationId { get; internal set; }

        public string Color { get; internal set; }
    }
}
