/*
 * Copies the values a user edited in a scenario simulation back into the real-time time series.
 * ExecuteAsync loads the template, rejects an expired scenario, switches queries to real-time
 * data, loads this simulation's change records, and passes each scalar or table-pattern series to
 * ApplyTimeSerie. ApplyTimeSerie merges observed and forecast samples over the changed range. It
 * writes the latest value at or before the rounded current time as a user observation and as the
 * seed of a new forecast, then rewrites later samples as user values. Every write is also queued
 * on one compute dispatcher shared across the whole execution.
 */
using Influx.AspNetCore.Versioning;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Simulation;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.WaterBalance;
using Lordetro.Em2s.Application.TimeSeries;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;

namespace FendaVia.Influx.Scenario.UserScenario
{
    /// <summary>
    /// Represents a user scenario task that copies simulation values to the real-time timeseries.
    /// </summary>
    [SuppressMessage("Build", "SA1118:ParameterMustNotSpanMultipleLines", Justification = "Use parenthesis")]
    public class UserScenarioTaskCopyValuesToRealTime : UserScenarioTask
    {
        /// <summary>
        /// Used by ExecuteAsync to open a data context for each execution; that context is disposed
        /// when the execution ends.
        /// </summary>
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserScenarioTaskCopyValuesToRealTime"/> class.
        /// </summary>
        /// <param name="influxUserSimulation">The simulation using this template task.</param>
        /// <param name="specializedRepositoriesFactory">The repository factory for the module simulation.</param>
        public UserScenarioTaskCopyValuesToRealTime(
            InfluxSimulationUserScenario influxUserSimulation,
            ISpecializedRepositoriesFactory specializedRepositoriesFactory)
            : base(influxUserSimulation, UserScenarioResourceUI.CopyValuesToRealTimeTaskName)
        {
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;
        }

        /// <inheritdoc />
        public override InfluxUserSimulationStatus StatusFlagToApplyOnSuccess => InfluxUserSimulationStatus.UserValuesApplied;

