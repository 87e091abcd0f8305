/*
 * Runs one rainfall model configuration, either as a scheduled or user-started task through
 * Execute, or once per step of an offline simulation through ExecuteOffline. Both paths reach
 * ExecuteTimeStep. It first builds the time window and the list of linked rain areas, then creates
 * and saves an execution record. Next it calls the rainfall computation service, and finally
 * writes input, raw rain and net rain samples to the areas' time series through one compute
 * dispatcher. Success or the error text is recorded on the execution record afterwards. The
 * configuration and the model taken from its Parent are set once in the constructor and are only
 * read after that.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Em2s;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using FendaVia.Influx;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Entities.Models;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Execution.TasksManagement;
using FendaVia.Influx.OfflineSimulation;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.Rainfall.Execution;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.MultiScenario.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using Lordetro.Em2s.Application.TimeSeries;

namespace FendaVia.Influx.Scenario.MultiScenario.Rainfall.Execution
{
    public class RainfallModelTask : ITaskWithUserOptions, IOfflineSimulationTask, ITaskWithRunConfiguration
    {
        private readonly RainfallModel rainfallModel;
        private readonly RainfallExecutionConfiguration rainfallExecutionConfiguration;

        public RainfallModelTask(RainfallExecutionConfiguration rainfallExecutionConfiguration)
        {
            this.rainfallExecutionConfiguration = rainfallExecutionConfiguration;
            // The configuration's Parent must be a RainfallModel; any other parent makes this cast
            // throw when the task is constructed.
            rainfallModel = (RainfallModel)rainfallExecutionConfiguration.Parent;
        }

        public RunConfigurationBase RunConfiguration => rainfallExecutionConfiguration;

        public void Execute(IInfluxTaskExecutionContext context)
        {
            // The lambda ignores the argument the helper passes it and runs ExecuteTask with the
            // same outer context.
            TaskExecutionHelper.ExecuteModelAndSaveExecutionAndFaultTimeSeries(rainfallModel, context, _ => ExecuteTask(context));
        }

        public void ExecuteOffline(IOfflineSimulationExecutionContext context)
        {
            // Only the startup step of an offline run clears history. It uses the largest UTC
            // value as the cutoff and keys the deletion on the configuration. PurgeHistory instead
            // uses a retention window and keys on the model.
            if (context.IsStartupTask)
            {
                context.ModelExecutionRepository.DeleteHistory<RainfallModelExecution>(DateTimeHelper.UtcMaxValueInSeconds, rainfallExecutionConfiguration);
            }

            // Offline runs skip PurgeHistory and the timeout race in ExecuteTask and run the time
            // step directly on the calling thread.
            ExecuteTimeStep(context);
        }

        public TaskUserParameters GetUserRunDefaultOptions()
        {
            // The default user window covers the hour before now, with both ends passed through
            // RoundDate on a five minute step.
            return new RainfallUserRunUserParameters
            {
                StartTime = DateTimeHelper.UtcNowInSeconds.AddHours(-1).RoundDate(TimeSpan.FromMinutes(5)),
                EndTime = DateTimeHelper.UtcNowInSeconds.RoundDate(TimeSpan.FromMinutes(5))
            };
        }

        private static void SaveAndComputeSamples<T>(IComputeDispatcher dispatcher, DataSample<T>[] samples, TimeSeriesBase<T> timeseries)
        {
            // A null series means the area has no target for this result, so its samples are
            // dropped without error.
            if (timeseries == null)
            {
                return;
            }

            // Observed samples are saved and queued for computation as one batch before any
            // forecast batch is handled.
            var observedSamples = samples.Where(sample => !sample.IsForecast()).ToReadOnlyCollection();
            timeseries.SaveDataSamples(observedSamples);

            dispatcher.AppendObservedCompute(observedSamples, timeseries);

            // Forecast samples are regrouped by their forecast time, so each forecast issue
            // becomes its own batch. For example, samples issued at 06:00 and at 07:00 give two
            // dictionary entries and two saves. A sample flagged as forecast that does not
            // implement IForecastDataSample makes the cast throw.
            var forecastSamples = samples
                .Where(sample => sample.IsForecast())
                .Select(sample => new ForecastDataSample<T>(new Forecast(((IForecastDataSample)sample).Forecast.Time), sample))
                .GroupBy(sample => sample.Forecast.Time)
                .ToDictionary(s => s.Key, a => a.ToReadOnlyCollection());
            foreach (var time in forecastSamples.Keys)
            {
                var forecasts = forecastSamples[time];
                // Blocking on the async save keeps batches saved in key order and lets a failed
                // save throw here, before its compute is appended.
                timeseries.SaveForecastDataSamplesAsync(new ForecastDataSamples<T>(new Forecast(time), forecasts)).GetAwaiter().GetResult();
                dispatcher.AppendForecastCompute(forecasts, time, timeseries);
            }
        }

        private void ExecuteTask(IInfluxTaskExecutionContext executionContext)
        {
            // History is purged before the step starts, so a failure in the purge stops the whole
            // run.
            PurgeHistory(executionContext);

            var tasks = new List<Task>();

            // The time step runs on a separate task, so the calling thread can wait on it together
            // with the timeout delay below.
            tasks.Add(Task.Factory.StartNew(() => ExecuteTimeStep(executionContext)));

            // Only runs without user parameters race against the configured timeout; a user run
            // waits for the time step alone.
            if (executionContext.Parameters == null)
            {
                using var tokenSource = new System.Threading.CancellationTokenSource();
                tokenSource.CancelAfter(rainfallExecutionConfiguration.Timeout);

                tasks.Add(Task.Delay(rainfallExecutionConfiguration.Timeout, executionContext.CancellationToken));
            }

            // WhenAny returns the first task to finish, and the inner GetResult rethrows that
            // task's exception. A failing time step therefore surfaces here. When the delay
            // finishes first, the method returns while the time step task may still be running. If
            // the context's token is cancelled first, the delay raises a cancellation exception
            // instead.
            Task.WhenAny(tasks).GetAwaiter().GetResult().GetAwaiter().GetResult();
        }

        private void ExecuteTimeStep(IInfluxTaskExecutionContext executionContext)
        {
            // The variable is declared outside the try block so the catch can tell whether an
            // execution record was already created.
            RainfallExecutionStartInfo executionStartInfo = null;

            try
            {
                executionStartInfo = InitializeStartInformation(executionContext);

                // Progress goes from 10 before computing to 90 before saving; the window endpoints
                // fill the resource message.
                executionContext.Progress.ReportProgress(10, StringHelper.FormatInvariantCulture(RainfallResources.ComputingRainfall, executionStartInfo.ComputationInformation.StartTime, executionStartInfo.ComputationInformation.EndTime));

                RainfallComputationItems[] results = Run(executionContext, executionStartInfo);

                executionContext.Progress.ReportProgress(90, RainfallResources.SavingRainfallResult);

                SaveResults(executionContext, executionStartInfo, results);

                executionStartInfo.ModelExecution.ExecutionEnd(true);
                executionContext.ModelExecutionRepository.Save(executionStartInfo.ModelExecution);
            }
            catch (Exception e)
            {
                // An error raised before the execution record exists leaves nothing to update. It
                // is still rethrown below.
                if (executionStartInfo?.ModelExecution != null)
                {
                    executionStartInfo.ModelExecution.Errors = e.ToString();
                    executionStartInfo.ModelExecution.ExecutionEnd(false);

                    executionContext.ModelExecutionRepository.Save(executionStartInfo.ModelExecution);
                }

                throw;
            }
        }

        private void SaveResults(IInfluxTaskExecutionContext context, RainfallExecutionStartInfo startInformation, RainfallComputationItems[] results)
        {
            // This sequence is lazy, so every enumeration builds new wrappers. PersistInputResult
            // enumerates it once per configured input, and the net rain filter enumerates it
            // again.
            var areaWithRainSettings = startInformation.ComputationInformation.Areas.Select(area => new AreaWithRainSettings(area));
            // One dispatcher, named after the configuration, collects computes from all three save
            // stages and is disposed once they finish.
            using (var dispatcher = context.ComputeDispatcherFactory.Create($"Rainfall - {rainfallExecutionConfiguration.Name}"))
            {
                if (rainfallModel.PersistInputResult)
                {
                    PersistInputResult(context, results, areaWithRainSettings, dispatcher);
                }

                SaveRawRain(context, startInformation.ComputationInformation.Areas, results, dispatcher);

                var areasWithNetRain = areaWithRainSettings.Where(area => area.ShouldSaveNetRain()).Select(a => a.Area);
                SaveNetRain(context, results, dispatcher, areasWithNetRain);
            }
        }

        private void PersistInputResult(IInfluxTaskExecutionContext context, RainfallComputationItems[] results, IEnumerable<AreaWithRainSettings> areaWithRainSettings, IComputeDispatcher dispatcher)
        {
            foreach (var rainInput in rainfallExecutionConfiguration.Inputs)
            {
                // Results are matched to inputs by name. SingleOrDefault throws if two results
                // share a name, and an input with no result is skipped.
                var inputResults = results.SingleOrDefault(r => r.Name == rainInput.RainfallInput.Name);
                if (inputResults == null)
                {
                    continue;
                }

                foreach (var areaWithRainSetting in areaWithRainSettings)
                {
                    context.CancellationToken.ThrowIfCancellationRequested();

                    // A collection saved as a table gets one table series per input. Its tag joins
                    // area id, model id and input name; for example area 12, model 3 and input
                    // Radar give "12_3_Radar".
                    if (areaWithRainSetting.IsSavedAsTableTimeseries)
                    {
                        var tag = StringHelper.FormatInvariantCulture("{0}_{1}_{2}", areaWithRainSetting.Area.Id, rainfallModel.Id, inputResults.Name);
                        SaveAsTableTimeseries(tag, context, inputResults, dispatcher, areaWithRainSetting.Area);
                    }
                    else
                    {
                        // A parent table already holds this area's rows, because
                        // SaveAsTableTimeseries includes every descendant, so a separate scalar
                        // save is skipped.
                        if (areaWithRainSetting.Area.IsParentSavedAsTableTimeseries(context.EntityStore))
                        {
                            continue;
                        }

                        // Input series are looked up by the input's name on the area's
                        // RainSetting; a missing setting or series gives null and the save is
                        // skipped.
                        ScalarTimeSeries timeSeries = areaWithRainSetting.GetAttachedScalarTimeSeries(rainInput.RainfallInput.Name);
                        SaveAndComputeSamples(dispatcher, inputResults.GetSamples(areaWithRainSetting.Area.Id), timeSeries);
                    }
                }
            }
        }

        private void SaveAsTableTimeseries(string tag, IInfluxTaskExecutionContext context, RainfallComputationItems inputResults, IComputeDispatcher dispatcher, RainArea area)
        {
            // An area without a mapping for this tag is left unsaved.
            AttachedEntityMapping<KeyValueTableTimeSeries> mapping = area.GetAttachedEntity<AttachedEntityMapping<KeyValueTableTimeSeries>>(tag);
            if (mapping?.Entity == null)
            {
                return;
            }

            KeyValueTableTimeSeries timeSeries = mapping.Entity;
            // The table covers the area and all its descendants, with one row per area.
            var areas = new List<RainArea>() { area };
            areas.AddRange(context.EntityStore.FindDescendant<RainArea>(area));

            var samples = new List<DataSample<TableField>>();
            var columns = new List<TableTimeSeriesColumn>()
            {
                new TableTimeSeriesColumn("Key", TableTimeSeriesColumnDataType.String),
                new TableTimeSeriesColumn("Value", TableTimeSeriesColumnDataType.Double)
            };

            // Each result time becomes one table sample, even when no area at that time has a
            // usable value. In that case the table for that time has no rows.
            foreach (DateTime execTime in inputResults.GetTimes(areas))
            {
                IEnumerable<AreaSample> execSamples = inputResults.GetSamples(execTime, areas);

                var field = new TableField(columns.ToArray());

                // Invalid or missing values are left out as rows. For example, area 5 with 1.2 and
                // descendant 7 missing at 10:00 give the single row ("5", 1.2).
                foreach (AreaSample execSample in execSamples.Where(execSample => DataSampleHelper.IsValidAndNotMissing(execSample.Sample)))
                {
                    field.AddRow(new object[] { execSample.Id.ToString(), execSample.Sample.Value });
                }

                samples.Add(DataSampleHelper.CreateRaw(execTime, field));
            }

            SaveAndComputeSamples(dispatcher, samples.ToArray(), timeSeries);
        }

        private void SaveNetRain(IInfluxTaskExecutionContext context, RainfallComputationItems[] results, IComputeDispatcher dispatcher, IEnumerable<RainArea> areaWithNetRain)
        {
            // The net rain result is found by its fixed name "NetRain"; if the computation
            // produced none, nothing is saved.
            var result = results.SingleOrDefault(r => r.Name == "NetRain");
            if (result == null)
            {
                return;
            }

            // These areas were already filtered by ShouldSaveNetRain, which is true only for a
            // Catchment whose NetRainSetting is enabled.
            foreach (RainArea rainArea in areaWithNetRain)
            {
                // If saved as table timeseries do not save single attached properties
                var areaAsCatchmentCollection = (rainArea as ModellingCatchmentCollection);
                // Net rain has no table form here, so collections saved as tables get no net rain
                // at all. Unlike raw rain, areas under such a parent are not skipped.
                if (areaAsCatchmentCollection != null && areaAsCatchmentCollection.IsSavedAsTableTimeseries())
                {
                    continue;
                }

                context.CancellationToken.ThrowIfCancellationRequested();
                ScalarTimeSeries timeSeries = rainArea.GetAttachedScalarTimeSeries("NetRain");

                SaveAndComputeSamples(dispatcher, result.GetSamples(rainArea.Id), timeSeries);
            }
        }

        private void SaveRawRain(IInfluxTaskExecutionContext context, RainArea[] areas, RainfallComputationItems[] results, IComputeDispatcher dispatcher)
        {
            // The raw rain result is found by its fixed name "Raw Rain" and written for every
            // linked area, not only those with net rain.
            var result = results.SingleOrDefault(r => r.Name == "Raw Rain");
            if (result == null)
            {
                return;
            }

            foreach (RainArea rainArea in areas)
            {
                context.CancellationToken.ThrowIfCancellationRequested();

                var modellingCatchmentCollection = rainArea as ModellingCatchmentCollection;
                if (modellingCatchmentCollection != null && modellingCatchmentCollection.IsSavedAsTableTimeseries())
                {
                    // Raw rain tables use the literal tag "Raw Rain", while input tables use the
                    // composite id tag.
                    SaveAsTableTimeseries("Raw Rain", context, result, dispatcher, rainArea);
                    continue;
                }

                // Descendants of a table collection are skipped because the collection's table
                // already carries their rows.
                if (rainArea.IsParentSavedAsTableTimeseries(context.EntityStore))
                {
                    continue;
                }

                var timeSeries = rainArea.GetRawRainTimeSeries();
                SaveAndComputeSamples(dispatcher, result.GetSamples(rainArea.Id), timeSeries);
            }
        }

        private RainfallComputationItems[] Run(IInfluxTaskExecutionContext executionContext, RainfallExecutionStartInfo startInfo)
        {
            // Inputs keep their configuration order in the computation context.
            var inputs = rainfallExecutionConfiguration.Inputs.Select(input => input.RainfallInput).ToArray();

            var conditions = new RainfallConditions();

            foreach (var input in rainfallExecutionConfiguration.Inputs)
            {
                // Conditions are keyed by input name; with TryAdd, the first condition wins if two
                // inputs share a name.
                conditions.TryAdd(input.RainfallInput.Name, input.Condition);
            }

            var computationService = executionContext.ServiceProvider.GetService<IRainfallComputationService>();
            // The token passed here lets the computation stop on the same cancellation as the rest
            // of the task.
            var computeContext = new RainfallComputationContext(executionContext.CancellationToken)
            {
                StartTime = startInfo.ComputationInformation.StartTime,
                EndTime = startInfo.ComputationInformation.EndTime,
                RainAreas = startInfo.ComputationInformation.Areas,
                RainInputs = inputs,
                RainConditions = conditions,
                MaxForecast = rainfallExecutionConfiguration.RawRainForecast,
                ComputeForecast = false,
                ComputeNetRain = startInfo.ComputationInformation.ComputeNetRain,
                Progress = executionContext.Progress,
                StepResult = rainfallModel.ResultStep,
                ComputationStep = rainfallModel.ComputeStep,
                ExportFolder = startInfo.ModelExecution.RunDirectory
            };

            return computationService.ComputeRainfall(computeContext);
        }

        private RainfallExecutionStartInfo InitializeStartInformation(IInfluxTaskExecutionContext executionContext)
        {
            RainfallInputComputationInformation rainfallInputComputationInformation = BuildComputeInformation(executionContext);

            // The execution record is saved before the run directory is created, so a failure
            // after this point can still be written onto it.
            RainfallModelExecution modelExecution = CreateAndSaveModelExecution(executionContext, rainfallInputComputationInformation);

            PathHelper.CreateDirectoriesIfNotExists(modelExecution.RunDirectory);

            return new RainfallExecutionStartInfo(rainfallInputComputationInformation, modelExecution);
        }

        private RainfallModelExecution CreateAndSaveModelExecution(IInfluxTaskExecutionContext executionContext, RainfallInputComputationInformation rainfallInputComputationInformation)
        {
            RainfallModelExecution modelExecution = executionContext.ModelExecutionRepository.CreateNewModelExecution<RainfallModelExecution>(rainfallModel, rainfallExecutionConfiguration.Name, rainfallInputComputationInformation.ForecastTime);
            modelExecution.ForecastTime = rainfallInputComputationInformation.ForecastTime;
            // Hindcast and Forecast are spans around the forecast time. For example, start 08:00,
            // forecast 10:00 and end 10:00 give a two hour hindcast and a zero forecast. Scheduled
            // runs always set end equal to forecast time, so their Forecast is always zero.
            modelExecution.Hindcast = rainfallInputComputationInformation.ForecastTime - rainfallInputComputationInformation.StartTime;
            modelExecution.Forecast = rainfallInputComputationInformation.EndTime - rainfallInputComputationInformation.ForecastTime;

            executionContext.ModelExecutionRepository.Save(modelExecution);

            return modelExecution;
        }

        private RainfallInputComputationInformation BuildComputeInformation(IInfluxTaskExecutionContext executionContext)
        {
            // The forecast time is the context's current time rounded to the scheduler period.
            DateTime timeOfForecast = executionContext.CurrentTime.Round(rainfallExecutionConfiguration.InfluxScheduler.Period.TimeSpan);
            // Only areas whose RainSetting links them to this model are computed; areas without a
            // RainSetting are excluded.
            RainArea[] rainAreas = executionContext.EntityStore.GetEntities<RainArea>().Where(rainArea => rainArea.GetAttachedProperty<RainSetting>()?.IsLinkedWithRainfallModel(rainfallModel) ?? false).ToArray();

            executionContext.CancellationToken.ThrowIfCancellationRequested();

            RainfallInputComputationInformation result = null;
            // Parameters of any type other than RainfallUserRunUserParameters fall through to the
            // scheduled branch.
            if (executionContext.Parameters != null && executionContext.Parameters is RainfallUserRunUserParameters p)
            {
                TimeSpan period = rainfallExecutionConfiguration.InfluxScheduler.Period.TimeSpan;
                // The forecast time is clamped into the user window. For example, a window of
                // 06:00 to 09:00 and a current rounded time of 10:00 give 09:00. The clamp uses
                // the unrounded user times, while the start and end passed on are rounded and
                // truncated.
                DateTime forecastTime = timeOfForecast.Min(p.EndTime);
                forecastTime = forecastTime.Max(p.StartTime);
                result = new RainfallInputComputationInformation(p.StartTime.Round(period).TruncateMillisecond(), forecastTime, p.EndTime.Round(period).TruncateMillisecond(), rainAreas);
            }
            else
            {
                result = new RainfallInputComputationInformation(GetCorrectedStartTime(timeOfForecast, executionContext.ModelExecutionRepository), timeOfForecast, timeOfForecast, rainAreas);
            }

            // Net rain is computed when at least one linked Catchment has an enabled
            // NetRainSetting.
            if (rainAreas.OfType<Catchment>()
                .Any(catchment => catchment.GetAttachedProperty<NetRainSetting>()?.Enable ?? false))
            {
                result.EnableComputeNetRain();
            }

            return result;
        }

        private DateTime GetCorrectedStartTime(DateTime timeOfForecast, IModelExecutionRepository executionRepository)
        {
            // Without earlier runs, the window starts one spin-up duration before the forecast
            // time.
            DateTime correctedStartTime = timeOfForecast.Add(-rainfallExecutionConfiguration.SpinupDuration);
            
            var modelExecutionCriteria = new ModelExecutionCriteria(rainfallModel, correctedStartTime, timeOfForecast, true);
            // When runs of this model fall between that start and the forecast time, the latest by
            // forecast time sets the start: its forecast time minus Hindcast. For example,
            // forecast 12:00, spin-up 24 hours, hindcast 3 hours and a previous run at 11:00 give
            // a start of 08:00. With no earlier run, the start is 12:00 the day before.
            RainfallModelExecution lastValidExecution = executionRepository.GetModelExecution<RainfallModelExecution>(modelExecutionCriteria).OrderBy(m => m.ForecastTime).LastOrDefault();
            if (lastValidExecution != null)
            {
                correctedStartTime = lastValidExecution.ForecastTime.Add(-rainfallExecutionConfiguration.Hindcast);
            }

            return correctedStartTime;
        }

        private void PurgeHistory(IInfluxTaskExecutionContext context)
        {
            context.CancellationToken.ThrowIfCancellationRequested();

            // The cutoff uses the wall clock rather than the context's current time and is keyed
            // on the model.
            DateTime purgeTime = DateTime.UtcNow - rainfallExecutionConfiguration.RunHistoryToKeep;
            context.ModelExecutionRepository.DeleteHistory<RainfallModelExecution>(purgeTime, rainfallModel);
        }

        /// <summary>
        /// Caches an area's rain settings and its table flag at construction, so later reads do not
        /// go back to the area's attached properties.
        /// </summary>
        private class AreaWithRainSettings
        {
            public AreaWithRainSettings(RainArea area)
            {
                RainSetting = area.GetAttachedProperty<RainSetting>();
                var c = (area as Catchment);
                // Only a Catchment can carry a net rain setting; for other areas the setting stays
                // null.
                NetRainSetting = c != null ? c.GetAttachedProperty<NetRainSetting>() : null;

                var asCollection = (area as ModellingCatchmentCollection);
                IsSavedAsTableTimeseries = asCollection != null && asCollection.IsSavedAsTableTimeseries();

                Area = area;
            }

            public RainArea Area { get; }

            public bool IsSavedAsTableTimeseries { get; }

            private RainSetting RainSetting { get; }

            private NetRainSetting NetRainSetting { get; }

            public ScalarTimeSeries GetAttachedScalarTimeSeries(string name)
            {
                // Returns null when the area has no RainSetting, which the save step treats as
                // nothing to write.
                return RainSetting?.GetAttachedScalarTimeSeries(Area, name);
            }

            public bool ShouldSaveNetRain()
            {
                return NetRainSetting?.Enable ?? false;
            }
        }
    }
}
