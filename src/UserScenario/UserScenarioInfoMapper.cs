/*
 * Converts a create-user-scenario request into UserScenarioInfo, copying its fields and stamping
 * the forecast time.
 */
using System;
using FendaVia.Em2s;
using FendaVia.Influx.Scenario.Services;

namespace FendaVia.Influx.Scenario.UserScenario
{
    internal static class UserScenarioInfoMapper
    {
        /// <summary>
        /// ForecastTime does not come from the request but from DateTime.UtcNow at call time, so
        /// converting the same request twice yields different times.
        /// </summary>
        internal static UserScenarioInfo ToUserScenarioInfo(this CreateUserScenarioRequest createUserScenarioRequest)
        {
            ValidationHelper.IsNotNull(createUserScenarioRequest, nameof(createUserScenarioRequest));

            return new UserScenarioInfo
            {
                Name = createUserScenarioRequest.Name,
                Description = createUserScenarioRequest.Description,
                TemplateId = createUserScenarioRequest.TemplateId,
                SimulationIdToCopy = createUserScenarioRequest.SimulationIdToCopy,
                ForecastTime = DateTime.UtcNow
            };
        }
    }
}
