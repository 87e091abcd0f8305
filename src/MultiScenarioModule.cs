/*
 * Wires the multi-scenario feature into the host application across its lifecycle hooks. Setup
 * registers the scenario services and the configuration validator. Starting schedules a periodic
 * task for each rainfall configuration whose scheduler is enabled. Started builds a
 * ScenarioInitializer from resolved services and waits for it to finish. OnConfigureMvc and
 * OnInitialize expose this assembly's controllers and entity types, and each override calls its
 * base implementation first.
 */
using Microsoft.Extensions.DependencyInjection;
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx;
using FendaVia.Influx.Client;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Module;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.SpecializedRepositories;
using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
using Lordetro.Em2s.Application.Configurator;

namespace FendaVia.Influx.Scenario
{
    [ModuleDependency(typeof(InfluxCoreModule))]
    [ModuleDependency(typeof(RainfallModule))]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public sealed class MultiScenarioModule : InfluxModule
    {
        public override void Setup(ExecutionApplicationModuleSetup setup)
        {
            base.Setup(setup);

            // Each registration binds an interface to its multi-scenario implementation among the
            // entity store services.
            setup.RegisterEntityStoreService<ITaskRunnerLauncher, ScenarioTaskRunnerLauncher>();
            setup.RegisterEntityStoreService<IScenarioManager, ScenarioManager>();
            setup.RegisterEntityStoreService<IUserScenarioInfoService, UserScenarioInfoService>();
            setup.RegisterEntityStoreService<IInfluxTimeSeriesDataContainerCriteriaProvider, MultiScenarioInfluxTimeSeriesDataContainerCriteriaProvider>();
            setup.RegisterEntityStoreService<IClientContentModifier, MultiScenarioClientContentModifier>();
            setup.RegisterEntityStoreService<IScenarioViewService, ScenarioViewService>();
            setup.RegisterEntityStoreService<IMultiScenarioViewContentAdapter, MultiScenarioViewContentAdapter>();
            // Registers the client module name from Consts with the shared mediator; this is a
            // static call, not a service registration.
            ModuleRegistrationMediator.RegisterClientModuleName(Consts.ScenarioClientModuleName);
        }

        public override void Setup(Em2s.Configuration.ConfigurationApplicationModuleSetup setup)
        {
            base.Setup(setup);
            setup.RegisterConfigurationVersionValidator<MultiScenarioConfigurationValidator>();
        }

        public override void Starting(IExecutionApplicationModuleStartingContext context)
        {
            base.Starting(context);
            ITaskRegistrationService taskRegistrationService = context.GetService<ITaskRegistrationService>();

            // The null-conditional check skips configurations with no scheduler as well as
            // disabled ones; for example, a configuration whose InfluxScheduler is null registers
            // no task.
            foreach (RainfallExecutionConfiguration config in context.EntityStore.GetEntities<RainfallExecutionConfiguration>().Where(configuration => configuration.InfluxScheduler?.Enable == true))
            {
                // When a simulation is starting everything is fine and initialized correctly, we want to execute the rainfall only starting from the next run
                TaskConfiguration taskConfiguration = new(config.InfluxScheduler)
                {
                    RunImmediatelyAfterStartup = false,
                    AllowConcurrentExecution = false,
                    SkipNonExecutedPeriodicActions = false
                };
                // The task is registered under the configuration name and created by the
                // configuration itself. It uses the scheduler settings with the overrides above,
                // so startup runs and concurrent runs are turned off.
                taskRegistrationService.RegisterTask(config.Name, config.CreateAssociatedTask(), taskConfiguration);
            }
        }

        public override void Started(IExecutionApplicationModuleStartedContext context)
        {
            base.Started(context);
            // Blocks Started until the initializer's task completes; GetAwaiter().GetResult()
            // rethrows the original exception instead of an AggregateException.
            InitScenarioInitializerAsync(context, context.EntityStore).GetAwaiter().GetResult();
        }

        protected override void OnConfigureMvc(IMvcBuilder builder)
        {
            base.OnConfigureMvc(builder);
            // Adds this assembly as an MVC application part so that its controllers, such as
            // MultiScenarioController, are discovered.
            builder.AddApplicationPart(GetType().Assembly);
        }

        protected override void OnInitialize(Em2s.Runtime.RuntimeInitializationContext context)
        {
            base.OnInitialize(context);
            // Registers every object entity in this assembly, plus the form metadata and tree
            // builders, with the configurator feature; the returned value is discarded.
            _ = context.Features.Configurator(options =>
            {
                options.RegisterObjectEntitiesFromAssembly(GetType().Assembly);
                options.RegisterConfiguratorFormMetadataBuilder<ConfigurationFormBuilder>();
                options.RegisterConfiguratorTreeBuilder<ConfigurationTreeBuilder>();
            });
        }

        /// <summary>
        /// Resolves the six services the initializer needs from the start context, which serves as
        /// the service provider, then starts initialization with no cancellation token.
        /// </summary>
        private static Task InitScenarioInitializerAsync(Em2s.IServiceProvider serviceProvider, IEntityStore entityStore)
        {
            ISimulationManager simulationManager = serviceProvider.GetService<ISimulationManager>();
            IInfluxSimulationManager influxSimulationManager = serviceProvider.GetService<IInfluxSimulationManager>();
            ITimeSeriesDataContainerManager timeSeriesDataContainerManager = serviceProvider.GetService<ITimeSeriesDataContainerManager>();
            ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository = serviceProvider.GetService<ITimeSeriesByDataContainerRepository>();
            IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager = serviceProvider.GetService<IScenarioTimeSeriesAssociatedManager>();
            ITimeSeriesTrackerManager timeSeriesTrackerManager = serviceProvider.GetService<ITimeSeriesTrackerManager>();

            ScenarioInitializer scenarioInitializer = new(simulationManager, influxSimulationManager, entityStore,
                timeSeriesDataContainerManager, timeSeriesByDataContainerRepository, scenarioTimeSeriesAssociatedManager, timeSeriesTrackerManager);

            return scenarioInitializer.InitializeAsync(default);
        }
    }
}
