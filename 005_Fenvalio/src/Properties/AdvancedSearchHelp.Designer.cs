namespace Fenvalio.Properties {
    using System;
    
    
    /// <summary>
    ///   Eine stark typisierte Ressourcenklasse zum Suchen von lokalisierten Zeichenfolgen usw.
    /// </summary>
    // Diese Klasse wurde von der StronglyTypedResourceBuilder automatisch generiert
    // -Klasse über ein Tool wie ResGen oder Visual Studio automatisch generiert.
    // Um einen Member hinzuzufügen oder zu entfernen, bearbeiten Sie die .ResX-Datei und führen Sie dann ResGen
    // mit der /str-Option erneut aus, oder Sie erstellen Ihr VS-Projekt neu.
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class AdvancedSearchHelp {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal AdvancedSearchHelp() {
        }
        
        /// <summary>
        ///   Gibt die zwischengespeicherte ResourceManager-Instanz zurück, die von dieser Klasse verwendet wird.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Fenvalio.Properties.AdvancedSearchHelp", typeof(AdvancedSearchHelp).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Überschreibt die CurrentUICulture-Eigenschaft des aktuellen Threads für alle
        ///   Ressourcenzuordnungen, die diese stark typisierte Ressourcenklasse verwenden.
        /// </summary>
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
        ///   Sucht eine lokalisierte Zeichenfolge, die Example ähnelt.
        /// </summary>
        public static string AdvancedSearchHelp_ExampleHeader {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_ExampleHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die One term may affect other or all are identified. Choose the terms from the respective index, space separated..
        /// </summary>
        public static string AdvancedSearchHelp_FinalNote {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_FinalNote", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Für eine Kombination aus PDF- und PPTX-Dokumenten.
        /// </summary>
        public static string AdvancedSearchHelp_Query10Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query10Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File extension in query für Extensions Index: .
        /// </summary>
        public static string AdvancedSearchHelp_Query10Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query10Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  For a combination of PDF and PPTX documents.
        /// </summary>
        public static string AdvancedSearchHelp_Query11Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query11Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File extension in query for Subfolder Index: .
        /// </summary>
        public static string AdvancedSearchHelp_Query11Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query11Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Herr.
        /// </summary>
        public static string AdvancedSearchHelp_Query12Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query12Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Mr..
        /// </summary>
        public static string AdvancedSearchHelp_Query12Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query12Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Pages with the term Mr. Exact match (Default)..
        /// </summary>
        public static string AdvancedSearchHelp_Query13Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query13Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die A term in quotation is looked for in the document exactly. final dot will be ignored. Dots may be used in quotation..
        /// </summary>
        public static string AdvancedSearchHelp_Query13Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query13Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Für eine Kombination aus PDF- und PPTX-Dokumenten.
        /// </summary>
        public static string AdvancedSearchHelp_Query14Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query14Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Search all subfolder together. Subfolder of the selected index must be selected. In the example all sub folders with the prefix Competion are also searched..
        /// </summary>
        public static string AdvancedSearchHelp_Query14Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query14Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Für eine Kombination aus PDF- und PPTX-Dokumenten.
        /// </summary>
        public static string AdvancedSearchHelp_Query1Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query1Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File extension in query für slides Index: .
        /// </summary>
        public static string AdvancedSearchHelp_Query1Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query1Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Für seltene Karteninformationen.
        /// </summary>
        public static string AdvancedSearchHelp_Query2Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query2Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Notes in query (only for legacy PPTX formatting)..
        /// </summary>
        public static string AdvancedSearchHelp_Query2Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query2Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Der Begriff kommt für die qualitative Analyse in PDF- und PPTX-Dokumenten vor.
        /// </summary>
        public static string AdvancedSearchHelp_Query3Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query3Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Qualatative Index: .
        ///        ReRank Index: ..
        /// </summary>
        public static string AdvancedSearchHelp_Query3Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query3Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Die ersten 5 Seiten in PDF- und PPTX-Dokumenten werden durchsucht.
        /// </summary>
        public static string AdvancedSearchHelp_Query4Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query4Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Page number until which is searched in the word index ..
        /// </summary>
        public static string AdvancedSearchHelp_Query4Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query4Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Seiten des Dokuments von hier bis dort werden durchsucht. Ohne Angabe werden alle durchsucht.
        /// </summary>
        public static string AdvancedSearchHelp_Query5Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query5Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Page number ([min;max]) until which is searched in the word index ..
        /// </summary>
        public static string AdvancedSearchHelp_Query5Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query5Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Mögliche kommt in einem PDF oder einer PPTX auf der Seite 1-5 vor.
        /// </summary>
        public static string AdvancedSearchHelp_Query6Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query6Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die 1-5 : Page: .
        /// </summary>
        public static string AdvancedSearchHelp_Query6Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query6Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  604 kommt in einem PDF oder einer PPTX vor.
        /// </summary>
        public static string AdvancedSearchHelp_Query7Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query7Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Total number of pages: .
        /// </summary>
        public static string AdvancedSearchHelp_Query7Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query7Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Finde alle anderen; auch Dokumente ohne file or meta name: ..
        /// </summary>
        public static string AdvancedSearchHelp_Query8Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query8Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die File extension in query für Dokumeninformationsindex: .
        /// </summary>
        public static string AdvancedSearchHelp_Query8Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query8Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die *  Die letzten 5 Seiten in PDF- und PPTX-Dokumenten werden durchsucht.
        /// </summary>
        public static string AdvancedSearchHelp_Query9Example {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query9Example", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Page number after which is searched in the word index ..
        /// </summary>
        public static string AdvancedSearchHelp_Query9Term {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Query9Term", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Here, you can find out how you can adjust your query, so that the result will meet your requirements..
        /// </summary>
        public static string AdvancedSearchHelp_Subtitle {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Subtitle", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Term.
        /// </summary>
        public static string AdvancedSearchHelp_TermHeader {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_TermHeader", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Advanced Search..
        /// </summary>
        public static string AdvancedSearchHelp_Title {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_Title", resourceCulture);
            }
        }
        
        /// <summary>
        ///   Sucht eine lokalisierte Zeichenfolge, die Advanced Search Help.
        /// </summary>
        public static string AdvancedSearchHelp_WindowTitle {
            get {
                return ResourceManager.GetString("AdvancedSearchHelp_WindowTitle", resourceCulture);
            }
        }
    }
}
