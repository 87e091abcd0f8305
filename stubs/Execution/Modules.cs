// Stand-in for the host platform: the module base class, the host's own modules, module dependencies and the setup/start contexts.
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.Execution;
using FendaVia.Em2s.Runtime;
using FendaVia.Influx.Execution;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace FendaVia.Influx.Module
{
    /// <summary>Base of a host module; the runtime calls the hooks in the host's order. Every hook does nothing by default.</summary>
    public abstract class InfluxModule
    {
        protected virtual void OnInitialize(RuntimeInitializationContext context)
        {
        }

        public virtual void Setup(ExecutionApplicationModuleSetup setup)
        {
        }

        public virtual void Setup(ConfigurationApplicationModuleSetup setup)
        {
        }

        protected virtual void OnConfigureMvc(IMvcBuilder builder)
        {
        }

        public virtual void Starting(IExecutionApplicationModuleStartingContext context)
        {
        }

        public virtual void Started(IExecutionApplicationModuleStartedContext context)
        {
        }

        internal void Initialize(RuntimeInitializationContext context) => OnInitialize(context);

        internal void ConfigureMvc(IMvcBuilder builder) => OnConfigureMvc(builder);
    }

    /// <summary>The host's core module; always loaded first.</summary>
    public class InfluxCoreModule : InfluxModule
    {
    }

    /// <summary>Keeps the client module names announced by the modules.</summary>
    public static class ModuleRegistrationMediator
    {
        private static readonly List<string> clientModuleNames = new();

        public static IReadOnlyList<string> ClientModuleNames
        {
            get
            {
                lock (clientModuleNames)
                {
                    return clientModuleNames.ToList();
                }
            }
        }

        public static void RegisterClientModuleName(string name)
        {
            lock (clientModuleNames)
            {
                if (!clientModuleNames.Contains(name))
                {
                    clientModuleNames.Add(name);
                }
            }
        }
    }
}

namespace FendaVia.Influx.Rainfall
{
    /// <summary>The host's rainfall module; always loaded, after the core module.</summary>
    public class RainfallModule : FendaVia.Influx.Module.InfluxModule
    {
    }
}

namespace Lordetro.Em2s.Application.BuildingBlocks.Modularity
{
    /// <summary>The module must be set up after the module of the given type.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ModuleDependencyAttribute : Attribute
    {
        public ModuleDependencyAttribute(Type moduleType)
        {
            ModuleType = moduleType;
        }

        public Type ModuleType { get; }
    }
}

namespace FendaVia.Em2s.Runtime
{
    /// <summary>Disposed by the host when the runtime shuts down.</summary>
    public interface IRuntimeDisposable : IDisposable
    {
    }

    /// <summary>The runtime features modules configure at initialization (see the Configurator extension).</summary>
    public class RuntimeFeatures
    {
    }

    public class RuntimeInitializationContext
    {
        public RuntimeInitializationContext(RuntimeFeatures features)
        {
            Features = features;
        }

        public RuntimeFeatures Features { get; }
    }
}

namespace FendaVia.Em2s.Execution
{
    /// <summary>
    /// Service registration for the execution application, over the host's DI container. The implementation is one
    /// singleton however many interfaces (or modules) register it; a later registration of an interface replaces the earlier.
    /// </summary>
    public class ExecutionApplicationModuleSetup
    {
        private readonly IServiceCollection services;
        private readonly Dictionary<Type, Type> registrations = new();

        public ExecutionApplicationModuleSetup(IServiceCollection services)
        {
            this.services = services;
        }

        /// <summary>The implementation type currently registered for each interface.</summary>
        public IReadOnlyDictionary<Type, Type> Registrations => registrations;

        public void RegisterEntityStoreService<TService, TImplementation>() where TImplementation : class, TService
        {
            services.TryAddSingleton(typeof(TImplementation));
            services.RemoveAll(typeof(TService));
            services.AddSingleton(typeof(TService), sp => sp.GetRequiredService(typeof(TImplementation)));
            registrations[typeof(TService)] = typeof(TImplementation);
        }
    }

    public interface IExecutionApplicationModuleStartingContext : FendaVia.Em2s.IServiceProvider
    {
        IEntityStore EntityStore { get; }
    }

    public interface IExecutionApplicationModuleStartedContext : FendaVia.Em2s.IServiceProvider
    {
        IEntityStore EntityStore { get; }
    }

    /// <summary>The context given to the Starting and Started hooks.</summary>
    public class ExecutionApplicationModuleContext : IExecutionApplicationModuleStartingContext, IExecutionApplicationModuleStartedContext
    {
        private readonly System.IServiceProvider services;

        public ExecutionApplicationModuleContext(IEntityStore entityStore, System.IServiceProvider services)
        {
            EntityStore = entityStore;
            this.services = services;
        }

        public IEntityStore EntityStore { get; }

        public T GetService<T>() => services.GetRequiredService<T>();
    }
}
