using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Execution;

namespace FendaVia.Influx.Scenario;

/// <summary>
/// Interface represents a service that manages the association between IEntityBase and TimeSeries to a Scenario.
/// </summary>
public interface IScenarioTimeSeriesAssociatedManager : IService
{
    /// <summary>
    /// Gets the entity time series association for the specified scenario.
    /// </summary>
    /// <param name="scenarioId">The scenario ID.</param>
    /// <returns>The entity time series association for the specified scenario</returns>
    ScenarioTimeSeriesAssociation Get(Guid scenarioId);

    /// <summary>
    /// Gets all ScenarioTimeSeriesAssociation
    /// </summary>
    /// <returns>The list of ScenarioTimeSeriesAssociation_s</returns>
    IReadOnlyList<ScenarioTimeSeriesAssociation> GetAll();

    /// <summary>
    /// Adds an entity time series association to the object.
    /// </summary>
    /// <param name="entityId">The ID of the entity.</param>
    /// <param name="entityTimeSeriesAssociationInformation">The entity time series association information.</param>
    void Add(Guid entityId, ScenarioTimeSeriesAssociation entityTimeSeriesAssociationInformation);

    /// <summary>
    /// Filters the given time series down to those allowed for the entity within the scenario
    /// container; the result may be a subset of the input.
    /// </summary>
    IEnumerable<ITimeSeries<TValue>> GetScenarioAuthorizedTimeSeries<TValue>(Guid entityId, IEnumerable<ITimeSeries<TValue>> timeSeries, TimeSeriesDataContainer scenarioContainer);
}
