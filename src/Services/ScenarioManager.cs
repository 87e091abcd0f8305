/*
 * Manages the lifecycle of user scenarios, presets and multi-scenarios. Creation writes a row
 * through the user scenario repository and wraps it in an InfluxSimulationUserScenario. That
 * object is registered with the simulation manager, and the method then sets up the worksite data
 * container and time series tracker entries. Long-running work such as initialization, compute,
 * preset application and copying to real time is queued on the scenario task manager, so the
 * public methods return before that work is done. Start rebuilds the in-memory simulations from
 * the database when the service starts. The read methods combine store entities, permission checks
 * and column definitions into response and detail models.
 */
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.Services.Models;
using FendaVia.Influx.Scenario.UserScenario;
using Lordetro.Em2s.Application.Authorization;
using FendaVia.Em2s;
using FendaVia.Em2s.Hierarchies;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Em2s.TimeSeries.ForecastData;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using FendaVia.Influx.Execution;
using FendaVia.Influx.Em2sExtensions.TimeSeries;
using FendaVia.Influx.Security;
using FendaVia.Influx.Security.Permissions;
using FendaVia.Influx.SpecializedRepositories;
using FendaVia.Influx.Scenario.Repositories;
using System;
using Microsoft.EntityFrameworkCore;
using System.Collections.Immutable;
using FendaVia.Influx.EquipmentConstraint;
using System.Threading;

namespace FendaVia.Influx.Scenario.Services
{
    /// <summary>
    /// Holds no per-call state of its own apart from the shared comparer. Every simulation lookup
    /// goes through the simulation manager, and entity lookups go through the execution entity
    /// store, so both must already be populated for the lookups to succeed.
    /// </summary>
    public class ScenarioManager : IScenarioManager, IService
    {
        private readonly IInfluxSimulationManager influxSimulationManager;
        private readonly IExecutionEntityStore store;

        /// <summary>
        /// Makes Except and Intersect in ApplyPresetOnUserScenarioAsync match series by Id rather
        /// than by reference. Without it, series from the preset template and from the user
        /// template would never compare equal, because they come from different template objects.
        /// </summary>
        private readonly IEqualityComparer<TimeSeriesBase> idBasedTimeSeriesBaseComparer =
            new TimeSeriesBaseIdentityComparer();

        private readonly IAuthorizationChecker authorizationChecker;
        private readonly IScenarioTaskManager taskManager;
        private readonly ITimeSeriesDataContainerManager timeSeriesDataContainerManager;
        private readonly ISpecializedRepositoriesFactory specializedRepositoriesFactory;
        private readonly IEquipmentConstraintManager equipmentConstraintManager;
        private readonly IHierarchyService hierarchyService;
        private readonly IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager;
        private readonly IUserScenarioRepository userScenarioRepository;
        private readonly ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository;
        private readonly ITimeSeriesTrackerManager timeSeriesTrackerManager;

        /// <summary>
        /// Only stores the injected dependencies and does no validation, so a missing dependency
        /// surfaces later, at the first call that uses it.
        /// </summary>
        public ScenarioManager(IInfluxSimulationManager influxSimulationManager,
            IExecutionEntityStore store,
            IScenarioTaskManager taskManager,
            ITimeSeriesDataContainerManager timeSeriesDataContainerManager,
            ISpecializedRepositoriesFactory specializedRepositoriesFactory,
            IEquipmentConstraintManager equipmentConstraintManager,
            IAuthorizationChecker authorizationChecker,
            IHierarchyService hierarchyService,
            IUserScenarioRepository userScenarioRepository,
            IScenarioTimeSeriesAssociatedManager scenarioTimeSeriesAssociatedManager,
            ITimeSeriesByDataContainerRepository timeSeriesByDataContainerRepository,
            ITimeSeriesTrackerManager timeSeriesTrackerManager)
        {
            this.authorizationChecker = authorizationChecker;
            this.influxSimulationManager = influxSimulationManager;
            this.store = store;
            this.taskManager = taskManager;
            this.timeSeriesDataContainerManager = timeSeriesDataContainerManager;
            this.specializedRepositoriesFactory = specializedRepositoriesFactory;
            this.equipmentConstraintManager = equipmentConstraintManager;
            this.hierarchyService = hierarchyService;
            this.userScenarioRepository = userScenarioRepository;
            this.scenarioTimeSeriesAssociatedManager = scenarioTimeSeriesAssociatedManager;
            this.timeSeriesByDataContainerRepository = timeSeriesByDataContainerRepository;
            this.timeSeriesTrackerManager = timeSeriesTrackerManager;
        }

