// Stand-in for the host platform: the client element tree of detail pages and dashboards (charts, tables, panels).
using System.Collections.ObjectModel;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace FendaVia.Influx.Client
{
    /// <summary>Base of every client element; elements are compared by reference.</summary>
    public class UIElement
    {
    }

    /// <summary>An element holding child elements.</summary>
    public interface IUIElementContainer
    {
        IEnumerable<UIElement> Children { get; }
    }

    /// <summary>An element wrapping one inner element.</summary>
    public interface IUIElementContent
    {
        UIElement Content { get; }
    }

    /// <summary>The details page of an entity: the root of its element tree.</summary>
    public class EntityDetails : UIElement, IUIElementContainer
    {
        public Collection<UIElement> Children { get; set; } = new();

        IEnumerable<UIElement> IUIElementContainer.Children => Children;
    }

    /// <summary>A panel holding several elements.</summary>
    public class Panel : UIElement, IUIElementContainer
    {
        public Collection<UIElement> Children { get; set; } = new();

        IEnumerable<UIElement> IUIElementContainer.Children => Children;
    }

    /// <summary>A panel wrapping a single element (a card, a tab).</summary>
    public class ContentPanel : UIElement, IUIElementContent
    {
        public UIElement Content { get; set; } = new();
    }

    public class Chart : UIElement
    {
        public Collection<ChartGroup> Groups { get; set; } = new();
    }

    public class ChartGroup
    {
        public Collection<ChartSerie> Series { get; set; } = new();
    }

    public class ChartSerie
    {
        public string? Name { get; set; }

        public string? DisplayName { get; set; }

        public DataSourceBase? DataSource { get; set; }

        /// <summary>Every other JSON property of the serie (style, visualOptions, showInLegend, ...), kept as read.</summary>
        [JsonExtensionData]
        public Dictionary<string, JsonElement>? ExtensionData { get; set; }
    }

    public class TableWidget : UIElement
    {
        public DataSourceBase? DataSource { get; set; }
    }
}
