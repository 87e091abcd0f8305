namespace FendaVia.Influx.Scenario.UserScenario {
    /// <summary>
    ///   Une classe de ressource fortement typée destinée, entre autres, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet de site internet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class UserScenarioResourceUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UserScenarioResourceUI() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Scenario.UserScenario.UserScenarioResourceUI", typeof(UserScenarioResourceUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///   les recherches de ressources à l'aide de cette classe de ressource fortement typée.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Models activation.
        /// </summary>
        internal static string ComputeModels {
            get {
                return ResourceManager.GetString("ComputeModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Compute task.
        /// </summary>
        internal static string ComputeTaskName {
            get {
                return ResourceManager.GetString("ComputeTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Copy task.
        /// </summary>
        internal static string CopyValuesToRealTimeTaskName {
            get {
                return ResourceManager.GetString("CopyValuesToRealTimeTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Forms.
        /// </summary>
        internal static string EditForms {
            get {
                return ResourceManager.GetString("EditForms", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data edition and copy.
        /// </summary>
        internal static string EditingAndCopyingData {
            get {
                return ResourceManager.GetString("EditingAndCopyingData", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Simulation expiration duration.
        /// </summary>
        internal static string ExpirationDuration {
            get {
                return ResourceManager.GetString("ExpirationDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Extend data when applying scenario.
        /// </summary>
        internal static string ExtendDataWhenApplyingScenario {
            get {
                return ResourceManager.GetString("ExtendDataWhenApplyingScenario", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Forecast horizon.
        /// </summary>
        internal static string ForecastHorizon {
            get {
                return ResourceManager.GetString("ForecastHorizon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Hindcast horizon.
        /// </summary>
        internal static string HindcastHorizon {
            get {
                return ResourceManager.GetString("HindcastHorizon", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Models initialization.
        /// </summary>
        internal static string InitializationModels {
            get {
                return ResourceManager.GetString("InitializationModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Initialization task.
        /// </summary>
        internal static string InitializationTaskName {
            get {
                return ResourceManager.GetString("InitializationTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Models.
        /// </summary>
        internal static string Models {
            get {
                return ResourceManager.GetString("Models", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Model time step.
        /// </summary>
        internal static string ModelTimeStep {
            get {
                return ResourceManager.GetString("ModelTimeStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Simulation {0}.
        /// </summary>
        internal static string NewSimulationNameFormat {
            get {
                return ResourceManager.GetString("NewSimulationNameFormat", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Preset initialization task.
        /// </summary>
        internal static string PresetInitializationTaskName {
            get {
                return ResourceManager.GetString("PresetInitializationTaskName", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Reports.
        /// </summary>
        internal static string Reports {
            get {
                return ResourceManager.GetString("Reports", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Data retention duration.
        /// </summary>
        internal static string RetentionDuration {
            get {
                return ResourceManager.GetString("RetentionDuration", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Scenario periods.
        /// </summary>
        internal static string ScenarioPeriods {
            get {
                return ResourceManager.GetString("ScenarioPeriods", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Scenario retention.
        /// </summary>
        internal static string ScenarioRetention {
            get {
                return ResourceManager.GetString("ScenarioRetention", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à New user simulation has been created..
        /// </summary>
        internal static string SimulationCreated {
            get {
                return ResourceManager.GetString("SimulationCreated", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User simulation has expired..
        /// </summary>
        internal static string SimulationHasExpired {
            get {
                return ResourceManager.GetString("SimulationHasExpired", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time series to copy.
        /// </summary>
        internal static string TimeSeriesToCopy {
            get {
                return ResourceManager.GetString("TimeSeriesToCopy", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time step.
        /// </summary>
        internal static string TimeStep {
            get {
                return ResourceManager.GetString("TimeStep", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User simulation.
        /// </summary>
        internal static string UserSimulation {
            get {
                return ResourceManager.GetString("UserSimulation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à User simulation template.
        /// </summary>
        internal static string UserSimulationTemplate {
            get {
                return ResourceManager.GetString("UserSimulationTemplate", resourceCulture);
            }
        }
    }
}
