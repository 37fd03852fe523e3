namespace Fenvalio.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Tooltips {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Tooltips() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenvalio.Properties.Tooltips", typeof(Tooltips).Assembly);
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
        
        public static string Tooltips_ChatShortcut {
            get {
                return ResourceManager.GetString("Tooltips_ChatShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_ChatText {
            get {
                return ResourceManager.GetString("Tooltips_ChatText", resourceCulture);
            }
        }
        
        public static string Tooltips_ChatTitle {
            get {
                return ResourceManager.GetString("Tooltips_ChatTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_CopyShortcut {
            get {
                return ResourceManager.GetString("Tooltips_CopyShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_CopyText {
            get {
                return ResourceManager.GetString("Tooltips_CopyText", resourceCulture);
            }
        }
        
        public static string Tooltips_CopyTitle {
            get {
                return ResourceManager.GetString("Tooltips_CopyTitle", resourceCulture);
            }
        }

        public static string Tooltips_DeleteChatText {
            get {
                return ResourceManager.GetString("Tooltips_DeleteChatText", resourceCulture);
            }
        }

        public static string Tooltips_DeleteChatTitle {
            get {
                return ResourceManager.GetString("Tooltips_DeleteChatTitle", resourceCulture);
            }
        }

        public static string Tooltips_FilterShortcut {
            get {
                return ResourceManager.GetString("Tooltips_FilterShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_FilterText {
            get {
                return ResourceManager.GetString("Tooltips_FilterText", resourceCulture);
            }
        }
        
        public static string Tooltips_FilterTitle {
            get {
                return ResourceManager.GetString("Tooltips_FilterTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_FixedShortcut {
            get {
                return ResourceManager.GetString("Tooltips_FixedShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_FixedText {
            get {
                return ResourceManager.GetString("Tooltips_FixedText", resourceCulture);
            }
        }
        
        public static string Tooltips_FixedTitle {
            get {
                return ResourceManager.GetString("Tooltips_FixedTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_HelpShortcut {
            get {
                return ResourceManager.GetString("Tooltips_HelpShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_HelpText {
            get {
                return ResourceManager.GetString("Tooltips_HelpText", resourceCulture);
            }
        }
        
        public static string Tooltips_HelpTitle {
            get {
                return ResourceManager.GetString("Tooltips_HelpTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_MovementShortcut {
            get {
                return ResourceManager.GetString("Tooltips_MovementShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_MovementText {
            get {
                return ResourceManager.GetString("Tooltips_MovementText", resourceCulture);
            }
        }
        
        public static string Tooltips_MovementTitle {
            get {
                return ResourceManager.GetString("Tooltips_MovementTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_NextFindShortcut {
            get {
                return ResourceManager.GetString("Tooltips_NextFindShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_NextFindText {
            get {
                return ResourceManager.GetString("Tooltips_NextFindText", resourceCulture);
            }
        }
        
        public static string Tooltips_NextFindTitle {
            get {
                return ResourceManager.GetString("Tooltips_NextFindTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_NextPageShortcut {
            get {
                return ResourceManager.GetString("Tooltips_NextPageShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_NextPageText {
            get {
                return ResourceManager.GetString("Tooltips_NextPageText", resourceCulture);
            }
        }
        
        public static string Tooltips_NextPageTitle {
            get {
                return ResourceManager.GetString("Tooltips_NextPageTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_NextResultShortcut {
            get {
                return ResourceManager.GetString("Tooltips_NextResultShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_NextResultText {
            get {
                return ResourceManager.GetString("Tooltips_NextResultText", resourceCulture);
            }
        }
        
        public static string Tooltips_NextResultTitle {
            get {
                return ResourceManager.GetString("Tooltips_NextResultTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_OpenFileText {
            get {
                return ResourceManager.GetString("Tooltips_OpenFileText", resourceCulture);
            }
        }
        
        public static string Tooltips_OpenFileTitle {
            get {
                return ResourceManager.GetString("Tooltips_OpenFileTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_OpenFolderText {
            get {
                return ResourceManager.GetString("Tooltips_OpenFolderText", resourceCulture);
            }
        }
        
        public static string Tooltips_OpenFolderTitle {
            get {
                return ResourceManager.GetString("Tooltips_OpenFolderTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousFindShortcut {
            get {
                return ResourceManager.GetString("Tooltips_PreviousFindShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousFindText {
            get {
                return ResourceManager.GetString("Tooltips_PreviousFindText", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousFindTitle {
            get {
                return ResourceManager.GetString("Tooltips_PreviousFindTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousPageShortcut {
            get {
                return ResourceManager.GetString("Tooltips_PreviousPageShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousPageText {
            get {
                return ResourceManager.GetString("Tooltips_PreviousPageText", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousPageTitle {
            get {
                return ResourceManager.GetString("Tooltips_PreviousPageTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousResultShortcut {
            get {
                return ResourceManager.GetString("Tooltips_PreviousResultShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousResultText {
            get {
                return ResourceManager.GetString("Tooltips_PreviousResultText", resourceCulture);
            }
        }
        
        public static string Tooltips_PreviousResultTitle {
            get {
                return ResourceManager.GetString("Tooltips_PreviousResultTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_ProportionalShortcut {
            get {
                return ResourceManager.GetString("Tooltips_ProportionalShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_ProportionalText {
            get {
                return ResourceManager.GetString("Tooltips_ProportionalText", resourceCulture);
            }
        }
        
        public static string Tooltips_ProportionalTitle {
            get {
                return ResourceManager.GetString("Tooltips_ProportionalTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_SelectionShortcut {
            get {
                return ResourceManager.GetString("Tooltips_SelectionShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_SelectionText {
            get {
                return ResourceManager.GetString("Tooltips_SelectionText", resourceCulture);
            }
        }
        
        public static string Tooltips_SelectionTitle {
            get {
                return ResourceManager.GetString("Tooltips_SelectionTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_SettingsShortcut {
            get {
                return ResourceManager.GetString("Tooltips_SettingsShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_SettingsText {
            get {
                return ResourceManager.GetString("Tooltips_SettingsText", resourceCulture);
            }
        }
        
        public static string Tooltips_SettingsTitle {
            get {
                return ResourceManager.GetString("Tooltips_SettingsTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_SimilarityShortcut {
            get {
                return ResourceManager.GetString("Tooltips_SimilarityShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_SimilarityText {
            get {
                return ResourceManager.GetString("Tooltips_SimilarityText", resourceCulture);
            }
        }
        
        public static string Tooltips_SimilarityTitle {
            get {
                return ResourceManager.GetString("Tooltips_SimilarityTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_SubmitShortcut {
            get {
                return ResourceManager.GetString("Tooltips_SubmitShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_SubmitText {
            get {
                return ResourceManager.GetString("Tooltips_SubmitText", resourceCulture);
            }
        }
        
        public static string Tooltips_SubmitTitle {
            get {
                return ResourceManager.GetString("Tooltips_SubmitTitle", resourceCulture);
            }
        }

        public static string Tooltips_SummaryShortcut {
            get {
                return ResourceManager.GetString("Tooltips_SummaryShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_SummaryText {
            get {
                return ResourceManager.GetString("Tooltips_SummaryText", resourceCulture);
            }
        }
        
        public static string Tooltips_SummaryTitle {
            get {
                return ResourceManager.GetString("Tooltips_SummaryTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_WarningShortcut {
            get {
                return ResourceManager.GetString("Tooltips_WarningShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_WarningText {
            get {
                return ResourceManager.GetString("Tooltips_WarningText", resourceCulture);
            }
        }
        
        public static string Tooltips_WarningTitle {
            get {
                return ResourceManager.GetString("Tooltips_WarningTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomInShortcut {
            get {
                return ResourceManager.GetString("Tooltips_ZoomInShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomInText {
            get {
                return ResourceManager.GetString("Tooltips_ZoomInText", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomInTitle {
            get {
                return ResourceManager.GetString("Tooltips_ZoomInTitle", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomOutShortcut {
            get {
                return ResourceManager.GetString("Tooltips_ZoomOutShortcut", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomOutText {
            get {
                return ResourceManager.GetString("Tooltips_ZoomOutText", resourceCulture);
            }
        }
        
        public static string Tooltips_ZoomOutTitle {
            get {
                return ResourceManager.GetString("Tooltips_ZoomOutTitle", resourceCulture);
            }
        }
    }
}
