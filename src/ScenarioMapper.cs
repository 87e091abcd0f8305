/*
 * Converts scenario service models into the response objects the controller returns. The details
 * mapper composes the form, display settings, column and time context mappers. Each mapper except
 * the private per-scenario one checks its own argument with ValidationHelper.IsNotNull, so a null
 * nested member fails inside the nested call that receives it. The list mappers copy into new
 * lists eagerly, so responses do not depend on deferred queries.
 */
using System.Collections.Generic;
using System.Linq;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.Scenario.Services.Models;

namespace FendaVia.Influx.Scenario
{
    internal static class ScenarioMapper
    {
        internal static ScenarioDetailsResponse ToScenarioDetailsResponse(
            this ScenarioDetails scenarioDetails)
        {
            Em2s.ValidationHelper.IsNotNull(scenarioDetails, nameof(scenarioDetails));

            // Id, name and description are copied as they are; the four nested members go through
            // their own extension mappers.
            return new ScenarioDetailsResponse
            {
                Id = scenarioDetails.Id,
                Name = scenarioDetails.Name,
                Description = scenarioDetails.Description,
                Forms = scenarioDetails.Forms.ToScenarioFormResponse(),
                DisplaySettings = scenarioDetails.DisplaySettings.ToScenarioDisplaySettingsResponse(),
                ColumnsDefinition = scenarioDetails.ColumnsDefinition.ToScenarioColumnDefinitionResponse(),
                TimeContext = scenarioDetails.TimeContext.ToScenarioTimeContextResponse()
            };
        }

        internal static IReadOnlyList<ScenarioFormResponse> ToScenarioFormResponse(
            this IReadOnlyList<ScenarioForm> scenarioForms)
        {
            Em2s.ValidationHelper.IsNotNull(scenarioForms, nameof(scenarioForms));

            // Each form becomes a response that holds only its Id and Name, in input order; an
            // empty list gives an empty list.
            return scenarioForms
                .Select(g => new ScenarioFormResponse
                {
                    Id = g.Id,
                    Name = g.Name,
                })
                .ToList();
        }

        internal static IReadOnlyList<ScenarioColumnDefinitionResponse> ToScenarioColumnDefinitionResponse(
     this IReadOnlyList<ScenarioColumnDefinition> columnDefinitions)
        {
            Em2s.ValidationHelper.IsNotNull(columnDefinitions, nameof(columnDefinitions));

            // Each column keeps its Id, simulation id, name, read-only flag and column type, in
            // input order.
            return columnDefinitions
                .Select(c => new ScenarioColumnDefinitionResponse
                {
                    Id = c.Id,
                    SimulationId = c.SimulationId,
                    Name = c.Name,
                    IsReadOnly = c.IsReadOnly,
                    ScenarioColumnType = c.ScenarioColumnType,
                })
                .ToList();
        }

        internal static ScenarioDisplaySettingsResponse ToScenarioDisplaySettingsResponse(
            this ScenarioDisplaySettings displaySettings)
        {
            Em2s.ValidationHelper.IsNotNull(displaySettings, nameof(displaySettings));

            // Copies the five visibility flags one to one.
            return new ScenarioDisplaySettingsResponse
            {
                ShowFilters = displaySettings.ShowFilters,
                ShowCreatePresets = displaySettings.ShowCreatePresets,
                ShowApplyPresets = displaySettings.ShowApplyPresets,
                ShowSimulate = displaySettings.ShowSimulate,
                ShowSave = displaySettings.ShowSave
            };
        }

        internal static ScenarioTimeContextResponse ToScenarioTimeContextResponse(
            this ScenarioTimeContext timeContext)
        {
            Em2s.ValidationHelper.IsNotNull(timeContext, nameof(timeContext));

            // Copies only the hindcast and forecast horizons.
            return new ScenarioTimeContextResponse
            {
                HindcastHorizon = timeContext.HindcastHorizon,
                ForecastHorizon = timeContext.ForecastHorizon,
            };
        }

        /// <summary>
        /// Maps each scenario through the private overload below, which does no null check of its
        /// own; for example, two scenarios in give a two-element list out.
        /// </summary>
        internal static IReadOnlyList<ScenarioResponse> ToScenarioResponse(this IReadOnlyList<Services.Models.Scenario> scenariosInformation)
        {
            Em2s.ValidationHelper.IsNotNull(scenariosInformation, nameof(scenariosInformation));
            return scenariosInformation.Select(ToScenarioResponse).ToList();
        }

        private static ScenarioResponse ToScenarioResponse(Services.Models.Scenario scenarioInformation)
        {
            // Copies identity, description, simulation id and the CanManage and CanApply
            // permission flags to the response.
            return new ScenarioResponse
            {
                Id = scenarioInformation.Id,
                Name = scenarioInformation.Name,
                Description = scenarioInformation.Description,
                SimulationId = scenarioInformation.SimulationId,
                CanManage = scenarioInformation.CanManage,
                CanApply = scenarioInformation.CanApply,
            };
        }
    }
}
