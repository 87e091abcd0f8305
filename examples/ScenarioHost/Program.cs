// The host's part: the stand-in runtime with a small sample configuration and both scenario modules.
using FendaVia.Influx.Module;
using ScenarioHost;

var app = await ExampleHost.BuildAsync(new InfluxRuntime(WebApplication.CreateBuilder(args)), new SampleConfiguration());
app.Run();