        #region IService
        /// <summary>
        /// Reloads every InfluxUserSimulation row, deleted ones included, together with its logs
        /// and its Simulation navigation. The Simulation include is required because
        /// ConvertToInfluxSimulationUserScenario reads simulation.Simulation.Name.
        /// </summary>
        public void Start()
        {
            // The data context is disposed when Start returns, and the query runs lazily as the
            // foreach enumerates it inside that scope.
            using var context = CreateRepository();

            foreach (var simulation in context.InfluxUserSimulation
                                                .Include(x => x.InfluxUserSimulationLogs)
                                                .Include(s => s.Simulation))
            {
                // Rows whose template is no longer in the store convert to null and are skipped,
                // so they never reach the simulation manager.
                var influxSimulationUserScenario = ConvertToInfluxSimulationUserScenario(simulation);
                if (influxSimulationUserScenario is null)
                    continue;

                // Deleted simulations are still registered with the simulation manager, but only
                // rows that are not deleted get their tracker entries extended below.
                influxSimulationManager.AddSimulation(influxSimulationUserScenario);
                if (!simulation.Deleted)
                {
                    ExtendTrackerForScenario(influxSimulationUserScenario);
                }
            }
        }

        public void Stop()
        {
        }
        #endregion

        /// <summary>
        /// Returns as soon as the simulation is created and its initialization task is queued.
        /// Initialization itself runs later in the task manager, and a null result means the
        /// repository refused the creation.
        /// </summary>
        public async Task<InfluxSimulationUserScenario> CreateAndInitializeUserScenarioAsync(UserScenarioInfo userScenario,
            CancellationToken cancellationToken = default)
        {
            var userSimulation = await CreateUserScenarioAsync(userScenario);
            if (userSimulation is null)
                return null;

            // Set on the returned object before the task is queued, because the initialization
            // task is constructed with this same instance.
            userSimulation.SimulationIdToCopy = userScenario.SimulationIdToCopy;

            taskManager.AddTask(new UserScenarioTaskInitialization(influxSimulationManager, userSimulation));

            return userSimulation;
        }

        /// <summary>
        /// The user simulation is taken from the ambient InfluxAsyncQueryOptions.SimulationId, not
        /// from the request, so a current simulation context must be set. The preset id comes from
        /// the request, and both ids must resolve to user scenarios.
        /// </summary>
        public async Task<AppliedPresetResponse> ApplyPresetOnUserScenarioAsync(ApplyPresetRequest applyPresetRequest,
            CancellationToken cancellationToken = default)
        {
            var presetSimulation = influxSimulationManager.GetSimulation(applyPresetRequest.PresetSimulationId) as InfluxSimulationUserScenario;
            var userSimulation = influxSimulationManager.GetSimulation(InfluxAsyncQueryOptions.SimulationId!.Value) as InfluxSimulationUserScenario;
            var userScenarioTemplatePreset = store.GetEntity<UserScenarioTemplate>(presetSimulation!.Template.Id);
            var userScenarioTemplateUserSimulation = store.GetEntity<UserScenarioTemplate>(userSimulation!.Template.Id);

            // Edit form ids that do not exist in the user template are ignored by
            // GetSeriesForEditForms.
            var editFormsToCopyIdsArray = applyPresetRequest.FormsToApply.ToArray();
            var templateSeriesToCopy = userScenarioTemplatePreset.GetTimeSeriesToCopy();
            var userScenarioSeriesForEditForms  = GetSeriesForEditForms(userScenarioTemplateUserSimulation, editFormsToCopyIdsArray);

            // Example: the chosen forms hold series with ids {1,2,3} and the preset template
            // copies {2,3,4}. That gives nonCopiedTimeSeries {1} and timeSeriesToCopy {2,3}. Both
            // operators yield distinct elements, so a series that appears in two forms is counted
            // once.
            var nonCopiedTimeSeries = userScenarioSeriesForEditForms.Except(templateSeriesToCopy, idBasedTimeSeriesBaseComparer).ToList();
            var timeSeriesToCopy = userScenarioSeriesForEditForms.Intersect(templateSeriesToCopy, idBasedTimeSeriesBaseComparer).ToList();

            // SeriesToClean holds every series of the chosen forms, including the ones the preset
            // cannot supply, while SeriesToApplyOn holds only the overlap. Both templates'
            // horizons and both simulation times are passed along so the task can align the
            // preset's time range with the user scenario's.
            var applyPresetContext = new ApplyPresetContext
            {
                PresetId = presetSimulation.Id,
                UserSimulationId = userSimulation.Id,
                PresetSimulationTime = presetSimulation.SimulationTime,
                PresetTemplateHindcastHorizon = userScenarioTemplatePreset.HindcastHorizon,
                PresetTemplateForecastHorizon = userScenarioTemplatePreset.ForecastHorizon,
                UserScenarioTemplateHindcastHorizon = userScenarioTemplateUserSimulation.HindcastHorizon,
                UserScenarioTemplateForecastHorizon = userScenarioTemplateUserSimulation.ForecastHorizon,
                SeriesToApplyOn = timeSeriesToCopy,
                SeriesToClean = userScenarioSeriesForEditForms,
                UserScenarioSimulationTime = userSimulation.SimulationTime,
                PresetCopyStartTime = applyPresetRequest.StartCopyTime
            };
            // The copy happens asynchronously in the task manager; the response only reports what
            // will not be copied.
            taskManager.AddTask(new ApplyPresetOnScenarioTask(applyPresetContext, userSimulation));

            // The caller gets the full names of series from the chosen forms that the preset does
            // not copy.
            return new AppliedPresetResponse
            {
                NonCopiedTimeSeries = nonCopiedTimeSeries.Select(serie => serie.GetInfluxFullName()).ToArray()
            };
        }

