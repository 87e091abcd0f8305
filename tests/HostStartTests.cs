/*
 * Starts a host of its own and checks that both modules' start hooks ran, that the core module
 * initialized before the multi-scenario module, and that the template and simulated-scenario
 * routes return the sample's entries.
 */
using System.Net.Http.Json;
using System.Text.Json;
using FendaVia.Influx.Scenario.Tests.Support;

namespace FendaVia.Influx.Scenario.Tests;

public class HostStartTests
{
    [Fact]
    public async Task Host_runs_both_modules_hooks_and_serves_their_routes()
    {
        await using var host = await SampleHost.StartAsync();

        Assert.Contains("UserScenarioModule.Started", host.Runtime.HookCalls);
        Assert.Contains("MultiScenarioModule.Started", host.Runtime.HookCalls);
        // IndexOf returns -1 for an absent call, so this check also fails when the multi-scenario
        // initialize call is missing.
        Assert.True(host.Runtime.HookCalls.ToList().IndexOf("InfluxCoreModule.OnInitialize") < host.Runtime.HookCalls.ToList().IndexOf("MultiScenarioModule.OnInitialize"));

        var templates = await host.Client.GetFromJsonAsync<JsonElement>("/api/user-scenarios/templates");
        Assert.Equal("Storm template", templates[0].GetProperty("name").GetString());

        var simulated = await host.Client.GetFromJsonAsync<JsonElement>("/api/scenarios/simulated");
        // Real time comes first as "Operational", followed by the scenarios in order, which puts
        // the dry one at index 1.
        Assert.Equal(["Operational", "Dry weather", "Wet weather"], simulated.EnumerateArray().Select(s => s.GetProperty("displayName").GetString()));
        Assert.Equal(host.Sample.DryScenario.Id, simulated[1].GetProperty("entityId").GetGuid());
    }
}
