// Stand-in for the host platform: user-simulation status flags, their helpers and the simulation info DTO.
namespace FendaVia.Influx.Simulation
{
    /// <summary>
    /// Status of a user simulation. Bit layout:
    /// - bits 0..6 are the display flags that the module's GetDisplayFromStatus reads, in its order of precedence
    ///   (lowest to highest): IsLastSimulation ("Initialisé"), HasModifyChangeInfo ("Non simulé"),
    ///   IsSimulatedSuccessfully ("Simulé"), IsExported ("Appliqué"), HasPendingModification ("Simulation modifiée"),
    ///   IsExpired ("Simulation expirée"), IsError ("Erreur").
    /// - bits 8..18 are the lifecycle statuses the module sets; each one carries its own bit plus the display flag
    ///   that gives its label, so setting a status adds both and the label follows the lifecycle:
    ///   Initialized -> IsLastSimulation, RunComputed and PresetComputed -> IsSimulatedSuccessfully,
    ///   UserValuesApplied -> IsExported, RunOutdated -> HasPendingModification, Ready -> IsLastSimulation,
    ///   Error -> IsError, Expired -> IsExpired. OnHold, CalibratedParametersComputed and Done carry no display flag.
    /// Unsetting a status clears its own bit and its display flag.
    /// </summary>
    [Flags]
    public enum InfluxUserSimulationStatus
    {
        None = 0,

        IsLastSimulation = 1 << 0,
        HasModifyChangeInfo = 1 << 1,
        IsSimulatedSuccessfully = 1 << 2,
        IsExported = 1 << 3,
        HasPendingModification = 1 << 4,
        IsExpired = 1 << 5,
        IsError = 1 << 6,

        OnHold = 1 << 8,
        Initialized = 1 << 9 | IsLastSimulation,
        RunComputed = 1 << 10 | IsSimulatedSuccessfully,
        CalibratedParametersComputed = 1 << 11,
        RunOutdated = 1 << 12 | HasPendingModification,
        UserValuesApplied = 1 << 13 | IsExported,
        PresetComputed = 1 << 14 | IsSimulatedSuccessfully,
        Ready = 1 << 15 | IsLastSimulation,
        Done = 1 << 16,
        Error = 1 << 17 | IsError,
        Expired = 1 << 18 | IsExpired,
    }

    public static class InfluxUserSimulationStatusFlagsHelper
    {
        /// <summary>True when every bit of flag is set in status.</summary>
        public static bool ContainsFlag(this InfluxUserSimulationStatus status, InfluxUserSimulationStatus flag) =>
            flag != InfluxUserSimulationStatus.None && (status & flag) == flag;

        /// <summary>Returns status with the bits of flag added.</summary>
        public static InfluxUserSimulationStatus SetStatus(this InfluxUserSimulationStatus status, InfluxUserSimulationStatus flag) =>
            status | flag;
    }

    /// <summary>Implemented by simulations that cannot be edited.</summary>
    public interface IReadOnlyInfluxSimulation
    {
        bool IsReadOnly { get; }
    }

    /// <summary>Response DTO describing a simulation.</summary>
    public class SimulationInfo
    {
        public SimulationInfo(IInfluxSimulation simulation)
        {
            Id = simulation.Id;
            DisplayName = simulation.DisplayName;
            SimulationType = simulation.SimulationType;
        }

        public int Id { get; }
        public string DisplayName { get; }
        public InfluxSimulationType SimulationType { get; }
        public Guid EntityId { get; set; }
        public DateTime? StartDate { get; set; }
        public DateTime? EndDate { get; set; }
    }
}
