// Stand-in for the host platform: registration of group B's stand-in services (security, hierarchy, configurator).
using FendaVia.Em2s.Hierarchies;
using Lordetro.Em2s.Application.Authorization;
using Lordetro.Em2s.Configuration.Services;
using Microsoft.Extensions.DependencyInjection;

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
            services.AddSingleton<AuthorizationChecker>();
            services.AddSingleton<IAuthorizationChecker>(sp => sp.GetRequiredService<AuthorizationChecker>());
            services.AddSingleton<IHierarchyService, HierarchyService>();
            services.AddSingleton<FormMetadataService>();
            services.AddSingleton<IFormMetadataService>(sp => sp.GetRequiredService<FormMetadataService>());
            services.AddSingleton<ConfigurationTreeService>();
            services.AddSingleton<IConfigurationTreeService>(sp => sp.GetRequiredService<ConfigurationTreeService>());
            return services;
        }
    }
}
