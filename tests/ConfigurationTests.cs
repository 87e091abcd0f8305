/*
 * Checks three things against one shared started sample host: that the sample configuration
 * validates cleanly, that the configurator forms, tree and registrations list what the modules
 * declare, and that the client module name and custom services are registered. Most tests build a
 * few entities, put them in a fresh entity store and run the host's configuration validation over
 * them. The flattened messages are then compared, in order, to strings built by Msg from the
 * resource constants. Errors come before warnings in that list, and each message carries its type,
 * its text and the entity type and name in brackets.
 */
using FendaVia.Em2s;
using FendaVia.Em2s.Configuration;
using FendaVia.Em2s.TimeSeries;
using FendaVia.Influx.Em2sExtensions.Lifecycle;
using FendaVia.Influx.Entities;
using FendaVia.Influx.Module;
using FendaVia.Influx.Rainfall;
using FendaVia.Influx.Scenario.MultiScenario;
using FendaVia.Influx.Scenario.MultiScenario.Entities;
using FendaVia.Influx.Scenario.MultiScenario.Rainfall.Entities;
using FendaVia.Influx.Scenario.Services;
using FendaVia.Influx.Scenario.Tests.Support;
using FendaVia.Influx.Scenario.UserScenario;
using Lordetro.Em2s.Application.Configurator;
using Lordetro.Em2s.Configuration.Services;
using ScenarioHost;

namespace FendaVia.Influx.Scenario.Tests;

/// <summary>Configuration-version validation, configurator forms and tree, client module name and custom services.</summary>
public class ConfigurationTests : IClassFixture<ConfigurationTests.HostFixture>
{
    // The resource texts (src/**/*.resx), as the entities and the validator report them.
    private const string NotUsed = "La configuration de modèle {0} n'est pas utilé dans un scénario.";
    /// <summary>
    /// Msg does not format its text, so Empty and Duplicated are expected with their {0} left in
    /// place. NotUsed and Runnable are expected filled in, so the tests pass them through
    /// string.Format first.
    /// </summary>
    private const string Empty = "Le modèle {0} est vide";
    private const string Duplicated = "Le modèle {0} est en doublon";
    private const string UniqueName = "Le nom de chaque scénario devrait être unique.";
    private const string TwoDefaults = "Il ne doit pas avoir plus d'un scénario par défaut pour le même modèle.";
    private const string NoDefault = "Au moins un scénario doit être par défaut par modèle.";
    private const string SeriesTwice = "Un scénario ne peut pas contenir une série temporelle pondérée et non pondérée en même temps.";
    private const string DefaultType = "Il est recommandé que les scénarios par défaut soient à la fois de type observation et prévision pour  des raisons de consistance dans les résultats d'affichages.";
    private const string Runnable = "L'entité de type {0} doit être exécutable";
    private const string NoSource = "At least one source is required.";
    private const string SameInputName = "The inputs do not have unique names. Deselecting an input will disable the weighting factor.";

    /// <summary>
    /// Shared by every test of the class through HostFixture. The tests use its services and
    /// configuration setup. The entities under test go into stores of their own, so the sample
    /// configuration itself is never changed here.
    /// </summary>
    private readonly SampleHost host;

    public ConfigurationTests(HostFixture fixture)
    {
        host = fixture.Host;
    }

    [Fact]
    public void Sample_configuration_is_valid_with_the_validator_the_module_registered()
    {
        // Exactly one validator type is registered, and the host's own sample entity store yields
        // neither errors nor warnings.
        Assert.Equal([typeof(MultiScenarioConfigurationValidator)], host.Runtime.ConfigurationSetup.ValidatorTypes);
        var result = ConfigurationVersionValidation.Validate(host.Runtime.EntityStore, host.Runtime.ConfigurationSetup);
        Assert.Empty(result.Errors);
        Assert.Empty(result.Warnings);
    }

