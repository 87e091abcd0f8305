/*
 * Pairs a rainfall input computation's information with the model execution it belongs to,
 * checking both for null before storing them in read-only properties.
 */
using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution
{
    internal class RainfallExecutionStartInfo
    {
        public RainfallExecutionStartInfo(RainfallInputComputationInformation computationInformation, ModelExecution modelExecution)
        {
            // Both checks run before either property is set.
            computationInformation.IsNotNull();
            modelExecution.IsNotNull();
            this.ComputationInformation = computationInformation;
            this.ModelExecution = modelExecution;
        }

        public RainfallInputComputationInformation ComputationInformation { get; }
        public ModelExecution ModelExecution { get; }
    }
}
