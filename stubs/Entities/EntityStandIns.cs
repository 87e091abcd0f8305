// Stand-in for the host platform: registration of group B's stand-in services (security, hierarchy, configurator).
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.DependencyInjection;
using static FendaVia.Em2s.StandInRegistration;

namespace FendaVia.Em2s
{
    public static class EntityStandIns
    {
        /// <summary>
        /// Adds, as singletons: AuthorizationChecker (also as IAuthorizationChecker, same instance), HierarchyService
        /// as IHierarchyService, FormMetadataService / ConfigurationTreeService (also as their interfaces, same
        /// instances). The EntityStore and the ConfigurationApplicationModuleSetup are created by the runtime.
        /// </summary>
        public static IServiceCollection AddEntityStandIns(this IServiceCollection services)
        {
            ArgumentNullException.ThrowIfNull(services);
            AddBoth<IAuthorizationChecker, AuthorizationChecker>(services);
            services.AddSingleton<IHierarchyService, HierarchyService>();
            AddBoth<IFormMetadataService, FormMetadataService>(services);
            AddBoth<IConfigurationTreeService, ConfigurationTreeService>(services);
            return services;
        }
    }
}
