namespace FendaVia.Influx.Scenario {
    /// <summary>
    ///  Classe de ressource fortement typée destinée, entre autres choses, à la consultation des chaînes localisées.
    /// </summary>
    // Cette classe a été générée automatiquement par la classe StronglyTypedResourceBuilder
    // à l'aide d'un outil, tel que ResGen ou Visual Studio.
    // Pour ajouter ou supprimer un membre, modifiez votre fichier .ResX, puis réexécutez ResGen
    // avec l'option /str ou régénérez votre projet VS.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal class ScenarioResourceUI {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal ScenarioResourceUI() {
        }
        
        /// <summary>
        ///  Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Scenario.ScenarioResourceUI", typeof(ScenarioResourceUI).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///  Remplace la propriété CurrentUICulture du thread actuel pour toutes
        ///  les recherches de ressources à l'aide de cette classe de ressource fortement typée.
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
        ///  Recherche une chaîne localisée semblable à Résultat de {0} ({1}).
        /// </summary>
        internal static string CalculatedSerie {
            get {
                return ResourceManager.GetString("CalculatedSerie", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Configurations.
        /// </summary>
        internal static string ComputeModelConfigurations {
            get {
                return ResourceManager.GetString("ComputeModelConfigurations", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Modèles.
        /// </summary>
        internal static string ComputeModels {
            get {
                return ResourceManager.GetString("ComputeModels", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Non modifiée ({0}).
        /// </summary>
        internal static string CopiedSerie {
            get {
                return ResourceManager.GetString("CopiedSerie", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Par défaut.
        /// </summary>
        internal static string DefaultSimulationName {
            get {
                return ResourceManager.GetString("DefaultSimulationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Métier ({0}).
        /// </summary>
        internal static string EditableSerie {
            get {
                return ResourceManager.GetString("EditableSerie", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à L&apos;entité de type {0} doit être exécutable.
        /// </summary>
        internal static string EntityMustBeRunnable {
            get {
                return ResourceManager.GetString("EntityMustBeRunnable", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Un scénario ne peut pas contenir une série temporelle pondérée et non pondérée en même temps..
        /// </summary>
        internal static string ErrorDuplicationMessage {
            get {
                return ResourceManager.GetString("ErrorDuplicationMessage", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Configurations de modèles.
        /// </summary>
        internal static string ModelConfigurationGroup {
            get {
                return ResourceManager.GetString("ModelConfigurationGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Résultats de modèle.
        /// </summary>
        internal static string ModelResult {
            get {
                return ResourceManager.GetString("ModelResult", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Saisie Opérateur.
        /// </summary>
        internal static string OperatorSimulationName {
            get {
                return ResourceManager.GetString("OperatorSimulationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Ordre d&apos;exécution des simulations.
        /// </summary>
        internal static string ScenarioDetailsDefaultSimulationName {
            get {
                return ResourceManager.GetString("ScenarioDetailsDefaultSimulationName", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Scénarios à ignorer pour le comparatif.
        /// </summary>
        internal static string ScenariosToIgnoreForComparison {
            get {
                return ResourceManager.GetString("ScenariosToIgnoreForComparison", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Série temporelle.
        /// </summary>
        internal static string TimeSeries {
            get {
                return ResourceManager.GetString("TimeSeries", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Séries temporelles.
        /// </summary>
        internal static string TimeSeriesGroup {
            get {
                return ResourceManager.GetString("TimeSeriesGroup", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Paramétrage par défaut.
        /// </summary>
        internal static string TransferableConfiguration {
            get {
                return ResourceManager.GetString("TransferableConfiguration", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Appliqué.
        /// </summary>
        internal static string UserScenarioStatus_Applied {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Applied", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Erreur.
        /// </summary>
        internal static string UserScenarioStatus_Error {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Error", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Simulation expirée.
        /// </summary>
        internal static string UserScenarioStatus_Expired {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Expired", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Initialisé.
        /// </summary>
        internal static string UserScenarioStatus_Initialized {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Initialized", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Simulation modifiée.
        /// </summary>
        internal static string UserScenarioStatus_Modified {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Modified", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Non simulé.
        /// </summary>
        internal static string UserScenarioStatus_NotSimulated {
            get {
                return ResourceManager.GetString("UserScenarioStatus_NotSimulated", resourceCulture);
            }
        }
        
        /// <summary>
        ///  Recherche une chaîne localisée semblable à Simulé.
        /// </summary>
        internal static string UserScenarioStatus_Simulated {
            get {
                return ResourceManager.GetString("UserScenarioStatus_Simulated", resourceCulture);
            }
        }
    }
}
