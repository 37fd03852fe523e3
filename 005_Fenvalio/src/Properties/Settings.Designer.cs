namespace Fenvalio.Properties {
    
    
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Settings {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Settings() {
        }
        
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenvalio.Properties.Settings", typeof(Settings).Assembly);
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
        
        public static string Settings_About {
            get {
                return ResourceManager.GetString("Settings_About", resourceCulture);
            }
        }
        
        public static string Settings_Accessibility {
            get {
                return ResourceManager.GetString("Settings_Accessibility", resourceCulture);
            }
        }
        
        public static string Settings_AccessibilityFontSizeInformation {
            get {
                return ResourceManager.GetString("Settings_AccessibilityFontSizeInformation", resourceCulture);
            }
        }
        
        public static string Settings_AccessibilityLanguageInformation {
            get {
                return ResourceManager.GetString("Settings_AccessibilityLanguageInformation", resourceCulture);
            }
        }

        public static string Settings_ActivateAI {
            get {
                return ResourceManager.GetString("Settings_ActivateAI", resourceCulture);
            }
        }

        public static string Settings_AddExtension {
            get {
                return ResourceManager.GetString("Settings_AddExtension", resourceCulture);
            }
        }
        
        public static string Settings_AddFolder {
            get {
                return ResourceManager.GetString("Settings_AddFolder", resourceCulture);
            }
        }
        
        public static string Settings_AdditionalTypesIntro {
            get {
                return ResourceManager.GetString("Settings_AdditionalTypesIntro", resourceCulture);
            }
        }
        
        public static string Settings_AdvancedSearchLabel {
            get {
                return ResourceManager.GetString("Settings_AdvancedSearchLabel", resourceCulture);
            }
        }
        
        public static string Settings_AdvancedSearchSetting {
            get {
                return ResourceManager.GetString("Settings_AdvancedSearchSetting", resourceCulture);
            }
        }
        
        public static string Settings_AIInformationLink {
            get {
                return ResourceManager.GetString("Settings_AIInformationLink", resourceCulture);
            }
        }

        public static string Settings_AIProvider {
            get {
                return ResourceManager.GetString("Settings_AIProvider", resourceCulture);
            }
        }

        public static string Settings_Anthropic {
            get {
                return ResourceManager.GetString("Settings_Anthropic", resourceCulture);
            }
        }

        public static string Settings_APIKey {
            get {
                return ResourceManager.GetString("Settings_APIKey", resourceCulture);
            }
        }

        public static string Settings_Attributions {
            get {
                return ResourceManager.GetString("Settings_Attributions", resourceCulture);
            }
        }
        
        public static string Settings_Audio {
            get {
                return ResourceManager.GetString("Settings_Audio", resourceCulture);
            }
        }
        
        public static string Settings_AuthorizationHeaderName {
            get {
                return ResourceManager.GetString("Settings_AuthorizationHeaderName", resourceCulture);
            }
        }
        
        public static string Settings_AuthorizationHeaderValue {
            get {
                return ResourceManager.GetString("Settings_AuthorizationHeaderValue", resourceCulture);
            }
        }
        
        public static string Settings_AutomaticUpdatesEnable {
            get {
                return ResourceManager.GetString("Settings_AutomaticUpdatesEnable", resourceCulture);
            }
        }
        
        public static string Settings_AutomaticUpdatesIntro {
            get {
                return ResourceManager.GetString("Settings_AutomaticUpdatesIntro", resourceCulture);
            }
        }
        
        public static string Settings_AutomaticUpdatesTitle {
            get {
                return ResourceManager.GetString("Settings_AutomaticUpdatesTitle", resourceCulture);
            }
        }
        
        public static string Settings_Cancel {
            get {
                return ResourceManager.GetString("Settings_Cancel", resourceCulture);
            }
        }
        
        public static string Settings_Compressed {
            get {
                return ResourceManager.GetString("Settings_Compressed", resourceCulture);
            }
        }
        
        public static string Settings_ConfigureTextFormats {
            get {
                return ResourceManager.GetString("Settings_ConfigureTextFormats", resourceCulture);
            }
        }
        
        public static string Settings_ContinuePending {
            get {
                return ResourceManager.GetString("Settings_ContinuePending", resourceCulture);
            }
        }
        
        public static string Settings_Copyright {
            get {
                return ResourceManager.GetString("Settings_Copyright", resourceCulture);
            }
        }
        
        public static string Settings_Days {
            get {
                return ResourceManager.GetString("Settings_Days", resourceCulture);
            }
        }
        
        public static string Settings_Document {
            get {
                return ResourceManager.GetString("Settings_Document", resourceCulture);
            }
        }
        
        public static string Settings_eBook {
            get {
                return ResourceManager.GetString("Settings_eBook", resourceCulture);
            }
        }

        public static string Settings_ExamplesPerResult {
            get {
                return ResourceManager.GetString("Settings_ExamplesPerResult", resourceCulture);
            }
        }

        public static string Settings_Excel {
            get {
                return ResourceManager.GetString("Settings_Excel", resourceCulture);
            }
        }
        
        public static string Settings_FileFormats {
            get {
                return ResourceManager.GetString("Settings_FileFormats", resourceCulture);
            }
        }
        
        public static string Settings_FileTypeCustomizationWindowTitle {
            get {
                return ResourceManager.GetString("Settings_FileTypeCustomizationWindowTitle", resourceCulture);
            }
        }
        
        public static string Settings_FileTypeInformation {
            get {
                return ResourceManager.GetString("Settings_FileTypeInformation", resourceCulture);
            }
        }
        
        public static string Settings_FolderInformation {
            get {
                return ResourceManager.GetString("Settings_FolderInformation", resourceCulture);
            }
        }
        
        public static string Settings_Folders {
            get {
                return ResourceManager.GetString("Settings_Folders", resourceCulture);
            }
        }
        
        public static string Settings_FolderSelection {
            get {
                return ResourceManager.GetString("Settings_FolderSelection", resourceCulture);
            }
        }
        
        public static string Settings_FolderSelectionInformation {
            get {
                return ResourceManager.GetString("Settings_FolderSelectionInformation", resourceCulture);
            }
        }

        public static string Settings_FontSizeLabel {
            get {
                return ResourceManager.GetString("Settings_FontSizeLabel", resourceCulture);
            }
        }

        public static string Settings_FontSizeSampleText {
            get {
                return ResourceManager.GetString("Settings_FontSizeSampleText", resourceCulture);
            }
        }

        public static string Settings_GoogleGemini {
            get {
                return ResourceManager.GetString("Settings_GoogleGemini", resourceCulture);
            }
        }
        
        public static string Settings_Hours {
            get {
                return ResourceManager.GetString("Settings_Hours", resourceCulture);
            }
        }
        
        public static string Settings_Html {
            get {
                return ResourceManager.GetString("Settings_Html", resourceCulture);
            }
        }
        
        public static string Settings_Image {
            get {
                return ResourceManager.GetString("Settings_Image", resourceCulture);
            }
        }
        
        public static string Settings_Indexer {
            get {
                return ResourceManager.GetString("Settings_Indexer", resourceCulture);
            }
        }
        
        public static string Settings_IndexerAlreadyIndexing {
            get {
                return ResourceManager.GetString("Settings_IndexerAlreadyIndexing", resourceCulture);
            }
        }
        
        public static string Settings_IndexerDeleteInterval {
            get {
                return ResourceManager.GetString("Settings_IndexerDeleteInterval", resourceCulture);
            }
        }
        
        public static string Settings_IndexerIntro {
            get {
                return ResourceManager.GetString("Settings_IndexerIntro", resourceCulture);
            }
        }
        
        public static string Settings_IndexerNotRunning {
            get {
                return ResourceManager.GetString("Settings_IndexerNotRunning", resourceCulture);
            }
        }
        
        public static string Settings_IndexerUpdateInterval {
            get {
                return ResourceManager.GetString("Settings_IndexerUpdateInterval", resourceCulture);
            }
        }
        
        public static string Settings_IndexOnTheFly {
            get {
                return ResourceManager.GetString("Settings_IndexOnTheFly", resourceCulture);
            }
        }
        
        public static string Settings_Information {
            get {
                return ResourceManager.GetString("Settings_Information", resourceCulture);
            }
        }
        
        public static string Settings_LanguageLabel {
            get {
                return ResourceManager.GetString("Settings_LanguageLabel", resourceCulture);
            }
        }
        
        public static string Settings_LibreOfficeNecessary {
            get {
                return ResourceManager.GetString("Settings_LibreOfficeNecessary", resourceCulture);
            }
        }
        
        public static string Settings_Media {
            get {
                return ResourceManager.GetString("Settings_Media", resourceCulture);
            }
        }
        
        public static string Settings_Model {
            get {
                return ResourceManager.GetString("Settings_Model", resourceCulture);
            }
        }
        
        public static string Settings_Month {
            get {
                return ResourceManager.GetString("Settings_Month", resourceCulture);
            }
        }
        
        public static string Settings_Never {
            get {
                return ResourceManager.GetString("Settings_Never", resourceCulture);
            }
        }
        
        public static string Settings_NewTextFileExtension {
            get {
                return ResourceManager.GetString("Settings_NewTextFileExtension", resourceCulture);
            }
        }
        
        public static string Settings_NoExample {
            get {
                return ResourceManager.GetString("Settings_NoExample", resourceCulture);
            }
        }
        
        public static string Settings_OK {
            get {
                return ResourceManager.GetString("Settings_OK", resourceCulture);
            }
        }

        public static string Settings_Ollama {
            get {
                return ResourceManager.GetString("Settings_Ollama", resourceCulture);
            }
        }

        public static string Settings_OnlyIndexIfComputerIsIdle {
            get {
                return ResourceManager.GetString("Settings_OnlyIndexIfComputerIsIdle", resourceCulture);
            }
        }
        
        public static string Settings_OnlyIndexIfComputerNotOnBattery {
            get {
                return ResourceManager.GetString("Settings_OnlyIndexIfComputerNotOnBattery", resourceCulture);
            }
        }

        public static string Settings_OpenAI {
            get {
                return ResourceManager.GetString("Settings_OpenAI", resourceCulture);
            }
        }

        public static string Settings_Fenvalio {
            get {
                return ResourceManager.GetString("Settings_Fenvalio", resourceCulture);
            }
        }
        
        public static string Settings_Paused {
            get {
                return ResourceManager.GetString("Settings_Paused", resourceCulture);
            }
        }
        
        public static string Settings_PausePending {
            get {
                return ResourceManager.GetString("Settings_PausePending", resourceCulture);
            }
        }
        
        public static string Settings_PDF {
            get {
                return ResourceManager.GetString("Settings_PDF", resourceCulture);
            }
        }
        
        public static string Settings_Powerpoint {
            get {
                return ResourceManager.GetString("Settings_Powerpoint", resourceCulture);
            }
        }
        
        public static string Settings_RebootForSettingsChange {
            get {
                return ResourceManager.GetString("Settings_RebootForSettingsChange", resourceCulture);
            }
        }
        
        public static string Settings_ReindexChanges {
            get {
                return ResourceManager.GetString("Settings_ReindexChanges", resourceCulture);
            }
        }
        
        public static string Settings_ReindexFull {
            get {
                return ResourceManager.GetString("Settings_ReindexFull", resourceCulture);
            }
        }
        
        public static string Settings_ResultsPerPage {
            get {
                return ResourceManager.GetString("Settings_ResultsPerPage", resourceCulture);
            }
        }
        
        public static string Settings_RoughCost {
            get {
                return ResourceManager.GetString("Settings_RoughCost", resourceCulture);
            }
        }
        
        public static string Settings_Running {
            get {
                return ResourceManager.GetString("Settings_Running", resourceCulture);
            }
        }
        
        public static string Settings_Save {
            get {
                return ResourceManager.GetString("Settings_Save", resourceCulture);
            }
        }
        
        public static string Settings_Search {
            get {
                return ResourceManager.GetString("Settings_Search", resourceCulture);
            }
        }
        
        public static string Settings_ServerBaseURL {
            get {
                return ResourceManager.GetString("Settings_ServerBaseURL", resourceCulture);
            }
        }
        
        public static string Settings_ShowDefaultFieldSelector {
            get {
                return ResourceManager.GetString("Settings_ShowDefaultFieldSelector", resourceCulture);
            }
        }
        
        public static string Settings_ShowLastSearchesList {
            get {
                return ResourceManager.GetString("Settings_ShowLastSearchesList", resourceCulture);
            }
        }
        
        public static string Settings_StartPending {
            get {
                return ResourceManager.GetString("Settings_StartPending", resourceCulture);
            }
        }
        
        public static string Settings_Status {
            get {
                return ResourceManager.GetString("Settings_Status", resourceCulture);
            }
        }
        
        public static string Settings_StatusIndexer {
            get {
                return ResourceManager.GetString("Settings_StatusIndexer", resourceCulture);
            }
        }
        
        public static string Settings_StatusIntro {
            get {
                return ResourceManager.GetString("Settings_StatusIntro", resourceCulture);
            }
        }
        
        public static string Settings_StatusItemsDocuments {
            get {
                return ResourceManager.GetString("Settings_StatusItemsDocuments", resourceCulture);
            }
        }
        
        public static string Settings_StatusItemsMedia {
            get {
                return ResourceManager.GetString("Settings_StatusItemsMedia", resourceCulture);
            }
        }
        
        public static string Settings_StatusService {
            get {
                return ResourceManager.GetString("Settings_StatusService", resourceCulture);
            }
        }
        
        public static string Settings_StatusStartIndexer {
            get {
                return ResourceManager.GetString("Settings_StatusStartIndexer", resourceCulture);
            }
        }
        
        public static string Settings_StatusStopIndexer {
            get {
                return ResourceManager.GetString("Settings_StatusStopIndexer", resourceCulture);
            }
        }
        
        public static string Settings_Stopped {
            get {
                return ResourceManager.GetString("Settings_Stopped", resourceCulture);
            }
        }
        
        public static string Settings_StopPending {
            get {
                return ResourceManager.GetString("Settings_StopPending", resourceCulture);
            }
        }

        public static string Settings_SummaryChat {
            get {
                return ResourceManager.GetString("Settings_SummaryChat", resourceCulture);
            }
        }

        public static string Settings_Text {
            get {
                return ResourceManager.GetString("Settings_Text", resourceCulture);
            }
        }
        
        public static string Settings_TextExtensionErrorAlreadyExists {
            get {
                return ResourceManager.GetString("Settings_TextExtensionErrorAlreadyExists", resourceCulture);
            }
        }
        
        public static string Settings_TextExtensionErrorMaxLength {
            get {
                return ResourceManager.GetString("Settings_TextExtensionErrorMaxLength", resourceCulture);
            }
        }
        
        public static string Settings_TextExtensionErrorNoWhitespaces {
            get {
                return ResourceManager.GetString("Settings_TextExtensionErrorNoWhitespaces", resourceCulture);
            }
        }
        
        public static string Settings_TextExtensionErrorReservedCharacters {
            get {
                return ResourceManager.GetString("Settings_TextExtensionErrorReservedCharacters", resourceCulture);
            }
        }
        
        public static string Settings_TextFileTypesIntroduction {
            get {
                return ResourceManager.GetString("Settings_TextFileTypesIntroduction", resourceCulture);
            }
        }
        
        public static string Settings_TextFileTypesWindowTitle {
            get {
                return ResourceManager.GetString("Settings_TextFileTypesWindowTitle", resourceCulture);
            }
        }
        
        public static string Settings_UpdatesTitle {
            get {
                return ResourceManager.GetString("Settings_UpdatesTitle", resourceCulture);
            }
        }

        public static string Settings_UseRecommendedModel {
            get {
                return ResourceManager.GetString("Settings_UseRecommendedModel", resourceCulture);
            }
        }

        public static string Settings_Version {
            get {
                return ResourceManager.GetString("Settings_Version", resourceCulture);
            }
        }
        
        public static string Settings_Video {
            get {
                return ResourceManager.GetString("Settings_Video", resourceCulture);
            }
        }

        public static string Settings_WarningAI {
            get {
                return ResourceManager.GetString("Settings_WarningAI", resourceCulture);
            }
        }
        
        public static string Settings_Weeks {
            get {
                return ResourceManager.GetString("Settings_Weeks", resourceCulture);
            }
        }
        
        public static string Settings_WindowTitle {
            get {
                return ResourceManager.GetString("Settings_WindowTitle", resourceCulture);
            }
        }
        
        public static string Settings_Word {
            get {
                return ResourceManager.GetString("Settings_Word", resourceCulture);
            }
        }
    }
}
