/*
 * The hindcast span defaults to zero, while the forecast span may be null.
 */
using System;

namespace FendaVia.Influx.Scenario.Services.Models;

public sealed record ScenarioTimeContext
{
    public TimeSpan HindcastHorizon { get; init; }

    public TimeSpan? ForecastHorizon { get; init; }
}
