// Stand-in for the host platform: namespaces the module imports without using anything from them.
namespace FendaVia.Influx.Core { internal static class NamespaceMarker { } }
namespace FendaVia.Influx.Models { internal static class NamespaceMarker { } }
namespace FendaVia.Influx.Repositories { internal static class NamespaceMarker { } }
namespace FendaVia.Influx.WaterBalance { internal static class NamespaceMarker { } }
namespace Influx.AspNetCore.Versioning { internal static class NamespaceMarker { } }
namespace Lordetro.Em2s.Application.BuildingBlocks.Services { internal static class NamespaceMarker { } }