        /// <summary>
        /// Create a simulation for a user scenario.
        /// This simulation must be Initialized via <see cref="UserScenarioTaskInitialization"/>
        /// </summary>
        /// <param name="userScenario">The user scenario.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>in order to cancel the task if needed.</param>
        /// <returns>The task containing the <see cref="InfluxSimulationUserScenario"/> built from the <paramref name="userScenario"/> provided.</returns>
        public async Task<InfluxSimulationUserScenario> CreateUserScenarioAsync(UserScenarioInfo userScenario,
            CancellationToken cancellationToken = default)
        {
            // User scenarios are always created editable; presets are created through
            // CreateNewPresetAsync with ReadOnly set to true. GetUserScenariosAsync filters on
            // ReadOnly to keep the two apart.
            userScenario.ReadOnly = false;
            // When the repository returns null, nothing is registered, no container is created and
            // the method returns null.
            var simulation = await userScenarioRepository.CreateUserScenarioAsync(userScenario).ConfigureAwait(false);
            if (simulation is null)
            {
                return null;
            }

            var influxSimulationUserScenario = ConvertToInfluxSimulationUserScenario(simulation);
            influxSimulationManager.AddSimulation(influxSimulationUserScenario);

            // Creates the worksite data container over the rounded time window of the template;
            // see CreateWorksiteDataContainer.
            CreateWorksiteDataContainer(influxSimulationUserScenario.Id, userScenario);

            // Registers the ids of the template's initialization and compute models with the
            // tracker for this new simulation.
            ExtendTracker(influxSimulationUserScenario.Id, influxSimulationUserScenario.Template);

            return influxSimulationUserScenario;
        }

        /// <summary>
        /// The preset name must not match any simulation already known to the simulation manager.
        /// The source simulation must be a user scenario. The new row copies the source's template
        /// and uses its SimulationTime as the forecast time, and the series data is filled in later
        /// by PresetTaskInitialization.
        /// </summary>
        public async Task<InfluxSimulationUserScenario> CreateNewPresetAsync(
            Preset preset,
            CancellationToken cancellationToken = default)
        {
            preset.IsNotNull();
            
            var userSimulation = influxSimulationManager.GetSimulationByName(preset.Name) as InfluxSimulationUserScenario;
            if (userSimulation is not null)
            {
                // The uniqueness check compares against names of simulations already loaded in
                // memory, not against the database.
                throw new InvalidOperationException((string)LocalizableString.FromFormatCurrentCulture(UserScenarioResource.ErrorMessageShouldBeUnique, new object[] { preset.Name }));
            }

            userSimulation = influxSimulationManager.GetSimulation(preset.TemplatedSimulationId) as InfluxSimulationUserScenario;
            if (userSimulation is null)
            {
                throw new InvalidOperationException((string)LocalizableString.FromFormatCurrentCulture(UserScenarioResource.ErrorSimulationDoesntExists, new object[] { preset.TemplatedSimulationId }));
            }

            // Cancellation is only honoured up to this point; once the repository write starts,
            // the preset is created and registered.
            cancellationToken.ThrowIfCancellationRequested();

            var simulation = await userScenarioRepository.CreateUserScenarioAsync(new UserScenarioInfo
            {
                Description = string.Empty,
                Name = preset.Name,
                ForecastTime = userSimulation.SimulationTime,
                TemplateId = userSimulation.Template.Id,
                ReadOnly = true,
                ParentSimulationId = null,
                SubScenarioId = Guid.Empty
            }, cancellationToken);
            // A null result from the repository is reported with the same non-unique-name message
            // as the earlier check.
            if (simulation is null)
            {
                throw new InvalidOperationException((string)LocalizableString.FromFormatCurrentCulture(UserScenarioResource.ErrorMessageShouldBeUnique, new object[] { preset.Name }));
            }

            var influxSimulationUserScenario = ConvertToInfluxSimulationUserScenario(simulation);
            influxSimulationManager.AddSimulation(influxSimulationUserScenario);

            // The task receives the template, the source simulation and the new preset so it can
            // copy the source's values into the preset.
            var userScenarioTemplate = store.GetEntity<UserScenarioTemplate>(userSimulation.Template.Id);
            taskManager.AddTask(new PresetTaskInitialization(userScenarioTemplate, userSimulation, influxSimulationUserScenario));

            return influxSimulationUserScenario;
        }

