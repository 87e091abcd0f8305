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
    internal class UserScenarioResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UserScenarioResource() {
        }
        
        /// <summary>
        ///   Retourne l'instance de ResourceManager mise en cache utilisée par cette classe.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("FendaVia.Influx.Scenario.UserScenario.UserScenarioResource", typeof(UserScenarioResource).Assembly);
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
        ///   Recherche une chaîne localisée semblable à Deleting user simulation {0}.
        /// </summary>
        internal static string DeletingUserSimulation {
            get {
                return ResourceManager.GetString("DeletingUserSimulation", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à End of simulation &apos;{0}&apos; purge.
        /// </summary>
        internal static string EndOfSimulationPurge {
            get {
                return ResourceManager.GetString("EndOfSimulationPurge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à End {0} task.
        /// </summary>
        internal static string EndSimulationTask {
            get {
                return ResourceManager.GetString("EndSimulationTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à A simulation with this name already exists. 
        ///Please indicate a new simulation name..
        /// </summary>
        internal static string ErrorMessageShouldBeUnique {
            get {
                return ResourceManager.GetString("ErrorMessageShouldBeUnique", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Errors occured during simulation &apos;{0}&apos; purge tasks: {1}.
        /// </summary>
        internal static string ErrorOccuredDuringSimulationPurgeTasks {
            get {
                return ResourceManager.GetString("ErrorOccuredDuringSimulationPurgeTasks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à The simulation &apos;{0}&apos; does not exist..
        /// </summary>
        internal static string ErrorSimulationDoesntExists {
            get {
                return ResourceManager.GetString("ErrorSimulationDoesntExists", resourceCulture);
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
        ///   Recherche une chaîne localisée semblable à User simulation &apos;{0}&apos; (ID: {1}) is marked for delete..
        /// </summary>
        internal static string SimulationIsMarkedForDelete {
            get {
                return ResourceManager.GetString("SimulationIsMarkedForDelete", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à {0} {1} task exception has occured.
        /// </summary>
        internal static string SimulationTaskException {
            get {
                return ResourceManager.GetString("SimulationTaskException", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start of simulation &apos;{0}&apos; purge. 
        ///ExpirationDateTime {1} &lt; Now {2} .
        /// </summary>
        internal static string StartOfSimulationPurge {
            get {
                return ResourceManager.GetString("StartOfSimulationPurge", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Start {0} task.
        /// </summary>
        internal static string StartSimulationTask {
            get {
                return ResourceManager.GetString("StartSimulationTask", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Recherche une chaîne localisée semblable à Time series {0} can not be saved because the data union of time series {0} and {1} is empty..
        /// </summary>
        internal static string TimeSeriesCantBeSaveSourceIsNull {
            get {
                return ResourceManager.GetString("TimeSeriesCantBeSaveSourceIsNull", resourceCulture);
            }
        }
    }
}
