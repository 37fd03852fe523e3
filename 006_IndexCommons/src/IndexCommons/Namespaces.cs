// Namespaces that files import without using anything from them; a namespace reaches other
// assemblies only with a type in it.
namespace IndexCommons.Tools { internal static class NamespaceMarker { } }
namespace IndexCommons.Helpers { internal static class NamespaceMarker { } }
namespace IndexCommons.Extensions { internal static class NamespaceMarker { } }
namespace IndexCommons.Lucene.Helpers { internal static class NamespaceMarker { } }
namespace IndexCommons.Logging { internal static class NamespaceMarker { } }
namespace IndexCommons.IO { internal static class NamespaceMarker { } }
namespace IndexCommons.Typewriter { internal static class NamespaceMarker { } }
namespace IndexCommons.WCFHelper { internal static class NamespaceMarker { } }
namespace IndexCommons.Indexer.ChatHelper { internal static class NamespaceMarker { } }
namespace IndexCommons.Stemmers { internal static class NamespaceMarker { } }
namespace IndexCommons.AbstractClassesInterfaces { internal static class NamespaceMarker { } }
namespace IndexCommons.Utils.Transcription { internal static class NamespaceMarker { } }
namespace ChatCmd.IndexDocument { internal static class NamespaceMarker { } }
