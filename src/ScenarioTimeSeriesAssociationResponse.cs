/*
 * Turns a scenario's time-series association into a response: the scenario id, optional parent id
 * and name are copied, and the series of four categories are each mapped with their category and
 * appended to one flat list in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Scenario;

public class ScenarioTimeSeriesAssociationResponse
{
    #region Properties

    public Guid ScenarioId { get; set; }
    public Guid? ParentScenarioId { get; set; }
    public string ScenarioName { get; set; }
    /// <summary>
    /// Initialized at construction so the constructor can append to it directly.
    /// </summary>
    public List<TimeSeriesInformationResponse> Series { get; set; } = new();

    #endregion

    #region Constructors

    public ScenarioTimeSeriesAssociationResponse(ScenarioTimeSeriesAssociation information)
    {
        ScenarioId = information.ScenarioId;
        ParentScenarioId = information.ParentScenarioId;
        ScenarioName = information.ScenarioName;
        // Groups are appended as copied, editable, model result, then calculated; each mapped
        // entry carries the category it was read under, which tells the groups apart in the flat
        // list.
        Series.AddRange(information.GetTimeSeriesForType(ScenarioTimeSeriesAssociatedManager.CopiedSerie).Select(ts => ScenarioTimeSeriesAssociationMapper.ToTimeSeriesInformationResponse(ts, ScenarioTimeSeriesAssociatedManager.CopiedSerie)));
        Series.AddRange(information.GetTimeSeriesForType(ScenarioTimeSeriesAssociatedManager.EditableSerie).Select(ts => ScenarioTimeSeriesAssociationMapper.ToTimeSeriesInformationResponse(ts, ScenarioTimeSeriesAssociatedManager.EditableSerie)));
        Series.AddRange(information.GetTimeSeriesForType(ScenarioTimeSeriesAssociatedManager.ModelResult).Select(ts => ScenarioTimeSeriesAssociationMapper.ToTimeSeriesInformationResponse(ts, ScenarioTimeSeriesAssociatedManager.ModelResult)));
        Series.AddRange(information.GetTimeSeriesForType(ScenarioTimeSeriesAssociatedManager.CalculatedSerie).Select(ts => ScenarioTimeSeriesAssociationMapper.ToTimeSeriesInformationResponse(ts, ScenarioTimeSeriesAssociatedManager.CalculatedSerie)));
    }

    #endregion
}