        /// <inheritdoc />
        public override async Task ExecuteAsync(IInfluxTaskExecutionContext context)
        {
            // The null-forgiving operator assumes the template entity exists. The rounded time is
            // the current time rounded to the model time step, and it separates the value reused
            // at the start from the values rewritten after it.
            UserScenarioTemplate template = context.EntityStore.GetEntity<UserScenarioTemplate>(this.TemplateId)!;
            var currentUtcTime = DateTime.UtcNow;
            var roundedUtcTime = DateTimeHelper.Round(currentUtcTime, template.ModelTimeStep);

            // Check that expiration duration is not expired, if it is, throw an exception
            if (this.ForecastTime.Add(template.ExpirationDuration) < currentUtcTime)
            {
                // Expiry is measured from ForecastTime against the unrounded clock. For example, a
                // forecast time of 10:00 with a two-hour expiration throws when run at 12:01.
                throw new InvalidOperationException(UserScenarioResourceUI.SimulationHasExpired);
            }

            using (InfluxAsyncQueryOptions.Capture())
            {
                // Set null simulationId to get real-time values
                InfluxAsyncQueryOptions.SetSimulation(null);
                using ISpecializedRepositoriesDataContext repository = this.specializedRepositoriesFactory.CreateDataContext();

                // Get the list of allowed timeseries for this template and cast them to scalar time series
                IReadOnlyList<TimeSeriesBase> allowedTimeSeries = template.GetTimeSeriesToCopy();

                // Loads every change record for this simulation once, filtering on the client
                // side. ApplyTimeSerie then looks up each series in this list, and a series
                // without a record is left untouched.
                List<InfluxUserSimulationTimeSeriesChanges> allChanges = await repository.InfluxUserSimulationTimeSeriesChanges.AsAsyncEnumerable()
                    .Where(t => t.SimulationId == this.SimulationId)
                    .ToListAsync()
                    .ConfigureAwait(false);

                // One dispatcher collects the compute requests for all series and is disposed when
                // ExecuteAsync returns.
                using var computeDispatcher = context.ComputeDispatcherFactory.Create("User simulation");

                foreach (TimeSeriesBase ts in allowedTimeSeries)
                {
                    // Series of any other type fall through the switch and are not copied.
                    switch (ts)
                    {
                        case ScalarTimeSeries scalarTimeSeries:
                            await this.ApplyTimeSerie(currentUtcTime, roundedUtcTime, allChanges, computeDispatcher, scalarTimeSeries, template.ForecastHorizon, template.ExtendDataWhenApplyingScenario, template.Name).ConfigureAwait(false);
                            break;
                        case ScalarTablePatternTimeSeries scalarTablePatternTimeSeries:
                            await this.ApplyTimeSerie(currentUtcTime, roundedUtcTime, allChanges, computeDispatcher, scalarTablePatternTimeSeries, template.ForecastHorizon, template.ExtendDataWhenApplyingScenario, template.Name).ConfigureAwait(false);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Builds the user values for one series over its recorded change range and writes them
        /// through the series source, queuing a matching compute for each write.
        /// </summary>
        private async Task ApplyTimeSerie<T>(DateTime currentUtcTime, DateTime roundedUtcTime, List<InfluxUserSimulationTimeSeriesChanges> allChanges, IComputeDispatcher computeDispatcher, TimeSeriesBase<T> timeSeries, TimeSpan forecastHorizon, bool extendDataWhenApplyingScenario, string templateName)
        {
            // The source check runs before the change lookup, so a series with a null source
            // throws even when it has no changes.
            if (timeSeries.Source == null)
            {
                throw new InvalidOperationException(UserScenarioResource.TimeSeriesCantBeSaveSourceIsNull.FormatCurrentCulture(timeSeries));
            }

            // SingleOrDefault throws if the list holds more than one record for the same series
            // id.
            InfluxUserSimulationTimeSeriesChanges? changes = allChanges.SingleOrDefault(c => c.TimeSeriesId == timeSeries.Id);

            if (changes != null)
            {
                // SpecifyKind labels the stored times as UTC without shifting their clock value.
                var from = DateTime.SpecifyKind(changes.StartTime, DateTimeKind.Utc);
                var to = DateTime.SpecifyKind(changes.EndTime, DateTimeKind.Utc);
                var intervalQuery = new IntervalTimeSeriesQuery(from, to);
                IReadOnlyList<DataSample<T>> observedValues = await timeSeries.GetDataSamplesAsync(intervalQuery, this.ScenarioContainer).ConfigureAwait(false);
                var query = new TimeSeriesForecastDataIntervalQuery(this.ForecastTime, intervalQuery);
                // Forecast samples come from the forecast issued at this task's ForecastTime,
                // restricted to the same interval as the observed read.
                ForecastDataSamples<T>? forecastValues = await timeSeries.GetForecastDataSamplesAsync(query, this.ScenarioContainer).ConfigureAwait(false);
                var values = new List<DataSample<T>>();

                // The last observed element is taken as the latest one. Forecast samples are added
                // only after it. For example, with hourly observations up to 11:00 and a forecast
                // from 10:00 to 14:00, only 12:00 to 14:00 is appended.
                if (observedValues.Count > 0)
                {
                    values.AddRange(observedValues);

                    if (forecastValues?.DataSamples is { Count: > 0 })
                    {
                        values.AddRange(forecastValues.DataSamples.Where(t => t.Time > observedValues[observedValues.Count - 1].Time));
                    }
                }
                else if (forecastValues?.DataSamples is { Count: > 0 })
                {
                    values.AddRange(forecastValues.DataSamples);
                }

                // Only samples at or before the rounded time compete here; the latest of them
                // becomes the starting value.
                IOrderedEnumerable<DataSample<T>> valuesBeforeAndAtStartTime = values
                    .Where(ds => ds.Time <= roundedUtcTime)
                    .OrderByDescending(ds => ds.Time);

                DataSample<T>? latestPreviousValue = valuesBeforeAndAtStartTime.FirstOrDefault();

                // If the change range begins after the rounded time, no starting observation or
                // forecast is written, but the later samples below are still saved.
                if (latestPreviousValue != null)
                {
                    // A copy of the starting value, moved to the rounded time, marked User and
                    // tagged with the template name.
                    DataSample<T> observed = latestPreviousValue.DuplicateWithTimeStatusAndTag(roundedUtcTime, DataSampleStatus.User, templateName);
                    await timeSeries.Source.SaveDataSampleAsync(observed).ConfigureAwait(false);
                    computeDispatcher.AppendObservedCompute([observed], timeSeries);

                    // Save default forecast to the start of the simulation
                    var forecast = new Forecast(roundedUtcTime);
                    // The new forecast is issued at the rounded time, so it starts exactly where
                    // the copied observation sits.
                    List<ForecastDataSample<T>> forecastSamplesToCreate = this.GenerateForecastSamplesToCreate(roundedUtcTime, forecast, forecastHorizon, forecastValues, latestPreviousValue, extendDataWhenApplyingScenario);
                    await timeSeries.Source.SaveForecastDataSamplesAsync(new ForecastDataSamples<T>(forecast, forecastSamplesToCreate)).ConfigureAwait(false);
                    computeDispatcher.AppendForecastCompute(forecastSamplesToCreate, roundedUtcTime, timeSeries);
                }

                // Update all other values in the source
                values = values.Where(ds => ds.Time > roundedUtcTime).Select(ds => this.GetUpdatedSample(ds, currentUtcTime, templateName, roundedUtcTime)).ToList();
                // Only samples strictly after the rounded time remain here, each stamped with the
                // current time and User status.
                await timeSeries.Source.SaveDataSamplesAsync(values, roundedUtcTime).ConfigureAwait(false);
                computeDispatcher.AppendObservedAndForecastCompute(values, roundedUtcTime, timeSeries);
            }
        }

        /// <summary>
        /// Rebuilds a sample with the given update time and User status, and adds the tag only when
        /// the sample lies at or before forecastTime. ApplyTimeSerie passes only samples later than
        /// that time, so from that caller no tag is added.
        /// </summary>
        private DataSample<T> GetUpdatedSample<T>(DataSample<T> dataSample, DateTime currentUtcTime, string observedTag, DateTime forecastTime)
        {
            var builder = new DataSampleBuilder<T>(dataSample)
                .WithUpdatedTime(currentUtcTime)
                .WithStatus(DataSampleStatus.User);

            if (dataSample.Time <= forecastTime)
            {
                builder = builder.WithTag(observedTag);
            }

            return builder.Build();
        }

        private List<ForecastDataSample<T>> GenerateForecastSamplesToCreate<T>(DateTime roundedUtcTime, Forecast forecast, TimeSpan forecastHorizon, ForecastDataSamples<T>? forecastValues, DataSample<T> latestPreviousValue, bool extendDataWhenApplyingScenario)
        {
            // The first forecast point always repeats the starting value at the forecast's issue
            // time.
            var forecastSamplesToCreate = new List<ForecastDataSample<T>>()
            {
                new ForecastDataSample<T>(forecast, latestPreviousValue.DuplicateWithTimeAndStatus(roundedUtcTime, DataSampleStatus.User)),
            };

            // Extension adds a second point at the rounded time plus the horizon. With 12:00 and a
            // 48-hour horizon, that point falls at 12:00 two days later.
            if (extendDataWhenApplyingScenario)
            {
                if (forecastValues == null || forecastValues.DataSamples.Count == 0)
                {
                    // With no forecast samples to draw from, the starting value is carried flat to
                    // the horizon.
                    forecastSamplesToCreate.Add(
                        new ForecastDataSample<T>(forecast, latestPreviousValue.DuplicateWithTimeAndStatus(roundedUtcTime.Add(forecastHorizon), DataSampleStatus.User)));
                }
                else
                {
                    // The else branch guarantees at least one sample, so the null-forgiving
                    // operator holds. The value of the latest-timed forecast sample is moved to
                    // the horizon.
                    DataSample<T> forecastValueForTheLastTimeStep = forecastValues.DataSamples
                        .OrderByDescending(ds => ds.Time)
                        .FirstOrDefault()!;

                    forecastSamplesToCreate.Add(
                        new ForecastDataSample<T>(forecast, forecastValueForTheLastTimeStep.DuplicateWithTimeAndStatus(roundedUtcTime.Add(forecastHorizon), DataSampleStatus.User)));
                }
            }

            // Without extension, the list holds only the single starting point.
            return forecastSamplesToCreate;
        }
    }
}
