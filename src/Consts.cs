/*
 * Holds constants shared by the scenario code: a data contract namespace, a multi-scenario name
 * prefix, a client module name and a trace source factory.
 */
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace FendaVia.Influx.Scenario;
[ExcludeFromCodeCoverage]
internal static class Consts
{
    public const string DataContractNamespace = "http://schemas.vendor.example/influx/scenario/1.0.0";
    public const string MultiScenarioPrefix = "MultiScenario_";
    public const string ScenarioClientModuleName = "ScenarioModule";
    public static TraceSource CreateTraceSource() => Em2s.TraceSourceExtensions.Create(typeof(Consts).Namespace!);
}