    [Fact]
    public void Configurator_lists_the_forms_nodes_folders_and_entity_types_the_modules_declare()
    {
        var forms = host.Get<FormMetadataService>();
        var scenario = forms.Get(typeof(ScenarioEntity));
        // The required properties lead the shown properties in the same order, followed by the
        // series, model and form lists.
        Assert.Equal(["IsDefaultScenario", "HideScenario", "AlwaysDisplayed", "ScenarioType"], scenario.RequiredProperties);
        Assert.Equal(["IsDefaultScenario", "HideScenario", "AlwaysDisplayed", "ScenarioType", "TimeSeries", "TimeSeriesGroup",
            "ModelConfigurations", "ComputeModels", "EditForms", "ScenariosToIgnoreForComparison"], scenario.ShownProperties);
        Assert.Equal([("Paramétrage par défaut", "TimeSeries,TimeSeriesGroup"), ("Configurations de modèles", "ModelConfigurations,ComputeModels")],
            scenario.Groups.Select(g => (g.Name, string.Join(",", g.Properties))));
        Assert.Equal(["RainfallInput"], forms.Get(typeof(RainfallSourceInput)).RequiredProperties);
        Assert.Equal(["RainfallInput", "Condition"], forms.Get(typeof(RainfallSourceInput)).ShownProperties);
        var rainfall = forms.Get(typeof(RainfallExecutionConfiguration));
        Assert.Equal(["Inputs"], rainfall.RequiredProperties);
        Assert.Equal(["Forecast"], rainfall.HiddenProperties);
        // Assert.Single with a predicate both finds the "Time" group and fails if there is none or
        // more than one.
        Assert.Equal(["InfluxScheduler", "Hindcast", "Timeout", "SpinupDuration", "RunHistoryToKeep"], Assert.Single(rainfall.Groups, g => g.Name == "Time").Properties);
        Assert.Equal(["ModelsToExecute"], forms.Get(typeof(SubScenario)).ShownProperties);
        var template = forms.Get(typeof(UserScenarioTemplate));
        Assert.Equal(AllFieldsBehavior.AllowListMode, template.FieldsBehavior);
        // The fifth group, "Time series to copy", is the only one nested under another group,
        // "Data edition and copy".
        Assert.Equal([("Scenario periods", null), ("Scenario retention", null), ("Models", null), ("Data edition and copy", null), ("Time series to copy", "Data edition and copy")],
            template.Groups.Select(g => (g.Name, g.ParentGroup)));
        // Index 4 is the "Time series to copy" group, by the order asserted just above.
        Assert.Equal(["TimeSeries", "TimeSeriesGroup"], template.Groups[4].Properties);
        // Only the tail of the shown properties is pinned down here; the earlier entries are left
        // unchecked.
        Assert.Equal(["ExtendDataWhenApplyingScenario", "Reports", "ScenariosToIgnoreForComparison"], template.ShownProperties.TakeLast(3));

        var tree = host.Get<ConfigurationTreeService>();
        // Two tree nodes, the user-simulation template and the scenario entity, both hang under
        // the parent id "Models".
        Assert.Equal([(typeof(UserScenarioTemplate), "User simulation", "Models"), (typeof(ScenarioEntity), "Modèles", "Models")],
            tree.Nodes.Select(n => (n.Node.EntityType, n.Node.DisplayName.ToString(), n.ParentId)));
        Assert.Equal(["User simulation", "Modèles"], tree.Nodes.Select(n => n.Node.Name));
        Assert.All(tree.Nodes, n => Assert.False(n.Node.HierarchicalMode));
        Assert.Equal([(typeof(RainfallModel), typeof(RainfallSourceInput), "Source Input"), (typeof(RainfallModel), typeof(RainfallExecutionConfiguration), "Execution Configuration"),
            (typeof(UserScenarioTemplate), typeof(SubScenario), "Sous-scénarios")], tree.Folders.Select(f => (f.ParentType, f.ChildType, f.DisplayName.ToString())));

        // Two registrations are expected, each carrying the same six entity types. Ordering by
        // name makes the comparison independent of registration order.
        var registrations = ConfiguratorRegistry.GetRegistrations(host.Runtime.Features);
        Assert.Equal(2, registrations.Count);
        Assert.All(registrations, r => Assert.Equal(
            new[] { typeof(RainfallExecutionConfiguration), typeof(RainfallModel), typeof(RainfallSourceInput), typeof(ScenarioEntity), typeof(SubScenario), typeof(UserScenarioTemplate) },
            r.EntityTypes.OrderBy(t => t.Name)));
    }

    [Fact]
    public void Client_module_name_is_announced_and_the_managers_are_custom_services()
    {
        Assert.Contains("ScenarioModule", ModuleRegistrationMediator.ClientModuleNames);
        // The custom services are the two manager interfaces in this order, and each one resolves
        // to its concrete class.
        Assert.Equal([typeof(IScenarioTaskManager), typeof(IScenarioManager)], host.Get<CustomServicesManager>().CustomServices);
        Assert.IsType<ScenarioTaskManager>(host.Get<IScenarioTaskManager>());
        Assert.IsType<ScenarioManager>(host.Get<IScenarioManager>());
    }

