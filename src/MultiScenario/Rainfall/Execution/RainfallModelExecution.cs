/*
 * Has rainfall model runs store their files in a separate directory for each execution.
 */
using FendaVia.Influx.Entities;
using FendaVia.Influx.Execution;
using System.IO;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution
{
    internal class RainfallModelExecution : ModelExecution<InfluxRainfallModel>
    {
        public override bool UseFileStorage => true;
        /// <summary>
        /// The path is data directory, then "Multi Scenario Rainfall", then the model name passed
        /// through GetValidStringForFileName, then the Id padded to eight digits (for example, Id
        /// 42 becomes 00000042).
        /// </summary>
        public override string RunDirectory => Path.Combine(InfluxEnvironment.DataDirectory, "Multi Scenario Rainfall", Model.Name.GetValidStringForFileName(), $"{this.Id:00000000}");
    }
}
