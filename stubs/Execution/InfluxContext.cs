// Stand-in for the host platform: the current Influx context (user, real-time simulation), the execution application and custom services.
using FendaVia.Em2s;
using FendaVia.Em2s.Execution;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace FendaVia.Influx.Execution
{
    public interface IInfluxContext : FendaVia.Em2s.IServiceProvider
    {
        string CurrentUserIdentifier { get; }
        FendaVia.Em2s.Execution.Simulation Simulation { get; }
    }

    /// <summary>The current user comes from the setting "Influx:CurrentUser" (else the OS user); the simulation is the real-time one.</summary>
    public class InfluxContext : IInfluxContext
    {
        private readonly System.IServiceProvider services;
        private readonly ISimulationManager simulationManager;

        public InfluxContext(IConfiguration configuration, System.IServiceProvider services, ISimulationManager simulationManager)
        {
            this.services = services;
            this.simulationManager = simulationManager;
            CurrentUserIdentifier = configuration["Influx:CurrentUser"] is { Length: > 0 } user ? user : Environment.UserName;
        }

        public string CurrentUserIdentifier { get; }

        public FendaVia.Em2s.Execution.Simulation Simulation => simulationManager.GetDefault();

        public T GetService<T>() => services.GetRequiredService<T>();
    }
}

namespace FendaVia.Em2s.Execution
{
    public interface IExecutionManager
    {
        IExecutionEntityStore EntityStore { get; }
    }

    public interface IExecutionApplication
    {
        IExecutionManager ExecutionManager { get; }
    }

    /// <summary>The execution application of the stand-in host, over its one entity store.</summary>
    public class ExecutionApplication : IExecutionApplication, IExecutionManager
    {
        public ExecutionApplication(IExecutionEntityStore entityStore)
        {
            EntityStore = entityStore;
        }

        public IExecutionManager ExecutionManager => this;

        public IExecutionEntityStore EntityStore { get; }
    }
}

namespace FendaVia.Influx.Em2sExtensions.Lifecycle
{
    public interface ICustomServicesManager
    {
        ICustomServicesManager RegisterCustomService<TService>();
    }

    /// <summary>Keeps the service types exposed as custom services.</summary>
    public class CustomServicesManager : ICustomServicesManager
    {
        private readonly List<Type> customServices = new();

        public IReadOnlyList<Type> CustomServices
        {
            get
            {
                lock (customServices)
                {
                    return customServices.ToList();
                }
            }
        }

        public ICustomServicesManager RegisterCustomService<TService>()
        {
            lock (customServices)
            {
                if (!customServices.Contains(typeof(TService)))
                {
                    customServices.Add(typeof(TService));
                }
            }

            return this;
        }
    }
}
