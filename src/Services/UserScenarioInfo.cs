/*
 * Holds user scenario data sent to clients, built either from a template alone or from a stored
 * user simulation plus its template. The fuller constructor runs the template one first, then
 * overwrites the name and adds simulation, user and status data. It marks the stored record
 * expired once its template's expiration has passed. The time window is derived from the forecast
 * time and the two horizons. The horizons travel as strings that the serialization hooks fill
 * before writing and parse back after reading.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using FendaVia.Influx.Scenario.UserScenario;
using FendaVia.Influx.Simulation;

namespace FendaVia.Influx.Scenario.Services
{
    /// <summary>
    /// Give information on scenario
    /// </summary>
    public class UserScenarioInfo
    {
        public UserScenarioInfo(
            SpecializedRepositories.InfluxUserSimulationDatabase influxUserSimulation,
            UserScenarioTemplate template)
            : this(template)
        {
            Em2s.ValidationHelper.IsNotNull(influxUserSimulation, nameof(influxUserSimulation));
            Em2s.ValidationHelper.IsNotNull(influxUserSimulation.Simulation, nameof(influxUserSimulation.Simulation));

            Id = influxUserSimulation.SimulationId;
            Name = influxUserSimulation.Simulation.Name;
            // SpecifyKind does not convert the value; it only labels the stored time as UTC.
            ForecastTime = DateTime.SpecifyKind(influxUserSimulation.Time, DateTimeKind.Utc);
            Description = influxUserSimulation.Description;

            UserFullName = influxUserSimulation.UserFullName;
            UserLoginName = influxUserSimulation.UserLoginName;

            Initialized = influxUserSimulation.Status.ContainsFlag(InfluxUserSimulationStatus.Initialized);
            // Example: a forecast time of 10:00 UTC with a 2-hour expiration counts as expired
            // from just after 12:00 UTC.
            HasExpired = ForecastTime + template.ExpirationDuration < DateTime.UtcNow;
            if (HasExpired)
            {
                // This changes the status on the passed record itself, and it happens before the
                // display values below are derived so that they reflect expiry.
                influxUserSimulation.Status = influxUserSimulation.Status.SetStatus(InfluxUserSimulationStatus.Expired);
            }


            Status = influxUserSimulation.Status.GetDisplayFromStatus();
            StatusCriticity = influxUserSimulation.Status.GetStatusCriticalityFromFlag();
        }

        public UserScenarioInfo(UserScenarioTemplate template)
        {
            TemplateId = template.Id;
            TemplateName = template.Name;
            HindcastHorizonTimeSpan = template.HindcastHorizon;
            ForecastHorizonTimeSpan = template.ForecastHorizon;
            HasExpired = false;
            Name = template.Name;

            // EditForms and Reports stay null when the template has none.
            if (template.EditForms != null)
                EditForms =
                    template.EditForms.Select(form =>
                                                  new ClientEntity(form)).ToArray();
            if (template.Reports != null)
                Reports =
                    template.Reports.Select(report =>
                                                new ClientEntity(report)).ToArray();
        }

        /// <summary>
        /// This constructor is needed for Json deserialization
        /// </summary>
        public UserScenarioInfo()
        {
        }

        public string Status { get; set; }

        public string StatusCriticity { get; set; }

        public int Id { get; set; }

        public Guid TemplateId { get; set; }

        public Guid SubScenarioId { get; set; }

        public string TemplateName { get; set; }

        public string Name { get; set; }


        public string Description { get; set; }

        public DateTime ForecastTime { get; set; }

        /// <summary>
        /// Example: forecast time 12:00 with a 6-hour hindcast gives 06:00; a 24-hour forecast
        /// horizon gives an end of 12:00 the next day.
        /// </summary>
        public DateTime StartTime
        {
            get { return ForecastTime - HindcastHorizonTimeSpan; }
        }

        public DateTime EndTime
        {
            get { return ForecastTime + ForecastHorizonTimeSpan; }
        }

        // NOTE: Iis server doesn't support JSON TimeSpan so encapsulate in String with Serialization Hooks
        [field: NonSerialized]
        public TimeSpan HindcastHorizonTimeSpan { get; set; }

        /// <summary>
        /// String copy of HindcastHorizonTimeSpan, written by OnSerializing and read back by
        /// OnDeserialized.
        /// </summary>
        public string HindcastHorizon { get; set; }

        [field: NonSerialized]
        public TimeSpan ForecastHorizonTimeSpan { get; set; }

        public string ForecastHorizon { get; set; }

        public string UserLoginName { get; set; }

        public string UserFullName { get; set; }

        public ClientEntity[] EditForms { get; set; }

        public ClientEntity[] Reports { get; set; }
        public bool Initialized { get; set; }

        public bool OperationInProgress { get; set; }

        public bool HasExpired { get; set; }

        public int? SimulationIdToCopy { get; set; }

        public int? ParentSimulationId { get; set; }

        public bool ReadOnly { get; set; }

        [ExcludeFromCodeCoverage]
        [OnSerializing]
        void OnSerializing(StreamingContext context)
        {
            // The invariant TimeSpan text, such as "1.02:00:00" for one day two hours, is what
            // TimeSpan.Parse reads back.
            ForecastHorizon = Convert.ToString(ForecastHorizonTimeSpan, CultureInfo.InvariantCulture);
            HindcastHorizon = Convert.ToString(HindcastHorizonTimeSpan, CultureInfo.InvariantCulture);

        }

        [ExcludeFromCodeCoverage]
        [OnDeserialized]
        void OnDeserialized(StreamingContext context)
        {
            // Both strings must be present and valid TimeSpan text, or Parse throws and
            // deserialization fails.
            ForecastHorizonTimeSpan = TimeSpan.Parse(ForecastHorizon, CultureInfo.InvariantCulture);
            HindcastHorizonTimeSpan = TimeSpan.Parse(HindcastHorizon, CultureInfo.InvariantCulture);
        }
    }
}