        /// <summary>
        /// Pending tasks are cancelled first so no queued work runs against a simulation that is
        /// being removed. The in-memory simulation is then dropped before its row, worksite
        /// container and tracker entries are cleaned up.
        /// </summary>
        public async Task DeleteScenarioAndSimulationAsync(int simulationId, CancellationToken cancellationToken = default)
        {
            taskManager.CancelSimulationTasks(simulationId);

            influxSimulationManager.RemoveSimulation(simulationId);

            await userScenarioRepository.DeleteUserScenarioAsync(simulationId);

            equipmentConstraintManager.DeleteWorksiteDataContainer(simulationId);

            timeSeriesTrackerManager.ClearTrackerForSimulation(simulationId);
        }

        public async Task<IReadOnlyList<UserScenarioResponse>> GetUserScenariosAsync(bool includeSubScenarios = true, CancellationToken cancellationToken = default)
        {
            using var repository = CreateRepository();

            // Excludes deleted rows and read-only rows, which are presets. When
            // includeSubScenarios is false, only rows without a ParentSimulationId are kept.
            var simulations = await repository.InfluxUserSimulation
                                               .Include(s => s.Simulation)
                                               .Where(e => !e.Deleted && !e.ReadOnly && (includeSubScenarios || e.ParentSimulationId == null))
                                               .ToListAsync()
                                               .ConfigureAwait(false);

            // Ordering happens after mapping, in memory, so rows sort by the response's
            // ForecastTime with the newest first.
            return simulations
                     .Select(CreateResponse)
                     .OrderByDescending(e => e.ForecastTime)
                     .ToList();
        }

        public async Task<UserScenarioResponse> GetUserScenarioAsync(int simulationId, CancellationToken cancellationToken = default)
        {
            using var repository = CreateRepository();

            // Because deleted and read-only rows are filtered out, a preset or deleted id finds no
            // row, and CreateResponse then returns null.
            var simulation = await repository.InfluxUserSimulation
                                             .Include(s => s.Simulation)
                                             .Where(e => !e.Deleted && !e.ReadOnly && e.SimulationId == simulationId)
                                             .FirstOrDefaultAsync();

            return CreateResponse(simulation);
        }

        public async Task<IReadOnlyList<PresetResponse>> GetPresetsAsync(CancellationToken cancellationToken = default)
        {
            var presets = await userScenarioRepository.GetPresetsAsync(cancellationToken);

            // Evaluated once for the whole list rather than once per preset.
            var currentUserIsScenarioManager = IsCurrentUserOperatorScenarioManager();

            // Each preset's template is fetched from the store by its TemplateId, which must exist
            // there.
            return presets.Select(preset => PresetMapper.ToPresetResponse(preset, store.GetEntity<UserScenarioTemplate>(preset.TemplateId), currentUserIsScenarioManager))
                           .ToList();
        }