    [Fact]
    public void Validator_reports_each_unused_enabled_run_configuration_only_when_two_share_a_parent()
    {
        var model = Model("Model");
        var rainfall = new RainfallModel { Name = "Rain" };
        var other = new RainfallModel { Name = "Other rain" };
        // off has its scheduler disabled through Run's enabled argument. d belongs to a different
        // rainfall model than a and b.
        RainfallExecutionConfiguration a = Run("Run A", rainfall), b = Run("Run B", rainfall), off = Run("Run off", rainfall, enabled: false), d = Run("Run D", other);

        // No scenario uses a or b, and both are enabled under the same parent, so each gets a
        // NotUsed error formatted with its name. The disabled off draws none.
        Assert.Equal([$"Error: {string.Format(NotUsed, "Run A")}", $"Error: {string.Format(NotUsed, "Run B")}"],
            Validate(model, rainfall, a, b, off, Scenario("S", true, model)));
        // a and d each stand alone under their own parent model, so neither is reported although
        // no scenario uses them.
        Assert.Empty(Validate(model, rainfall, other, a, d, Scenario("S", true, model)));
        // Once the scenario uses a, neither a nor its enabled sibling b is reported.
        Assert.Empty(Validate(model, rainfall, a, b, Scenario("S", true, model, a)));
    }

    [Fact]
    public void Scenario_needs_a_model_and_no_model_twice()
    {
        // A default, combined-type scenario without any model draws only the empty-model error: no
        // default-type warning and no missing-default error.
        var empty = new ScenarioEntity { Name = "Empty", IsDefaultScenario = true, ScenarioType = TimeMode.ObservationAndForecast };
        Assert.Equal([Msg(Empty, empty)], Validate(empty));

        var rainfall = new RainfallModel { Name = "Rain" };
        RainfallExecutionConfiguration a = Run("Run A", rainfall), b = Run("Run B", rainfall);
        var twice = Scenario("Twice", true, a, b);
        // Two run configurations of the same parent count as the same model twice, so the scenario
        // is reported once as duplicated.
        Assert.Equal([Msg(Duplicated, twice)], Validate(rainfall, a, b, twice));

        // Configurations without a parent model are not compared.
        RainfallExecutionConfiguration free1 = Run("Free 1", null), free2 = Run("Free 2", null);
        Assert.Empty(Validate(free1, free2, Scenario("Free", true, free1, free2)));
    }

    [Fact]
    public void Scenario_names_defaults_and_type_rules()
    {
        var model = Model("Model");
        var other = Model("Other");
        ScenarioEntity same1 = Scenario("Same", true, model), same2 = Scenario("Same", false, model);
        // Each of the two same-named scenarios gets its own error, in the order the entities were
        // added.
        Assert.Equal([Msg(UniqueName, same1), Msg(UniqueName, same2)], Validate(model, same1, same2));

        ScenarioEntity d1 = Scenario("D1", true, model), d2 = Scenario("D2", true, model);
        // Two defaults for the same model are both reported. In the next line each model has
        // exactly one default, which passes.
        Assert.Equal([Msg(TwoDefaults, d1), Msg(TwoDefaults, d2)], Validate(model, d1, d2));
        Assert.Empty(Validate(model, other, Scenario("D1", true, model), Scenario("D2", true, other)));

        var orphan = Scenario("N", false, other);
        // orphan is the only scenario of other and is not a default, so other has no default
        // scenario and orphan is reported.
        Assert.Equal([Msg(NoDefault, orphan)], Validate(model, other, Scenario("D1", true, model), orphan));

        // Run configurations stand for their parent model: a configuration of the default's model has a default.
        var rainfall = new RainfallModel { Name = "Rain" };
        RainfallExecutionConfiguration a = Run("Run A", rainfall), b = Run("Run B", rainfall);
        // a and b share the parent rain model, so N's configuration b is covered by default D
        // through a and no missing-default error arises.
        Assert.Empty(Validate(rainfall, a, b, Scenario("D", true, a), Scenario("N", false, b)));

        var observation = Scenario("Obs", true, model);
        observation.ScenarioType = TimeMode.Observation;
        // An observation-only default scenario gets a warning rather than an error, so the
        // expected text is built by hand with the Warning prefix.
        Assert.Equal([$"Warning: {DefaultType} [ScenarioEntity 'Obs']"], Validate(model, observation));
        // A non-default scenario of the Future type raises nothing, as long as its model already
        // has a default.
        Assert.Empty(Validate(model, Scenario("D", true, model), Scenario("Future", false, TimeMode.Future, model)));
    }

