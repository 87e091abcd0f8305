/*
 * Builds the PresetResponse that describes a stored user simulation together with its scenario
 * template and the caller's management right.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.SpecializedRepositories;

namespace FendaVia.Influx.Scenario.UserScenario
{
    internal static class PresetMapper
    {
        /// <summary>
        /// Both inputs pass through ValidationHelper.IsNotNull before mapping. Name stays null when
        /// the simulation has no Simulation object. SpecifyKind only relabels Time as UTC; it does
        /// not shift the clock value.
        /// </summary>
        internal static PresetResponse ToPresetResponse(this InfluxUserSimulationDatabase simulation, UserScenarioTemplate template, bool canManage)
        {
            ValidationHelper.IsNotNull(simulation, nameof(simulation));
            ValidationHelper.IsNotNull(template, nameof(template));

            return new PresetResponse
            {
                UserName = simulation.UserFullName,
                UserScenarioTemplateName = template.Name,
                Name = simulation.Simulation?.Name,
                ForecastTime = DateTime.SpecifyKind(simulation.Time, DateTimeKind.Utc),
                Id = simulation.SimulationId,
                TemplateId = template.Id,
                CanManage = canManage
            };
        }
    }
}
