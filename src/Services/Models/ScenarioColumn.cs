using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace FendaVia.Influx.Scenario.Services.Models;

/// <summary>
/// type of the scenario column
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ScenarioColumnType
{
    /// <summary>
    /// Default value for a column type that was not set or not recognized.
    /// </summary>
    Unknown,

    /// <summary>
    /// user columns
    /// </summary>
    Operator,

    /// <summary>
    /// not-modifiable columns for the user
    /// </summary>
    Operational,

    /// <summary>
    /// Columns with predefined content.
    /// </summary>
    Predefined
}

/// <summary>
/// Represents the form type used for data entry or regulator form.
/// </summary>
[JsonConverter(typeof(StringEnumConverter))]
public enum ScenarioFormType
{
    /// <summary>
    /// Default value for a form type that was not set or not recognized.
    /// </summary>
    Unknown,

    /// <summary>
    /// filled by user
    /// </summary>
    DataEditForm,

    /// <summary>
    /// not filled by user, display read only
    /// </summary>
    RegulatorForm
}
