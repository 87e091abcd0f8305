/*
 * Appends modified copies of chart series to a JSON array of series. DuplicateSeries matches each
 * duplication entry to the series at its Index. DuplicateSerie copies that series with
 * JsonNodeDuplicator.CopyNode once per entry. It then overwrites each copy's name, legend,
 * readonly, simulation id, opacity and color. The copies are added at the end of the same array,
 * so the original series keep their positions.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace FendaVia.Influx.Scenario.Services
{
    internal class ChartSeriesJsonNodeDuplicator
    {
        public void DuplicateSeries(JsonArray series, List<ChartSerieDuplicationInformation> duplicationInformations)
        {
            List<JsonObject> newSeries = new List<JsonObject>();
            for (int i = 0; i < series.Count; i++)
            {
                // Entries whose Index is outside 0..Count-1 match no series and are ignored.
                // Several entries with the same Index produce several copies, in list order.
                IEnumerable<ChartSerieDuplicationInformation> simulationModifications = duplicationInformations.Where(x => x.Index == i);
                if (simulationModifications.Any())
                {
                    JsonObject serieJsonObject = series[i].AsObject();
                    newSeries.AddRange(DuplicateSerie(serieJsonObject, simulationModifications));
                }
            }

            // Copies are appended only after the loop. With 2 series, a copy of series 0 lands at
            // index 2, which the loop above never reaches.
            foreach (JsonObject serie in newSeries)
            {
                series.Add(serie);
            }
        }

        private static List<JsonObject> DuplicateSerie(JsonObject serieJsonObject, IEnumerable<ChartSerieDuplicationInformation> serieDuplicationInformations)
        {
            List<JsonObject> duplicates = new List<JsonObject>();
            foreach (ChartSerieDuplicationInformation modification in serieDuplicationInformations)
            {
                // Each entry starts from a new copy of the source series, not from the previous
                // entry's copy.
                JsonObject simulationSerie = JsonNodeDuplicator.CopyNode(serieJsonObject);

                simulationSerie["name"] = modification.Name;
                simulationSerie["displayName"] = modification.DisplayName;
                simulationSerie["showInLegend"] = modification.ShowInLegend;
                simulationSerie["readonly"] = modification.Readonly;

                AddSimulationId(simulationSerie, modification);
                AddOrCreateOpacity(simulationSerie, modification);

                JsonObject visualOptions = JsonNodeDuplicator.CreateJsonNodeIfNotExist(simulationSerie, "visualOptions");
                visualOptions["color"] = modification.Color;

                duplicates.Add(simulationSerie);
            }
            return duplicates;
        }

        private static void AddSimulationId(JsonObject simulationSerie, ChartSerieDuplicationInformation simulationModification)
        {
            // A series without dataSource, or with a null one, gets no simulation id. A dataSource
            // that is not a JSON object makes AsObject throw.
            if (!simulationSerie.ContainsKey("dataSource")) return;
            JsonObject? dataSource = simulationSerie["dataSource"]?.AsObject();
            if (dataSource != null) dataSource["__simulationID"] = simulationModification.SimulationId;
        }

        private static void AddOrCreateOpacity(JsonObject simulationSerieJObject, ChartSerieDuplicationInformation simulationModification)
        {
            // Unlike dataSource, style is created when missing. A null Opacity stores a JSON null
            // under opacity rather than removing the key.
            JsonObject style = JsonNodeDuplicator.CreateJsonNodeIfNotExist(simulationSerieJObject, "style");
            style["opacity"] = simulationModification.Opacity;
        }
    }
}
