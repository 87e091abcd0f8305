// Stand-in for the host platform: permissions, the authorization checker (a set of granted permissions) and the hierarchy service.
namespace FendaVia.Influx.Security
{
    /// <summary>Permission names of the platform hierarchy.</summary>
    public static class PlatformHierarchicalPermissions
    {
        public static string ViewData { get; } = nameof(ViewData);
    }
}

namespace FendaVia.Influx.Security.Permissions
{
    /// <summary>Permission names of the Influx profiles.</summary>
    public static class InfluxHierarchicalPermissions
    {
        public static string OperatorScenarioManager { get; } = nameof(OperatorScenarioManager);

        public static string OperatorScenarioApply { get; } = nameof(OperatorScenarioApply);

        public static string PredefinedScenarioManager { get; } = nameof(PredefinedScenarioManager);

        public static string PredefinedScenarioApply { get; } = nameof(PredefinedScenarioApply);
    }
}

namespace FendaVia.Em2s.Hierarchies
{
    /// <summary>The host's area hierarchy (areas the permissions apply to).</summary>
    public interface IHierarchyService
    {
    }

    /// <summary>Plain hierarchy service: the stand-in host has a single area holding everything.</summary>
    public class HierarchyService : IHierarchyService
    {
    }
}

namespace Lordetro.Em2s.Application.Authorization
{
    using FendaVia.Em2s.Hierarchies;

    public interface IAuthorizationChecker
    {
        bool HasPermissionOnAreaChildren(IHierarchyService hierarchyService, Guid areaId, string permission);

        Task<bool> HasProfilePermission(string permission);
    }

    /// <summary>
    /// The current user's permissions as a set: nothing is granted until the host calls <see cref="GrantAll"/>.
    /// The single area of the stand-in hierarchy means a permission holds on every area.
    /// </summary>
    public class AuthorizationChecker : IAuthorizationChecker
    {
        private readonly HashSet<string> revoked = new(StringComparer.Ordinal);
        private readonly object sync = new();
        private bool allGranted;

        /// <summary>Grants every permission (those revoked afterwards excepted).</summary>
        public void GrantAll()
        {
            lock (sync)
            {
                allGranted = true;
                revoked.Clear();
            }
        }

        public void Revoke(string permission)
        {
            ArgumentNullException.ThrowIfNull(permission);
            lock (sync)
            {
                revoked.Add(permission);
            }
        }

        /// <summary>True when the permission is granted.</summary>
        public bool IsGranted(string permission)
        {
            lock (sync)
            {
                return !revoked.Contains(permission) && allGranted;
            }
        }

        public bool HasPermissionOnAreaChildren(IHierarchyService hierarchyService, Guid areaId, string permission) => IsGranted(permission);

        public Task<bool> HasProfilePermission(string permission) => Task.FromResult(IsGranted(permission));
    }
}