        /// <summary>
        /// Starts the forcast computation for the simulation with the specified <paramref name="simulationId"/>.
        /// </summary>
        /// <param name="simulationId">The identifier of the simulation.</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The task for this method.</returns>
        public Task StartSimulationComputeAsync(int simulationId, CancellationToken cancellationToken = default)
        {
            var userScenario = GetInfluxSimulationUserScenario(simulationId);

            // The user scenario's own compute task is queued before the sub-scenario compute task
            // for the same simulation. The method returns a completed task without waiting for
            // either.
            taskManager.AddTask(new UserScenarioTaskCompute(userScenario));
            taskManager.AddTask(new SubScenariosTaskCompute(userScenario));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Copy the DataContainer of the user simulation to the real time simulation so all dataset value correspond
        /// </summary>
        /// <param name="simulationId"> identifier of InfluxUserSimulation</param>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>The task for this method.</returns>
        public Task ApplyUserScenarioChangesToRealTimeAsync(int simulationId, CancellationToken cancellationToken = default)
        {
            var userScenario = GetInfluxSimulationUserScenario(simulationId);

            // Only queues the copy; the repositories factory is handed to the task so it can open
            // its own data context.
            taskManager.AddTask(new UserScenarioTaskCopyValuesToRealTime(userScenario, specializedRepositoriesFactory));

            return Task.CompletedTask;
        }


        public Task ApplyMultiScenarioChangesToRealTimeAsync(int simulationId, CancellationToken cancellationToken = default)
        {
            var influxSimulationMultiScenario = GetInfluxSimulationMultiScenario(simulationId);

            // Same pattern as the user scenario copy, but with the multi-scenario simulation and
            // without a repositories factory.
            taskManager.AddTask(new MultiScenarioTaskCopyValuesToRealTime(influxSimulationMultiScenario));

            return Task.CompletedTask;
        }

        /// <summary>
        /// Gets the multi scenarios without the default.
        /// </summary>
        /// <param name="cancellationToken">The <see cref="CancellationToken"/>.</param>
        /// <returns>
        /// A type of task containing a List of Scenario, which contains the scenarios
        /// </returns>
        public Task<List<Services.Models.Scenario>> GetMultiScenariosWithoutDefaultAsync(CancellationToken cancellationToken = default)
        {
            // Skips the default multi-scenario and hidden ones, then flattens each remaining
            // simulation into one entry per scenario tagged with the owning simulation id. The two
            // permission checks sit inside the lambda, so they run, blocking, once for every
            // scenario.
            var scenarios = influxSimulationManager
                .GetSimulations()
                .OfType<InfluxSimulationMultiScenario>()
                .Where(s => s is not InfluxSimulationDefaultMultiScenario && !s.HideScenario)
                .SelectMany(
                    simulation => simulation.Scenarios,
                    (simulation, scenario) => new Services.Models.Scenario
                    {
                        Id = scenario.Id,
                        Description = scenario.Description,
                        Name = scenario.Name,
                        SimulationId = simulation.Id,
                        CanManage = IsCurrentUserPredefinedScenarioManager(),
                        CanApply = CanCurrentUserApplyPredefinedScenario()
                    })
                .ToList();

            return Task.FromResult(scenarios);
        }

        /// <summary>
        /// Get the forms associated to the operational scenario.
        /// </summary>
        public Task<ScenarioDetails> GetOperationalScenarioDetailsAsync(CancellationToken cancellationToken = default)
        {
            // Gathers the edit forms of every scenario of the default multi-scenarios. Distinct
            // uses DataEditForm's own equality to drop repeated forms.
            var forms = influxSimulationManager.GetSimulations()
                                               .OfType<InfluxSimulationDefaultMultiScenario>()
                                               .SelectMany(defaultScenario => defaultScenario.Scenarios
                                                                                             .SelectMany(scenario => scenario.EditForms))
                                               .Distinct();

            // SingleOrDefault returns null when no default scenario entity exists and throws if
            // more than one is flagged as default. With null, the columns are built without an
            // ignore list.
            var defaultScenarioEntity = store.GetEntities<ScenarioEntity>().SingleOrDefault(x => x.IsDefaultScenario);

            return Task.FromResult(new ScenarioDetails()
            {
                Id = Guid.NewGuid(), // the operational scenario does not exist in the store. create a new id so it does not interfere with predefined scenario ids.
                Name = ScenarioResourceUI.ScenarioDetailsDefaultSimulationName,
                Forms = GetGroupsFromEntityGroup(forms.Where(IsAuthorizedEditForm)),
                TimeContext = new ScenarioTimeContext
                {
                    HindcastHorizon = TimeSpan.Zero // Not used for Operational
                },
                DisplaySettings = ScenarioDisplaySettingsHelpers.CreateDefaultDisplaySettingsForOperationalScenario(),
                ColumnsDefinition = GetColumnsDefinitionFromSimulations(defaultScenarioEntity?.ScenariosToIgnoreForComparison)
            });
        }

        public Task<ScenarioDetails> GetMultiScenarioDetailsAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // An unknown id yields a null result rather than an exception.
            var scenario = store.TryGetEntity<ScenarioEntity>(id);
            if (scenario is null)
            {
                return Task.FromResult<ScenarioDetails>(null);
            }

            return Task.FromResult(new ScenarioDetails()
            {
                Id = scenario.Id,
                Description = scenario.Description,
                Name = scenario.Name,
                Forms = GetGroupsFromEntityGroup(scenario.EditForms.Where(IsAuthorizedEditForm)),
                TimeContext = new ScenarioTimeContext
                {
                    HindcastHorizon = TimeSpan.Zero // Not used for Operational
                },
                DisplaySettings = ScenarioDisplaySettingsHelpers.CreateDefaultDisplaySettingsForMultiScenario(),
                ColumnsDefinition = GetColumnsDefinitionFromSimulations(scenario.ScenariosToIgnoreForComparison)
            });
        }

        public Task<ScenarioDetails> GetUserScenarioTemplateDetailsAsync(Guid id, CancellationToken cancellationToken = default)
        {
            // An unknown template id yields a null result rather than an exception.
            var template = store.TryGetEntity<UserScenarioTemplate>(id);
            if (template is null)
            {
                return Task.FromResult<ScenarioDetails>(null);
            }

            // Unlike the multi-scenario details, the time context carries the template's real
            // hindcast and forecast horizons.
            return Task.FromResult(new ScenarioDetails()
            {
                Id = template.Id,
                Description = template.Description,
                Name = template.Name,
                Forms = GetGroupsFromEntityGroup(template.EditForms.Where(IsAuthorizedEditForm)),
                TimeContext = GetTimeContextFromUserScenarioTemplate(template),
                DisplaySettings = ScenarioDisplaySettingsHelpers.CreateDefaultDisplaySettingsForUserScenario(),
                ColumnsDefinition = GetColumnsDefinitionFromSimulations(template.ScenariosToIgnoreForComparison)
            });
        }

