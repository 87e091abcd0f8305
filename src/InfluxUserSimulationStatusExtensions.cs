/*
 * Turns a combination of InfluxUserSimulationStatus flags into the values the scenario UI and
 * analysis code need: a criticality string, a success test, an analysis-eligibility test and a
 * display label. Every check tests one flag with ContainsFlag. IsSuccess is shared by the
 * criticality and eligibility methods. Where several flags are set, the order of the checks
 * decides which one wins.
 */
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario
{
    internal static class InfluxUserSimulationStatusExtensions
    {
        internal const string NeutralStatus = "Neutral";
        internal const string ErrorStatus = "Error";
        internal const string SuccessStatus = "Success";

        /// <summary>
        /// Error outranks success, so a value with both IsError and IsExported gives "Error". A
        /// value with neither IsError nor a success flag gives "Neutral".
        /// </summary>
        internal static string GetStatusCriticalityFromFlag(this InfluxUserSimulationStatus flag)
        {
            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsError))
            {
                return ErrorStatus;
            }

            if (flag.IsSuccess())
            {
                return SuccessStatus;
            }

            return NeutralStatus;
        }

        /// <summary>
        /// Expiry overrides success: IsExported plus IsExpired returns false.
        /// </summary>
        internal static bool IsValidForAnalyzingData(this InfluxUserSimulationStatus flag)
        {
            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsExpired))
            {
                return false;
            }

            return flag.IsSuccess();
        }

        /// <summary>
        /// Either flag alone is enough. IsError is not consulted here, so an errored value can
        /// still count as success.
        /// </summary>
        internal static bool IsSuccess(this InfluxUserSimulationStatus flag)
        {
            return flag.ContainsFlag(InfluxUserSimulationStatus.IsSimulatedSuccessfully) || flag.ContainsFlag(InfluxUserSimulationStatus.IsExported);
        }

        /// <summary>
        /// The first matching flag in this order decides the label, so reordering the checks
        /// changes the result. For example, IsExported plus HasPendingModification shows the
        /// Modified text. The method returns an empty string when none of the checked flags is set.
        /// </summary>
        internal static string GetDisplayFromStatus(this InfluxUserSimulationStatus flag)
        {
            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsError))
            {
                return ScenarioResourceUI.UserScenarioStatus_Error;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsExpired))
            {
                return ScenarioResourceUI.UserScenarioStatus_Expired;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.HasPendingModification))
            {
                return ScenarioResourceUI.UserScenarioStatus_Modified;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsExported))
            {
                return ScenarioResourceUI.UserScenarioStatus_Applied;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsSimulatedSuccessfully))
            {
                return ScenarioResourceUI.UserScenarioStatus_Simulated;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.HasModifyChangeInfo))
            {
                return ScenarioResourceUI.UserScenarioStatus_NotSimulated;
            }

            if (flag.ContainsFlag(InfluxUserSimulationStatus.IsLastSimulation))
            {
                return ScenarioResourceUI.UserScenarioStatus_Initialized;
            }

            return string.Empty;
        }
    }
}
