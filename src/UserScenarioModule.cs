/*
 * Wires the user scenario feature into the application. During setup it registers the scenario
 * task manager, scenario manager, repository, view and client-content services with the entity
 * store, along with the client module name. At startup it exposes the two managers as custom
 * services. During initialization and MVC configuration it adds this assembly's object entities,
 * configurator builders and controllers.
 */
namespace FendaVia.Influx.Scenario
{
    using System.Diagnostics.CodeAnalysis;
    using Microsoft.Extensions.DependencyInjection;
    using FendaVia.Em2s;
    using FendaVia.Em2s.Execution;
    using FendaVia.Em2s.Runtime;
    using FendaVia.Influx.Module;
    using FendaVia.Influx.Scenario.Repositories;
    using FendaVia.Influx.Em2sExtensions.Lifecycle;
    using FendaVia.Influx.Scenario.Services;
    using FendaVia.Influx.Client;
    using FendaVia.Influx.SpecializedRepositories;
    using Lordetro.Em2s.Application.BuildingBlocks.Modularity;
    using Lordetro.Em2s.Application.Configurator;
    using System.Reflection;
    [ExcludeFromCodeCoverage]
    [ModuleDependency(typeof(InfluxCoreModule))]
    public sealed class UserScenarioModule : InfluxModule
    {
        public override void Setup(ExecutionApplicationModuleSetup setup)
        {
            base.Setup(setup);

            setup.RegisterEntityStoreService<IScenarioTaskManager, ScenarioTaskManager>();
            setup.RegisterEntityStoreService<IScenarioManager, ScenarioManager>();
            setup.RegisterEntityStoreService<IUserScenarioRepository, UserScenarioRepository>();
            setup.RegisterEntityStoreService<IScenarioTimeSeriesAssociatedManager, ScenarioTimeSeriesAssociatedManager>();
            setup.RegisterEntityStoreService<IScenarioViewService, ScenarioViewService>();
            setup.RegisterEntityStoreService<IMultiScenarioViewContentAdapter, MultiScenarioViewContentAdapter>();
            setup.RegisterEntityStoreService<IClientContentModifier, MultiScenarioClientContentModifier>();
            // Registers Consts.ScenarioClientModuleName during setup, so it is recorded before
            // Starting runs.
            ModuleRegistrationMediator.RegisterClientModuleName(Consts.ScenarioClientModuleName);
        }
        public override void Starting(IExecutionApplicationModuleStartingContext context)
        {
            base.Starting(context);
            // The chained calls register IScenarioTaskManager and then IScenarioManager with the
            // custom services manager taken from the starting context.
            _ = context.GetService<ICustomServicesManager>().RegisterCustomService<IScenarioTaskManager>().RegisterCustomService<IScenarioManager>();
        }

        protected override void OnInitialize(RuntimeInitializationContext context)
        {
            base.OnInitialize(context);
            context.Features.Configurator(options =>
            {
                // Object entities are discovered in this module's own assembly, found through
                // GetType().Assembly.
                options.RegisterObjectEntitiesFromAssembly(this.GetType().Assembly);
                
                options.RegisterConfiguratorFormMetadataBuilder<UserScenario.ConfigurationFormBuilder>();
                options.RegisterConfiguratorTreeBuilder<UserScenario.ConfigurationTreeBuilder>();

            });
        }

        protected override void OnConfigureMvc(IMvcBuilder builder)
        {
            base.OnConfigureMvc(builder);
            // Adding the assembly as an MVC application part lets ASP.NET Core discover the
            // controllers defined in it.
            _ = builder.AddApplicationPart(this.GetType().Assembly);
        }

    }
}