        /// <summary>
        /// Fails in two different ways: an id that is not a user scenario simulation throws, while
        /// a missing template returns null.
        /// </summary>
        public Task<ScenarioDetails> GetPresetDetails(int simulationId, CancellationToken cancellationToken = default)
        {
            var userScenario = influxSimulationManager.GetSimulation(simulationId) as InfluxSimulationUserScenario;
            if (userScenario is null)
            {
                throw new InvalidOperationException($"No preset found for id {simulationId}");
            }

            var template = store.TryGetEntity<UserScenarioTemplate>(userScenario.Template.Id);
            if (template is null)
            {
                return Task.FromResult<ScenarioDetails>(null);
            }

            // Every column, including the Operator column, is forced read-only because a preset is
            // shown for viewing only.
            var columnsDefinitions = GetColumnsDefinitionFromSimulations(template.ScenariosToIgnoreForComparison);
            foreach (var columnDefinition in columnsDefinitions)
            {
                columnDefinition.IsReadOnly = true;
            }

            // Id and description come from the template, but the name is the preset simulation's
            // display name.
            return Task.FromResult(new ScenarioDetails()
            {
                Id = template.Id,
                Description = template.Description,
                Name = userScenario.DisplayName,
                Forms = GetGroupsFromEntityGroup(template.EditForms.Where(IsAuthorizedEditForm)),
                TimeContext = GetTimeContextFromUserScenarioTemplate(template),
                DisplaySettings = ScenarioDisplaySettingsHelpers.CreateDefaultDisplaySettingsForPreset(),
                ColumnsDefinition = columnsDefinitions
            });
        }

        /// <summary>
        /// Returns initialization model ids followed by compute model ids. Duplicates are kept, so
        /// a model used in both lists is passed to the tracker twice.
        /// </summary>
        private IEnumerable<Guid> GetModelsIdentifiers(UserScenarioTemplate userScenarioTemplate)
        {
            var identifiers = new List<Guid>();
            identifiers.AddRange(userScenarioTemplate.InitializationModels.Select(model => model.Id));
            identifiers.AddRange(userScenarioTemplate.ComputeModels.Select(model => model.Id));

            return identifiers;
        }

        /// <summary>
        /// Used when a simulation is first created; it calls AddToTrackerSimulation for each model
        /// id.
        /// </summary>
        private void ExtendTracker(int simulationId, UserScenarioTemplate userScenarioTemplate)
        {
            foreach (var influxModelConfigurationBaseId in GetModelsIdentifiers(userScenarioTemplate))
            {
                timeSeriesTrackerManager.AddToTrackerSimulation(influxModelConfigurationBaseId, simulationId);
            }
        }

        /// <summary>
        /// Used by Start for simulations reloaded from the database; it calls
        /// ExtendTrackerForSimulation instead of AddToTrackerSimulation.
        /// </summary>
        private void ExtendTrackerForScenario(InfluxSimulationUserScenario influxSimulationUserScenario)
        {
            foreach (var influxModelConfigurationBaseId in GetModelsIdentifiers(influxSimulationUserScenario.Template))
            {
                timeSeriesTrackerManager.ExtendTrackerForSimulation(influxModelConfigurationBaseId,
                    influxSimulationUserScenario.Id);
            }
        }

        /// <summary>
        /// Check if current user is authorized to see the edit forms.
        /// </summary>
        /// <param name="editForm">The edit forms.</param>
        /// <returns>Indicates whether the current user is authorized.</returns>
        private bool IsAuthorizedEditForm(DataEditForm editForm)
        {
            // The edit form id is checked as a hierarchy area, requiring ViewData on its children;
            // forms that fail are left out of the details.
            return authorizationChecker.HasPermissionOnAreaChildren(hierarchyService, editForm.Id,
                PlatformHierarchicalPermissions.ViewData);
        }

        /// <summary>
        /// Returns null for a null row so lookups that find nothing pass straight through.
        /// </summary>
        private UserScenarioResponse CreateResponse(InfluxUserSimulationDatabase simulation)
        {
            if (simulation is null)
                return null;

            var userScenarioTemplate = store.GetEntity<UserScenarioTemplate>(simulation.TemplateId);

            return new UserScenarioResponse(simulation, userScenarioTemplate)
            {
                OperationInProgress = taskManager.SimulationHasPendingOperations(simulation.SimulationId),
                CanManage = IsCurrentUserOperatorScenarioManager(),
                CanApply = CanCurrentUserApplyOperatorScenario()
            };
        }

