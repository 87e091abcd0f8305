/*
 * Builds a read model of a user simulation combined with its scenario template. The constructor
 * copies the simulation's fields and treats its time as the UTC forecast time. It flags the
 * simulation as expired once the template's expiration window has passed, then derives the status
 * label and criticality from the resulting flags. Start and end times are computed on each read
 * from the forecast time and the privately kept template horizons.
 */
using FendaVia.Em2s;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Simulation;
using System;
using System.Collections.Generic;
using System.Linq;

namespace FendaVia.Influx.Scenario
{
    /// <summary>
    /// Representative of a <see cref="InfluxUserSimulationDatabase"/> and it's related template.
    /// </summary>
    public sealed record UserScenarioResponse : IUserScenarioInfo
    {
        /// <summary>
        /// Kept private so callers see only the derived StartTime and EndTime, not the raw
        /// horizons.
        /// </summary>
        private TimeSpan HindcastHorizonTimeSpan { get; init; }

        private TimeSpan ForecastHorizonTimeSpan { get; init; }

        public string Name { get; init; }

        public string Description { get; init; }

        public int SimulationId { get; init; }

        public Guid TemplateId { get; init; }

        public string TemplateName { get; init; }

        public DateTime ForecastTime { get; init; }

        /// <summary>
        /// For example, a forecast time of 12:00 with a six-hour hindcast horizon gives a start
        /// time of 06:00.
        /// </summary>
        public DateTime StartTime => ForecastTime - HindcastHorizonTimeSpan;

        public DateTime EndTime => ForecastTime + ForecastHorizonTimeSpan;

        public string UserFullName { get; init; }

        public bool OperationInProgress { get; init; }

        public bool CanManage { get; init; }

        public bool CanApply { get; init; }

        /// <summary>
        /// Starts as an empty list, so it stays empty rather than null when the template has no
        /// reports.
        /// </summary>
        public IReadOnlyList<UserScenarioReportResponse> Reports { get; init; } = new List<UserScenarioReportResponse>();

        public UserScenarioStatusResponse StatusResponse { get; init; }

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="influxUserSimulation"> <see cref="InfluxUserSimulationDatabase"/>.</param>
        /// <param name="template"><see cref="UserScenarioTemplate"/>.</param>
        public UserScenarioResponse(InfluxUserSimulationDatabase influxUserSimulation, UserScenarioTemplate template)
        {
            ValidationHelper.IsNotNull(influxUserSimulation, nameof(influxUserSimulation));
            ValidationHelper.IsNotNull(influxUserSimulation.Simulation, nameof(influxUserSimulation.Simulation));
            SimulationId = influxUserSimulation.SimulationId;
            Name = influxUserSimulation.Simulation.Name;
            Description = influxUserSimulation.Description;
            UserFullName = influxUserSimulation.UserFullName;
            // SpecifyKind only relabels the stored value as UTC without shifting it, so the expiry
            // check compares it directly against UtcNow.
            ForecastTime = DateTime.SpecifyKind(influxUserSimulation.Time, DateTimeKind.Utc);
            // Writes the Expired flag onto the passed simulation itself, and must run before
            // StatusResponse is built so that the label and criticality reflect expiry.
            if (ForecastTime + template.ExpirationDuration < DateTime.UtcNow)
                influxUserSimulation.Status = InfluxUserSimulationStatusFlagsHelper.SetStatus(influxUserSimulation.Status, InfluxUserSimulationStatus.Expired);

            TemplateId = template.Id;
            TemplateName = template.Name;
            HindcastHorizonTimeSpan = template.HindcastHorizon;
            ForecastHorizonTimeSpan = template.ForecastHorizon;
            StatusResponse = new UserScenarioStatusResponse
            {
                Label = influxUserSimulation.Status.GetDisplayFromStatus(),
                Criticality = influxUserSimulation.Status.GetStatusCriticalityFromFlag(),
                Status = influxUserSimulation.Status
            };

            if (template.Reports != null)
            {
                Reports = template.Reports
                                  .Select(report => new UserScenarioReportResponse { Id = report.Id, Name = report.Name })
                                  .ToList();
            }
        }
    }
}