    [Fact]
    public void Series_in_a_form_and_in_the_series_or_groups_conflict()
    {
        var model = Model("Model");
        var flow = new ScalarTimeSeries { Name = "Flow" };
        var form = new DataEditForm { Name = "Form" };
        form.TimeSeries.Add(flow);
        var group = new TimeSeriesGroup { Name = "Group" };
        group.TimeSeries.Add(flow);

        var direct = Scenario("Direct", true, model);
        direct.EditForms.Add(form);
        direct.TimeSeries.Add(flow);
        // The same series in an edit form and in the scenario's own series list conflicts. The
        // message type is ConflictWith, so Msg is given it explicitly.
        Assert.Equal([Msg(SeriesTwice, direct, "ConflictWith")], Validate(model, direct));

        var grouped = Scenario("Grouped", true, model);
        grouped.EditForms.Add(form);
        grouped.TimeSeriesGroup.Add(group);
        // Reaching the series through a group also conflicts: the form's series is matched against
        // the group's members.
        Assert.Equal([Msg(SeriesTwice, grouped, "ConflictWith")], Validate(model, grouped));

        var template = new UserScenarioTemplate { Name = "Template" };
        template.EditForms.Add(form);
        template.TimeSeriesGroup.Add(group);
        Assert.Equal([Msg(SeriesTwice, template, "ConflictWith")], Validate(template));
        // After the group is cleared, adding the series directly to the template still produces
        // the same conflict.
        template.TimeSeriesGroup.Clear();
        template.TimeSeries.Add(flow);
        Assert.Equal([Msg(SeriesTwice, template, "ConflictWith")], Validate(template));
    }

    [Fact]
    public void Template_and_sub_scenario_models_must_be_runnable()
    {
        var flow = new ScalarTimeSeries { Name = "Flow" };
        var form = new DataEditForm { Name = "Form" };
        var template = new UserScenarioTemplate { Name = "Template" };
        // flow is a series and the form is an edit form, so neither is runnable. The Run
        // configuration and the SampleModel are accepted in both lists.
        template.ComputeModels.Add(flow);
        template.ComputeModels.Add(Run("Run", null));
        template.InitializationModels.Add(form);
        template.InitializationModels.Add(Model("Runs"));
        var sub = new SubScenario { Name = "Sub", Parent = template };
        sub.ModelsToExecute.Add(Run("Run", null));
        sub.ModelsToExecute.Add(Model("Sub model"));
        sub.ModelsToExecute.Add(form);

        // On the template, the non-runnable Flow in ComputeModels and Form in InitializationModels
        // are errors. On the sub-scenario, Form in ModelsToExecute is reported with type
        // NotRunnable.
        Assert.Equal([Msg(string.Format(Runnable, "Flow"), template), Msg(string.Format(Runnable, "Form"), template), Msg(string.Format(Runnable, "Form"), sub, "NotRunnable")],
            Validate(template, sub));
    }

    [Fact]
    public void Rainfall_configuration_needs_an_input_and_distinct_input_names()
    {
        var rainfall = new RainfallModel { Name = "Rain" };
        var none = new RainfallExecutionConfiguration { Name = "No input", Parent = rainfall };
        // A configuration built directly, without Run, has no input at all and fails the
        // at-least-one-source rule.
        Assert.Equal([Msg(NoSource, none)], Validate(rainfall, none));

        var twice = Run("Twice", rainfall, enabled: false);
        // Run already gave twice an input whose rainfall input is "Twice input". This second input
        // uses the same rainfall input name, which triggers the Blocking duplicate-name message
        // even though the source input names differ.
        twice.Inputs.Add(new RainfallSourceInput { Name = "Again", RainfallInput = new RainfallInput { Name = "Twice input" } });
        // This input has no RainfallInput. It is not added to the store itself, and no
        // required-property error is expected for it.
        twice.Inputs.Add(new RainfallSourceInput { Name = "No input" });
        Assert.Equal([Msg(SameInputName, twice, "Blocking")], Validate(rainfall, twice));
    }