        /// <summary>
        /// Builds the comparison columns with consecutive ids. The Operator column comes first, and
        /// only when the current context has a simulation; the Operational column follows, then one
        /// predefined column per comparable simulation. Example: with a context simulation and two
        /// comparables the ids are 0 Operator, 1 Operational, 2 and 3 Predefined; without one they
        /// are 0 Operational, 1 and 2 Predefined.
        /// </summary>
        private IReadOnlyList<ScenarioColumnDefinition> GetColumnsDefinitionFromSimulations(IEnumerable<MultiScenarioEntity> scenariosToIgnore = null)
        {
            var simulation = influxSimulationManager.GetSimulationFromCurrentContext();
            var idCounter = 0;

            var columnsDefinition = new List<ScenarioColumnDefinition>();

            if (simulation is not null)
            {
                // Add the working scenario as the first column for the "Operator" scenario. If the simulation is null, no need for this column.
                columnsDefinition.Add(new ScenarioColumnDefinition
                {
                    Id = idCounter++,
                    SimulationId = simulation.Id,
                    Name = ScenarioResourceUI.OperatorSimulationName,
                    IsReadOnly = false,
                    ScenarioColumnType = ScenarioColumnType.Operator
                });
            }

            // The Operational column has no simulation id and is always present.
            columnsDefinition.Add(new ScenarioColumnDefinition
            {
                Id = idCounter++,
                SimulationId = null,
                Name = ScenarioResourceUI.DefaultSimulationName,
                IsReadOnly = true,
                ScenarioColumnType = ScenarioColumnType.Operational
            });

            // The lambda increments idCounter lazily, when AddRange enumerates it, which keeps the
            // ids in sequence after the fixed columns.
            var scenarioColumn = influxSimulationManager.GetSimulationsToCompare(simulation?.Id, scenariosToIgnore)
                                                        .Select(s => new ScenarioColumnDefinition
                                                        {
                                                            Id = idCounter++,
                                                            SimulationId = s.Id,
                                                            Name = s.DisplayName,
                                                            IsReadOnly = true,
                                                            ScenarioColumnType = ScenarioColumnType.Predefined
                                                        });

            columnsDefinition.AddRange(scenarioColumn);

            return columnsDefinition;
        }

        private static ScenarioTimeContext GetTimeContextFromUserScenarioTemplate(UserScenarioTemplate template)
        {
            // Copies only the two horizons from the template.
            return new ScenarioTimeContext()
            {
                HindcastHorizon = template.HindcastHorizon,
                ForecastHorizon = template.ForecastHorizon
            };
        }

        private static IReadOnlyList<ScenarioForm> GetGroupsFromEntityGroup(IEnumerable<DataEditForm> entityGroupsForms)
        {
            // Keeps only the id and name of each form, in input order.
            return entityGroupsForms
                .Select(entityGroupsForm => new ScenarioForm() { Id = entityGroupsForm.Id, Name = entityGroupsForm.Name })
                .ToList();
        }

        /// <summary>
        /// Create a WorksiteDataContainer based on a userScenario, a TimeStep, a StartTime and an EndTime.
        /// </summary>
        /// <param name="userSimulationId">simulation requiring the creation of the WorksiteDataContainer</param>
        /// <param name="userScenario">userScenario to use to create the WorksiteDataContainer</param>
        private void CreateWorksiteDataContainer(int userSimulationId, UserScenarioInfo userScenario)
        {
            // The forecast time is rounded to the template's ModelTimeStep, and the other fields
            // come from the template itself. The container's start and end times are therefore
            // read from this rounded info, not from the caller's raw values.
            var userScenarioTemplate = store.GetEntity<UserScenarioTemplate>(userScenario.TemplateId);
            var roundedUserScenario = new UserScenarioInfo(userScenarioTemplate) { ForecastTime = userScenario.ForecastTime.Round(userScenarioTemplate.ModelTimeStep) };
            
            this.equipmentConstraintManager.CreateWorksiteDataContainer(userSimulationId, roundedUserScenario.StartTime, roundedUserScenario.EndTime);
        }

