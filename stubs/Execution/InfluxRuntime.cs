// Stand-in for the host platform: the module runtime that loads the modules, runs their hooks and serves their controllers.
using System.Reflection;
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace FendaVia.Influx.Module
{
    /// <summary>
    /// The stand-in host: registers every stand-in service and MVC, loads the modules in dependency order (the host
    /// modules InfluxCoreModule and RainfallModule first) and runs their hooks in the host's order: OnInitialize,
    /// Setup(execution), Setup(configuration), OnConfigureMvc, [app built, database schema created], Starting,
    /// Start() of every registered IService, Started. Each request runs in the simulation named by the header
    /// "X-Simulation-Id" (real time without it).
    /// </summary>
    public class InfluxRuntime
    {
        public const string SimulationHeader = "X-Simulation-Id";

        private readonly WebApplicationBuilder builder;
        private readonly IMvcBuilder mvc;
        private readonly ExecutionApplicationModuleSetup executionSetup;
        private readonly List<InfluxModule> added = new();
        private readonly List<string> hookCalls = new();
        private readonly List<IService> startedServices = new();
        private ILogger? logger;
        private bool built;

        public InfluxRuntime(WebApplicationBuilder builder)
        {
            this.builder = builder;
            if (builder.Configuration["Influx:DataDirectory"] is { Length: > 0 } dataDirectory)
            {
                InfluxEnvironment.DataDirectory = dataDirectory;
            }

            var services = builder.Services;
            services.AddTimeSeriesStandIns();
            services.AddEntityStandIns();
            services.AddExecutionStandIns(builder.Configuration);
            services.AddClientStandIns();

            EntityStore = new EntityStore();
            services.AddSingleton(EntityStore);
            services.AddSingleton<IEntityStore>(EntityStore);
            services.AddSingleton<IExecutionEntityStore>(EntityStore);

            mvc = services.AddControllers();
            executionSetup = new ExecutionApplicationModuleSetup(services);
            ConfigurationSetup = new ConfigurationApplicationModuleSetup();
            services.AddSingleton(ConfigurationSetup);
            Features = new RuntimeFeatures();
        }

        /// <summary>What the modules registered for configuration validation (for ConfigurationVersionValidation.Validate).</summary>
        public ConfigurationApplicationModuleSetup ConfigurationSetup { get; }

        /// <summary>The configuration entities of the host.</summary>
        public EntityStore EntityStore { get; }

        /// <summary>The runtime features given to the modules' OnInitialize.</summary>
        public RuntimeFeatures Features { get; }

        /// <summary>The loaded modules in the order their hooks run (after Build).</summary>
        public IReadOnlyList<InfluxModule> Modules { get; private set; } = Array.Empty<InfluxModule>();

        /// <summary>Every hook call, in order ("Module.Hook").</summary>
        public IReadOnlyList<string> HookCalls => hookCalls;

        public void AddModule(InfluxModule module)
        {
            if (built)
            {
                throw new InvalidOperationException("Modules must be added before Build.");
            }

            added.Add(module);
        }

        public WebApplication Build()
        {
            if (built)
            {
                throw new InvalidOperationException("The runtime is already built.");
            }

            built = true;
            Modules = OrderModules();

            var initializationContext = new RuntimeInitializationContext(Features);
            foreach (var module in Modules)
            {
                Hook(module, "OnInitialize");
                module.Initialize(initializationContext);
            }

            foreach (var module in Modules)
            {
                Hook(module, "Setup(ExecutionApplicationModuleSetup)");
                module.Setup(executionSetup);
            }

            foreach (var module in Modules)
            {
                Hook(module, "Setup(ConfigurationApplicationModuleSetup)");
                module.Setup(ConfigurationSetup);
            }

            foreach (var module in Modules)
            {
                Hook(module, "OnConfigureMvc");
                module.ConfigureMvc(mvc);
            }

            var app = builder.Build();
            HostServices.Services = app.Services;
            logger = app.Services.GetRequiredService<ILoggerFactory>().CreateLogger<InfluxRuntime>();
            foreach (var call in hookCalls)
            {
                logger.LogInformation("Hook {Hook}", call);
            }

            Lordetro.Em2s.Application.Configurator.ConfiguratorRegistry.ApplyBuilders(Features, app.Services);
            var factory = app.Services.GetRequiredService<SpecializedRepositoriesFactory>();
            factory.EnsureCreated();
            logger.LogInformation("Database schema ready in {Path}", factory.DatabasePath);

            var context = new ExecutionApplicationModuleContext(EntityStore, app.Services);
            foreach (var module in Modules)
            {
                Hook(module, "Starting");
                module.Starting(context);
            }

            foreach (var implementationType in executionSetup.Registrations.Values.Distinct())
            {
                if (app.Services.GetRequiredService(implementationType) is IService service && !startedServices.Contains(service))
                {
                    Log($"{implementationType.Name}.Start");
                    service.Start();
                    startedServices.Add(service);
                }
            }

            foreach (var module in Modules)
            {
                Hook(module, "Started");
                module.Started(context);
            }

            app.Lifetime.ApplicationStopping.Register(StopServices);

            app.Use(async (httpContext, next) =>
            {
                if (httpContext.Request.Headers.TryGetValue(SimulationHeader, out var value) && int.TryParse(value.ToString(), out var simulationId))
                {
                    using (InfluxAsyncQueryOptions.Capture())
                    {
                        InfluxAsyncQueryOptions.SetSimulation(simulationId);
                        await next(httpContext).ConfigureAwait(false);
                    }
                }
                else
                {
                    await next(httpContext).ConfigureAwait(false);
                }
            });
            app.MapControllers();
            return app;
        }

        private List<InfluxModule> OrderModules()
        {
            var available = new List<InfluxModule>();
            if (!added.OfType<InfluxCoreModule>().Any())
            {
                available.Add(new InfluxCoreModule());
            }

            if (!added.OfType<RainfallModule>().Any())
            {
                available.Add(new RainfallModule());
            }

            available.AddRange(added);

            var ordered = new List<InfluxModule>();
            var visiting = new HashSet<InfluxModule>();
            void Visit(InfluxModule module)
            {
                if (ordered.Contains(module))
                {
                    return;
                }

                if (!visiting.Add(module))
                {
                    throw new InvalidOperationException($"Module dependency cycle at {module.GetType().Name}.");
                }

                foreach (var dependency in module.GetType().GetCustomAttributes<ModuleDependencyAttribute>())
                {
                    var required = available.FirstOrDefault(m => dependency.ModuleType.IsInstanceOfType(m))
                        ?? throw new InvalidOperationException($"Module {module.GetType().Name} depends on {dependency.ModuleType.Name}, which is not loaded.");
                    Visit(required);
                }

                visiting.Remove(module);
                ordered.Add(module);
            }

            available.ForEach(Visit);
            return ordered;
        }

        private void Hook(InfluxModule module, string hook) => Log($"{module.GetType().Name}.{hook}");

        private void Log(string call)
        {
            hookCalls.Add(call);
            logger?.LogInformation("Hook {Hook}", call);
        }

        private void StopServices()
        {
            foreach (var service in Enumerable.Reverse(startedServices))
            {
                try
                {
                    service.Stop();
                }
                catch (Exception e)
                {
                    logger?.LogError(e, "Stopping {Service} failed", service.GetType().Name);
                }
            }
        }
    }
}
