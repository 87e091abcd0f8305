/*
 * Checks the user simulation status rules. Each SetStatus call starts from the previous result
 * along OnHold, Initialized, RunComputed and UserValuesApplied. Each state maps to a French label,
 * a criticality and whether its data may be analysed. Setting Error or Expired on top of a
 * successful state takes over the label and criticality, and blocks analysis.
 */
using FendaVia.Influx.Scenario;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario.Tests;

public class StatusRulesTests
{
    [Fact]
    public void Labels_follow_the_lifecycle_and_error_and_expiry_outrank_success()
    {
        var initialized = InfluxUserSimulationStatus.OnHold.SetStatus(InfluxUserSimulationStatus.Initialized);
        var computed = initialized.SetStatus(InfluxUserSimulationStatus.RunComputed);
        var applied = computed.SetStatus(InfluxUserSimulationStatus.UserValuesApplied);

        Assert.Equal("Initialisé", initialized.GetDisplayFromStatus());
        Assert.Equal("Simulé", computed.GetDisplayFromStatus());
        Assert.Equal("Appliqué", applied.GetDisplayFromStatus());
        Assert.Equal(InfluxUserSimulationStatusExtensions.NeutralStatus, initialized.GetStatusCriticalityFromFlag());
        // RunComputed already counts as success, while Initialized stays neutral.
        Assert.Equal(InfluxUserSimulationStatusExtensions.SuccessStatus, computed.GetStatusCriticalityFromFlag());
        Assert.True(applied.IsValidForAnalyzingData());

        var failed = computed.SetStatus(InfluxUserSimulationStatus.Error);
        Assert.Equal("Erreur", failed.GetDisplayFromStatus());
        Assert.Equal(InfluxUserSimulationStatusExtensions.ErrorStatus, failed.GetStatusCriticalityFromFlag());

        var expired = applied.SetStatus(InfluxUserSimulationStatus.Expired);
        Assert.Equal("Simulation expirée", expired.GetDisplayFromStatus());
        Assert.False(expired.IsValidForAnalyzingData());
    }
}
