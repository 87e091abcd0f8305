// Stand-in for the host platform: the rain settings attached to rain areas.
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Entities;

namespace FendaVia.Influx.Rainfall
{
    /// <summary>Links a rain area to the rainfall model that computes its rain.</summary>
    public class RainSetting
    {
        public InfluxRainfallModel? RainfallModel { get; set; }

        public bool IsLinkedWithRainfallModel(InfluxRainfallModel model) => RainfallModel is not null && RainfallModel.Id == model.Id;

        /// <summary>The series the area has attached under <paramref name="tag"/> (an input name or "NetRain").</summary>
        public ScalarTimeSeries GetAttachedScalarTimeSeries(RainArea area, string tag) => area.GetAttachedScalarTimeSeries(tag);
    }

    /// <summary>Net rain of a catchment: whether it is saved, and the runoff coefficient applied to raw rain.</summary>
    public class NetRainSetting
    {
        public bool Enable { get; set; }

        /// <summary>Net rain = raw rain × this coefficient (1 keeps all the rain).</summary>
        public double RunoffCoefficient { get; set; } = 1;
    }
}
