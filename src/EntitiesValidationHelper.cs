/*
 * Reports every scalar time series referenced more than once, across all edit forms plus an extra
 * list, as a conflict error on the validation context.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Influx;
using FendaVia.Em2s.TimeSeries;

namespace FendaVia.Influx.Scenario;

public static class EntitiesValidationHelper
{
    public static void AddErrorsWhenDuplicateOnEntityForms(this IEnumerable<DataEditForm> dataEditForms,
        IEnumerable<ScalarTimeSeries> additionalTimeSeries, IConfigurationVersionObjectValidationContext context)
    {
        Em2s.ValidationHelper.IsNotNull(dataEditForms, nameof(dataEditForms));

        var allTimeSeries = dataEditForms
            .SelectMany(form => form.GetScalarTimeSeries())
            .ToList();

        allTimeSeries.AddRange(additionalTimeSeries);

        // Grouping uses the series' own equality, so a series seen three times yields one error,
        // not two, and a series seen once yields none.
        foreach (var item in allTimeSeries
            .GroupBy(x => x)
            .Where(group => group.Count() > 1)
            .Select(group => group.Key!))
        {
            context.AddError(new ObjectValidationError(ObjectValidationErrorType.ConflictWith,
                ScenarioResourceUI.ErrorDuplicationMessage.FormatCurrentCulture(item.GetFullName() ?? string.Empty)));
        }
    }
}