    [Fact]
    public void Required_and_positive_value_attributes_apply_as_named()
    {
        // Without a RainfallInput, this source fails the required-property rule.
        var source = new RainfallSourceInput { Name = "Source" };
        // HindcastHorizon at zero passes. ForecastHorizon at minus one hour fails a
        // positive-or-zero rule and prints as -01:00:00. ModelTimeStep at zero fails a
        // strictly-positive rule.
        var template = new UserScenarioTemplate { Name = "Template", HindcastHorizon = TimeSpan.Zero, ForecastHorizon = TimeSpan.FromHours(-1), ModelTimeStep = TimeSpan.Zero };
        // PersistInputResult set to false draws no message.
        var rainfall = new RainfallModel { Name = "Rain", PersistInputResult = false };
        var run = Run("Run", rainfall, enabled: false);
        // A zero spin-up fails the strictly-positive rule on the run configuration, just as the
        // model time step does on the template.
        run.SpinupDuration = TimeSpan.Zero;

        Assert.Equal([
            "Error: RainfallSourceInput 'Source': the property RainfallInput is required. [RainfallSourceInput 'Source']",
            "Error: UserScenarioTemplate 'Template': the property ForecastHorizon must be positive or zero (value: -01:00:00). [UserScenarioTemplate 'Template']",
            "Error: UserScenarioTemplate 'Template': the property ModelTimeStep must be strictly positive (value: 00:00:00). [UserScenarioTemplate 'Template']",
            "Error: RainfallExecutionConfiguration 'Run': the property SpinupDuration must be strictly positive (value: 00:00:00). [RainfallExecutionConfiguration 'Run']",
        ], Validate(source, template, rainfall, run));
    }

    /// <summary>
    /// Each call validates a new store holding only the given entities, using the host's
    /// configuration setup, so the registered validator and attribute rules apply. It returns
    /// errors then warnings, each as its ToString text.
    /// </summary>
    private string[] Validate(params EntityBase[] entities)
    {
        var store = new EntityStore();
        store.Add(entities);
        var result = ConfigurationVersionValidation.Validate(store, host.Runtime.ConfigurationSetup);
        return result.Errors.Concat(result.Warnings).Select(m => m.ToString()).ToArray();
    }

    /// <summary>
    /// For example, Msg(Empty, empty) gives "Error: Le modèle {0} est vide [ScenarioEntity
    /// 'Empty']".
    /// </summary>
    private static string Msg(string message, EntityBase entity, string type = "Error") => $"{type}: {message} [{entity.GetType().Name} '{entity.Name}']";

    /// <summary>
    /// Builds a SampleModel whose input and output are one shared series named after the model; for
    /// example, Model("Model") uses "Model series".
    /// </summary>
    private static SampleModel Model(string name)
    {
        var series = new ScalarTimeSeries { Name = name + " series" };
        return new SampleModel { Name = name, Input = series, Output = series };
    }

    /// <summary>
    /// Gives each configuration one input whose source and rainfall input names derive from the run
    /// name, so the no-source and required-property rules are not triggered. enabled sets the
    /// scheduler flag that the unused-configuration cases depend on. parent may be null.
    /// </summary>
    private static RainfallExecutionConfiguration Run(string name, EntityBase parent, bool enabled = true)
    {
        var run = new RainfallExecutionConfiguration { Name = name, Parent = parent };
        run.InfluxScheduler.Enable = enabled;
        run.Inputs.Add(new RainfallSourceInput { Name = name + " source", RainfallInput = new RainfallInput { Name = name + " input" } });
        return run;
    }

    /// <summary>
    /// Uses the combined observation-and-forecast type, which draws no default-type warning when
    /// the scenario is a default.
    /// </summary>
    private static ScenarioEntity Scenario(string name, bool isDefault, params EntityBase[] models) => Scenario(name, isDefault, TimeMode.ObservationAndForecast, models);

    private static ScenarioEntity Scenario(string name, bool isDefault, TimeMode type, params EntityBase[] models)
    {
        var scenario = new ScenarioEntity { Name = name, IsDefaultScenario = isDefault, ScenarioType = type };
        foreach (var model in models)
        {
            // Run configurations go to ModelConfigurations. Any other entity is cast to Model, so
            // passing one that is neither throws InvalidCastException.
            if (model is RainfallExecutionConfiguration run)
            {
                scenario.ModelConfigurations.Add(run);
            }
            else
            {
                scenario.ComputeModels.Add((Model)model);
            }
        }

        return scenario;
    }

    /// <summary>
    /// Through IClassFixture and IAsyncLifetime, xUnit starts one sample host before the first test
    /// of the class and disposes it after the last.
    /// </summary>
    public sealed class HostFixture : IAsyncLifetime
    {
        public SampleHost Host { get; private set; }

        public async Task InitializeAsync() => Host = await SampleHost.StartAsync();

        public async Task DisposeAsync() => await Host.DisposeAsync();
    }
}
