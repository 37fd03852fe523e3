namespace Fenvalio.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class UpdateInfoWindow {
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal UpdateInfoWindow() {
        }

        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if ((resourceMan == null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenvalio.Properties.UpdateInfoWindow", typeof(UpdateInfoWindow).Assembly);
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
        
        /// <summary>
        ///   Looks up a localized string similar to Free update available!.
        /// </summary>
        public static string UpdateInfoWindow_FreeUpdateAvailable {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_FreeUpdateAvailable", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update later.
        /// </summary>
        public static string UpdateInfoWindow_UpdateLater {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_UpdateLater", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to No, thanks.
        /// </summary>
        public static string UpdateInfoWindow_UpdateNoThanks {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_UpdateNoThanks", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Update now.
        /// </summary>
        public static string UpdateInfoWindow_UpdateNow {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_UpdateNow", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to See list of fixes and changes.
        /// </summary>
        public static string UpdateInfoWindow_WhatsNew {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_WhatsNew", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to Information.
        /// </summary>
        public static string UpdateInfoWindow_WindowTitle {
            get {
                return ResourceManager.GetString("UpdateInfoWindow_WindowTitle", resourceCulture);
            }
        }
    }
}
