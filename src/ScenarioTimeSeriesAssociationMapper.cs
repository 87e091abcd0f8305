/*
 * Turns a time series into an information response with a localized type label.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using System;

namespace FendaVia.Influx.Scenario;

internal static class ScenarioTimeSeriesAssociationMapper
{
    public static TimeSeriesInformationResponse ToTimeSeriesInformationResponse(this ITimeSeriesBase timeSeriesBase, string type)
    {
        // Concrete TimeSeriesBase instances use GetInfluxFullName; any other implementation falls
        // back to its plain Name.
        string fullName = timeSeriesBase is TimeSeriesBase entity ? entity.GetInfluxFullName() : timeSeriesBase.Name;

        return new TimeSeriesInformationResponse
        {
            Name = timeSeriesBase.Name,
            FullName = fullName,
            Id = timeSeriesBase.Id,
            Type = (string)LocalizableString.FromResource(typeof(ScenarioResourceUI), type)
        };
    }
}
