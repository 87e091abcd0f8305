/*
 * Adds lookup helpers that tell whether a scenario references a given model configuration or
 * compute model by Id.
 */
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using System;
using System.Linq;

namespace FendaVia.Influx.Scenario.MultiScenario
{
    internal static class InfluxSimulationMultiScenarioExtensions
    {
        /// <summary>
        /// Returns false instead of throwing when the collection is null, and also returns false
        /// when the collection is empty.
        /// </summary>
        internal static bool HasModelConfiguration(this ScenarioEntity scenario, Guid entityId)
        {
            return scenario.ModelConfigurations != null && scenario.ModelConfigurations.Any(conf => conf.Id == entityId);
        }

        internal static bool HasComputeModel(this ScenarioEntity scenario, Guid entityId)
        {
            // Compares the model's Id.
            return scenario.ComputeModels != null && scenario.ComputeModels.Any(model => model.Id == entityId);
        }
    }
}
