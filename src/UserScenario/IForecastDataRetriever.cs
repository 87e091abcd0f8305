using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;

namespace FendaVia.Influx.Scenario.UserScenario;

/// <summary>
/// Interface for retrieving forecast data
/// </summary>
/// <typeparam name="TSeries">A class that inherits from TimeSerieBase.</typeparam>
/// <typeparam name="TValue">The type of the value in the time series.</typeparam>
internal interface IForecastDataRetriever<TSeries, TValue> where TSeries : TimeSeriesBase<TValue>
{
    /// <summary>
    /// Gets forecast samples for the series between startTime and endTime, as forecast at
    /// forecastTime.
    /// </summary>
    Task<ForecastDataSamples<TValue>> GetForecastDataSamplesAsync(TSeries serie, DateTime startTime, DateTime endTime, DateTime forecastTime, CancellationToken cancellationToken);
}
