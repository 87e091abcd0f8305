/*
 * Adds per-simulation copies of table columns to a table widget's JSON when multi-scenario display
 * applies. The typed TableWidget model decides which column positions qualify: sources-table
 * columns flagged for multi-scenario display whose type is data type, quality or value. Each
 * qualifying position gets one entry per simulation. TableColumnsJsonNodeDuplicator then edits the
 * JSON "dataSource.columns" array by those positions, so the model's column order must match the
 * JSON array order.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using FendaVia.Influx.Client;
using FendaVia.Influx.Client.DataSources;
using FendaVia.Influx.Scenario.MultiScenario;

namespace FendaVia.Influx.Scenario.Services
{
	/// <summary>
	/// Responsible for handling multi-scenario support for tables 
	/// </summary>
	public class MultiScenarioTableModifier
	{
		public void ProcessTableWidget(JsonNode jsonNode, TableWidget tableWidget, IInfluxSimulation[] simulations,
			string mainSimulationDisplayName)
		{
			IEnumerable<TableColumnDuplicationInformation>
				tableColumnDuplicationInformations = GetTableColumnDuplicationInformations(tableWidget, simulations);
			var objectNode = jsonNode.AsObject();
			// Without a dataSource object or a columns array, the JSON is left unchanged.
			if (!objectNode.ContainsKey("dataSource")) return;
			var dataSourceObject = objectNode["dataSource"].AsObject();
			if (!dataSourceObject.ContainsKey("columns")) return;
			TableColumnsJsonNodeDuplicator.DuplicateColumns(dataSourceObject["columns"].AsArray(),
				tableColumnDuplicationInformations, mainSimulationDisplayName);
		}


		private static IEnumerable<TableColumnDuplicationInformation> GetTableColumnDuplicationInformations(
			TableWidget table,
			IInfluxSimulation[] simulations)
		{
			List<TableColumnDuplicationInformation> tableColumnDuplicationInformations = new();
			// A data source of any other kind yields no entries, so DuplicateColumns later finds
			// nothing to copy.
			if (table.DataSource is not SourcesTableDataSource tableDataSource)
			{
				return tableColumnDuplicationInformations;
			}

			// The index advances for every column, including ones that are not duplicated, so it
			// stays equal to the column's position in the JSON array.
			int columnIndex = 0;
			foreach (EntitiesSourcesTableColumn column in tableDataSource.Columns)
			{
				if (CanDuplicateColumn(simulations, column))
				{
					// We register that the column can be duplicated for each simulation
					foreach (IInfluxSimulation simulation in simulations)
					{
						// Example: with columns [A, B] where only B qualifies and two simulations,
						// two entries are added with ColumnIndex 1 and GroupName "B", named after
						// each simulation.
						tableColumnDuplicationInformations.Add(new TableColumnDuplicationInformation
						{
							ColumnIndex = columnIndex,
							SimulationId = simulation.Id,
							GroupName = column.Name,
							Name = simulation.DisplayName
						});
					}
				}

				columnIndex++;
			}

			return tableColumnDuplicationInformations;
		}

		/// <summary>
		/// True only when the column is flagged for multi-scenario display, has one of three types,
		/// and at least one simulation exists.
		/// </summary>
		private static bool CanDuplicateColumn(IInfluxSimulation[] simulations, EntitiesSourcesTableColumn column)
		{
			// Publish filtering option is already known
			if (column.MultiScenarioDisplay)
			{
				if (column.Type is EntitiesSourcesTableColumnType.DataType or
				    EntitiesSourcesTableColumnType.Quality or
				    EntitiesSourcesTableColumnType.Value)
				{
					// For the moment, only a few multi-scenario display types are allowed in table: data, qualifier or value
					return simulations.Length > 0;
				}
			}

			return false;
		}

		public MultiScenarioTableModifier()
		{
		}
	}

	class TableColumnDuplicationInformation
	{
		public int ColumnIndex { get; set; }
		public string GroupName { get; internal set; }
		public string Name { get; internal set; }
		public int SimulationId { get; internal set; }
	}

	static class TableColumnsJsonNodeDuplicator
	{
		internal static void DuplicateColumns(JsonArray columns,
			IEnumerable<TableColumnDuplicationInformation> duplicationInformations, string mainSimulationDisplayName)
		{
			// Copies are gathered first and appended after the scan, so the loop only walks the
			// original columns the indices refer to.
			List<JsonObject> duplicatedColumns = new();
			for (int i = 0; i < columns.Count; ++i)
			{
				// This query is lazy and is evaluated again by Any and by DuplicateColumn.
				IEnumerable<TableColumnDuplicationInformation> columnsToDuplicate =
					duplicationInformations.Where(x => x.ColumnIndex == i);
				if (columnsToDuplicate.Any())
				{
					var originalColumn = columns[i].AsObject();
					// The original is relabelled before copying, so every copy inherits all its
					// other properties.
					UpdateOriginalColumn(originalColumn, mainSimulationDisplayName);
					duplicatedColumns.AddRange(DuplicateColumn(originalColumn, columnsToDuplicate));
				}
			}

			foreach (var duplicatedColumn in duplicatedColumns)
			{
				columns.Add(duplicatedColumn);
			}
		}

		static void UpdateOriginalColumn(JsonObject originalColumn, string mainSimulationDisplayName)
		{
			// The column's "name" must hold a string value here, or GetValue fails.
			originalColumn["groupName"] = originalColumn["name"].GetValue<string>();
			originalColumn["name"] = mainSimulationDisplayName;
		}

		static List<JsonObject> DuplicateColumn(JsonObject originalColumn,
			IEnumerable<TableColumnDuplicationInformation> columnDuplications)
		{
			List<JsonObject> duplicatedColumns = new();

			foreach (var columnDuplication in columnDuplications)
			{
				// Each copy overrides name and groupName and gains a simulationId, which the
				// original column does not get.
				var duplicatedColumn = originalColumn.CopyNode();
				duplicatedColumn["name"] = columnDuplication.Name;
				duplicatedColumn["groupName"] = columnDuplication.GroupName;
				duplicatedColumn["simulationId"] = columnDuplication.SimulationId;
				duplicatedColumns.Add(duplicatedColumn);
			}

			return duplicatedColumns;
		}
	}
}
