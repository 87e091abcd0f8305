/*
 * Holds the time window and rain areas for one rainfall input computation, plus an optional
 * tracker change set and a net-rain flag. The change-set constructor chains to the first one, so
 * the time checks run either way. The net-rain flag is the only value that can change after
 * construction.
 */
using System;
using FendaVia.Influx;
using FendaVia.Influx.Execution;
using FendaVia.Em2s;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution
{
    internal class RainfallInputComputationInformation
    {
        public RainfallInputComputationInformation(DateTime startTime,
                                                   DateTime forecastTime,
                                                   DateTime endTime,
                                                   RainArea[] areas)
        {
            // End and forecast times are each checked against the start time only, not against
            // each other.
            endTime.IsGreaterOrEqualThan(startTime);
            forecastTime.IsGreaterOrEqualThan(startTime);
            this.StartTime = startTime;
            this.ForecastTime = forecastTime;
            this.EndTime = endTime;
            this.Areas = areas;

        }
        public RainfallInputComputationInformation(DateTime startTime,
                                                   DateTime forecastTime,
                                                   DateTime endTime,
                                                   RainArea[] areas,
                                                   TimeSeriesTrackerChangeSet changeSet)
            : this(startTime, forecastTime, endTime, areas)
        {
            this.ChangeSet = changeSet;
        }

        public DateTime StartTime { get; }
        public DateTime EndTime { get; }
        public DateTime ForecastTime { get; }
        public RainArea[] Areas { get; }
        public bool ComputeNetRain { get; private set; }
        public TimeSeriesTrackerChangeSet ChangeSet { get; }

        /// <summary>
        /// ComputeNetRain starts false, and this method only ever sets it to true.
        /// </summary>
        public void EnableComputeNetRain()
        {
            this.ComputeNetRain = true;
        }
    }
}
