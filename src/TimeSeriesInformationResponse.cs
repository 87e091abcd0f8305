namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// A series of a scenario with its localized kind (copied, editable, model result, calculated).
    /// </summary>
    public record TimeSeriesInformationResponse
    {
        public Guid Id { get; init; }
        public string Name { get; init; }
        public string FullName { get; init; }
        public string Type { get; init; }
    }
}