        /// <summary>
        /// Check if current user is an operational scenario manager.
        /// </summary>
        /// <returns>Indicates if the current user is an operational scenario manager</returns>
        private bool IsCurrentUserOperatorScenarioManager()
        {
            // Blocks synchronously on the asynchronous profile permission check; the other
            // permission helpers below do the same.
            return authorizationChecker.HasProfilePermission(InfluxHierarchicalPermissions.OperatorScenarioManager).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Finds the time series of the edit forms.
        /// </summary>
        /// <param name="template">The Userscenario template.</param>
        /// <param name="editFormsIds">The ids of the editForms.</param>
        /// <returns>An <see cref="IReadOnlyList{T}"/> of <see cref="TimeSeriesBase"/>, the list of all timeseries involved in edit forms.</returns>
        private IReadOnlyList<TimeSeriesBase> GetSeriesForEditForms(UserScenarioTemplate template, Guid[] editFormsIds)
        {
            // Ids with no matching form are skipped. An id given twice adds its series twice, and
            // the id-based Except and Intersect in the caller then collapse those repeats.
            var timeSeriesBases = new List<TimeSeriesBase>();

            foreach (var editFormId in editFormsIds)
            {
                // SingleOrDefault throws if the template holds two forms with the same id.
                var editForm = template.EditForms.SingleOrDefault(ef => ef.Id == editFormId);

                if (editForm is not null)
                {
                    timeSeriesBases.AddRange(editForm.GetTimeSeriesToCopy());
                }
            }

            return timeSeriesBases;
        }

        /// <summary>
        /// Check if current user is an predefined scenario manager.
        /// </summary>
        /// <returns>Indicates whether the current user is a predefined scenario manager</returns>
        private bool IsCurrentUserPredefinedScenarioManager()
        {
            return authorizationChecker.HasProfilePermission(InfluxHierarchicalPermissions.PredefinedScenarioManager).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private bool CanCurrentUserApplyOperatorScenario()
        {
            return authorizationChecker.HasProfilePermission(InfluxHierarchicalPermissions.OperatorScenarioApply).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private bool CanCurrentUserApplyPredefinedScenario()
        {
            return authorizationChecker.HasProfilePermission(InfluxHierarchicalPermissions.PredefinedScenarioApply).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        private InfluxSimulationMultiScenario GetInfluxSimulationMultiScenario(int simulationId)
        {
            // Resolution and any failure for an unknown id are left to the simulation manager.
            return influxSimulationManager.GetInfluxSimulationMultiScenario(simulationId);
        }

        private InfluxSimulationUserScenario GetInfluxSimulationUserScenario(int simulationId)
        {
            return influxSimulationManager.GetInfluxSimulationUserScenario(simulationId);
        }

        private ISpecializedRepositoriesDataContext CreateRepository()
        {
            // The caller owns the returned context and must dispose it, as every caller here does
            // with a using declaration.
            return specializedRepositoriesFactory.CreateDataContext();
        }

        /// <summary>
        /// Returns null only when the row's template is missing from the store. Otherwise it blocks
        /// on the data container lookups and assembles the simulation from the row, its Simulation
        /// name, the template and both containers.
        /// </summary>
        private InfluxSimulationUserScenario ConvertToInfluxSimulationUserScenario(
            InfluxUserSimulationDatabase simulation)
        {
            var template = store.TryGetEntity<UserScenarioTemplate>(simulation.TemplateId);
            if (template == null)
                return null;

            var defaultContainer = timeSeriesDataContainerManager.GetDefaultAsync().GetAwaiter()
                .GetResult();
            // A user simulation's container is looked up by the name "UserSimulation_" followed by
            // the simulation id.
            var scenarioContainer =
                timeSeriesDataContainerManager.GetAsync(
                        $"UserSimulation_{simulation.SimulationId}")
                    .GetAwaiter().GetResult();

            var timeSeriesManagers = GetParentTimeSeriesManagers(simulation);

            var result = new InfluxSimulationUserScenario(simulation, simulation.Simulation.Name, template,
                scenarioContainer, defaultContainer, specializedRepositoriesFactory,
                scenarioTimeSeriesAssociatedManager, timeSeriesByDataContainerRepository, timeSeriesManagers);

            // Sub-scenarios also get their parent's container, found by the same naming rule using
            // the parent id.
            if (simulation.ParentSimulationId != null)
            {
                result.ParentScenarioContainer =
                     timeSeriesDataContainerManager.GetAsync(
                         $"UserSimulation_{simulation.ParentSimulationId}").GetAwaiter()
                         .GetResult();
            }

            return result;
        }

        /// <summary>
        /// Returns null for top-level simulations, and also when either time series service cannot
        /// be resolved as its Influx implementation.
        /// </summary>
        private InfluxSimulationTimeSeriesManagers GetParentTimeSeriesManagers(InfluxUserSimulationDatabase simulation)
        {
            if (simulation.ParentSimulationId == null)
                return null;

            // The ambient simulation is switched to the parent inside a captured scope held by the
            // discard variable, which is disposed when the method returns. The store's service
            // lookups below therefore resolve against the parent simulation.
            using var _ = InfluxAsyncQueryOptions.Capture();
            InfluxAsyncQueryOptions.SetSimulation(simulation.ParentSimulationId.Value);

            var influxTimeSeriesManager =
                store.TryGetService(typeof(ITimeSeriesManager)) as InfluxTimeSeriesManager;

            var influxForecastTimeSeriesManager =
                store.TryGetService(typeof(ITimeSeriesForecastDataManager)) as InfluxForecastTimeSeriesManager;

            if (influxTimeSeriesManager == null || influxForecastTimeSeriesManager == null)
                return null;

            // Passing a null container asks each manager for its managers without naming a
            // specific data container.
            var parentTimeSeriesManagers =
                influxTimeSeriesManager.GetTimeSeriesManager(container: null);

            var parentForecastManagers =
                influxForecastTimeSeriesManager.GetTimeSeriesForecastManager(container: null);

            return new InfluxSimulationTimeSeriesManagers(parentTimeSeriesManagers, parentForecastManagers);
        }

        /// <summary>
        /// Treats two series as equal exactly when their Ids are equal. GetHashCode hashes the same
        /// Id, so equal series always share a hash code, as Except and Intersect require.
        /// </summary>
        private sealed class TimeSeriesBaseIdentityComparer : IEqualityComparer<TimeSeriesBase>
        {

            public bool Equals(TimeSeriesBase x, TimeSeriesBase y)
            {
                return x.Id == y.Id;
            }

            public int GetHashCode([DisallowNull] TimeSeriesBase obj)
            {
                return obj.Id.GetHashCode();
            }
        }
    }
}
