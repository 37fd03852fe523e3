// Namespaces that files import without using anything from them.
namespace IndexCommons.Tools { }
namespace IndexCommons.Helpers { }
namespace IndexCommons.Extensions { }
namespace IndexCommons.Lucene.Helpers { }
namespace IndexCommons.Logging { }
namespace IndexCommons.IO { }
namespace IndexCommons.Typewriter { }
namespace IndexCommons.WCFHelper { }
namespace IndexCommons.Indexer.ChatHelper { }
namespace IndexCommons.Stemmers { }
namespace IndexCommons.AbstractClassesInterfaces { }
namespace IndexCommons.Utils.Transcription { }
namespace ChatCmd.IndexDocument { }
