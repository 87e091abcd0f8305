// Stand-in for the host platform: registration of the execution, database and runtime stand-in services.
using FendaVia.Em2s.Execution;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using FendaVia.Influx.EquipmentConstraint;
using FendaVia.Influx.Execution;
using FendaVia.Influx.SpecializedRepositories;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using static FendaVia.Em2s.StandInRegistration;

namespace FendaVia.Influx.Module
{
    public static class ExecutionStandIns
    {
        /// <summary>
        /// Adds the group's services as singletons, each under its own type and its interface. The database file is the
        /// setting "Influx:DatabasePath" (default: a file in the temp folder).
        /// </summary>
        public static IServiceCollection AddExecutionStandIns(this IServiceCollection services, IConfiguration configuration)
        {
            var databasePath = configuration["Influx:DatabasePath"] is { Length: > 0 } path
                ? path
                : Path.Combine(Path.GetTempPath(), "FendaVia.Influx.StandIn.sqlite");
            var directory = Path.GetDirectoryName(Path.GetFullPath(databasePath));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            services.AddSingleton(new SpecializedRepositoriesFactory(databasePath));
            services.AddSingleton<ISpecializedRepositoriesFactory>(sp => sp.GetRequiredService<SpecializedRepositoriesFactory>());

            AddBoth<ISimulationManager, SimulationManager>(services);
            AddBoth<IInfluxContext, InfluxContext>(services);
            AddBoth<IExecutionApplication, ExecutionApplication>(services);
            AddBoth<INotificationManager, NotificationManager>(services);
            AddBoth<IModelExecutionRepository, ModelExecutionRepository>(services);
            AddBoth<ITaskRegistrationService, TaskRegistrationService>(services);
            AddBoth<ITimeSeriesTrackerManager, TimeSeriesTrackerManager>(services);
            AddBoth<IEquipmentConstraintManager, EquipmentConstraintManager>(services);
            AddBoth<ICustomServicesManager, CustomServicesManager>(services);
            return services;
        }
    }
}
