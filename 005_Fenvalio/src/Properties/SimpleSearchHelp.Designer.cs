namespace Fenvalio.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class SimpleSearchHelp {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal SimpleSearchHelp() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenvalio.Properties.SimpleSearchHelp", typeof(SimpleSearchHelp).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        public static string SimpleSearchHelp_ExampleHeader {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_ExampleHeader", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_FinalNote {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_FinalNote", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Query1Example {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Query1Example", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Query1Term {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Query1Term", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Query2Example {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Query2Example", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Query2Term {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Query2Term", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Subtitle {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Subtitle", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_TermHeader {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_TermHeader", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_Title {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_Title", resourceCulture);
            }
        }
        
        public static string SimpleSearchHelp_WindowTitle {
            get {
                return ResourceManager.GetString("SimpleSearchHelp_WindowTitle", resourceCulture);
            }
        }
    }
}
