using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace FendaVia.Influx.Scenario.MultiScenario;
using System.ComponentModel;

/// <summary> 
///   Classe de ressource fortement typée, destinée, entre autres, à la consultation des chaînes localisées.
/// </summary>
// Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
// à l'aide d'un outil, tel que ResGen ou Visual Studio.
// Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
// avec l'option /str ou régénérez votre projet VS.
[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
[DebuggerNonUserCode()]
[CompilerGenerated()]
internal class MultiScenarioResourcesUI {
    
    private static ResourceManager resourceMan;
    
    private static CultureInfo resourceCulture;
    
    internal MultiScenarioResourcesUI() {
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    internal static ResourceManager ResourceManager {
        get {
            if (object.ReferenceEquals(resourceMan, null)) {
                ResourceManager temp = new ResourceManager("FendaVia.Influx.Scenario.MultiScenario.MultiScenarioResourcesUI", typeof(MultiScenarioResourcesUI).Assembly);
                resourceMan = temp;
            }
            return resourceMan;
        }
    }
    
    [EditorBrowsableAttribute(EditorBrowsableState.Advanced)]
    internal static CultureInfo Culture {
        get {
            return resourceCulture;
        }
        set {
            resourceCulture = value;
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Toujours affichés.
    /// </summary>
    internal static string AlwaysDisplayed {
        get {
            return ResourceManager.GetString("AlwaysDisplayed", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Configurations des modèles d&apos;exécution.
    /// </summary>
    internal static string ComputeModelConfigurations {
        get {
            return ResourceManager.GetString("ComputeModelConfigurations", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Modèles d&apos;exécutions.
    /// </summary>
    internal static string ComputeModels {
        get {
            return ResourceManager.GetString("ComputeModels", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Par défaut.
    /// </summary>
    internal static string DefaultSimulation {
        get {
            return ResourceManager.GetString("DefaultSimulation", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Éditer les paramètres.
    /// </summary>
    internal static string EditForms {
        get {
            return ResourceManager.GetString("EditForms", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Au moins un scénario doit être par défaut par modèle..
    /// </summary>
    internal static string ErrorAtLeastOneScenarioShouldBeDefaultForAModel {
        get {
            return ResourceManager.GetString("ErrorAtLeastOneScenarioShouldBeDefaultForAModel", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Le modèle {0} est en doublon.
    /// </summary>
    internal static string ErrorDuplicatedModelConfiguration {
        get {
            return ResourceManager.GetString("ErrorDuplicatedModelConfiguration", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Le modèle {0} est vide.
    /// </summary>
    internal static string ErrorEmptyModelConfiguration {
        get {
            return ResourceManager.GetString("ErrorEmptyModelConfiguration", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à La configuration de modèle {0} n&apos;est pas utilé dans un scénario..
    /// </summary>
    internal static string ErrorModelConfigurationNotUsedInScenarios {
        get {
            return ResourceManager.GetString("ErrorModelConfigurationNotUsedInScenarios", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Il ne doit pas avoir plus d&apos;un scénario par défaut pour le même modèle..
    /// </summary>
    internal static string ErrorMoreThanOneDefaultScenarioForTheSameModel {
        get {
            return ResourceManager.GetString("ErrorMoreThanOneDefaultScenarioForTheSameModel", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Le nom de chaque scénario devrait être unique..
    /// </summary>
    internal static string ErrorScenarioNameShouldBeUnique {
        get {
            return ResourceManager.GetString("ErrorScenarioNameShouldBeUnique", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Groups Providable Form References.
    /// </summary>
    internal static string GroupsProvidableFormReference {
        get {
            return ResourceManager.GetString("GroupsProvidableFormReference", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Cacher.
    /// </summary>
    internal static string HideScenario {
        get {
            return ResourceManager.GetString("HideScenario", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Défaut.
    /// </summary>
    internal static string IsDefault {
        get {
            return ResourceManager.GetString("IsDefault", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Modèles.
    /// </summary>
    internal static string LabelScenarioModel {
        get {
            return ResourceManager.GetString("LabelScenarioModel", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Configuration d&apos;affichage des résultats du modèle.
    /// </summary>
    internal static string ModelResultsDisplayConfiguration {
        get {
            return ResourceManager.GetString("ModelResultsDisplayConfiguration", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Copier la valeur à l&apos;instant t.
    /// </summary>
    internal static string MultiScenarioTaskCopyValuesToRealTimeTaskName {
        get {
            return ResourceManager.GetString("MultiScenarioTaskCopyValuesToRealTimeTaskName", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Nom.
    /// </summary>
    internal static string Name {
        get {
            return ResourceManager.GetString("Name", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Scénario.
    /// </summary>
    internal static string Scenario {
        get {
            return ResourceManager.GetString("Scenario", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Scénarios a ignorer pour sauvegarder la pré-calcul conditionnel..
    /// </summary>
    internal static string ScenariosToIgnoreForComparison {
        get {
            return ResourceManager.GetString("ScenariosToIgnoreForComparison", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Types de scénario.
    /// </summary>
    internal static string ScenarioType {
        get {
            return ResourceManager.GetString("ScenarioType", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Sous-scénario.
    /// </summary>
    internal static string SubScenario {
        get {
            return ResourceManager.GetString("SubScenario", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Sous-scénarios.
    /// </summary>
    internal static string SubScenarios {
        get {
            return ResourceManager.GetString("SubScenarios", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Series temporelles.
    /// </summary>
    internal static string TimeSeries {
        get {
            return ResourceManager.GetString("TimeSeries", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Group des séries temporelles.
    /// </summary>
    internal static string TimeSeriesGroup {
        get {
            return ResourceManager.GetString("TimeSeriesGroup", resourceCulture);
        }
    }
    
    /// <summary>
    ///   Recherche une chaîne localisée semblable à Il est recommandé que les scénarios par défaut soient à la fois de type observation et prévision pour  des raisons de consistance dans les résultats d&apos;affichages..
    /// </summary>
    internal static string WarningDefaultScenarioShouldBeObservationAndForecast {
        get {
            return ResourceManager.GetString("WarningDefaultScenarioShouldBeObservationAndForecast", resourceCulture);
        }
    }
}
