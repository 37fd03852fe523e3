/*
 * Bundles the directory, analyzer and index writer used for writing. Dispose releases the writer
 * first, because it works on the other two, and then releases the analyzer and the directory.
 */
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.Store;
using System;

namespace IndexCommons.Models
{
    public class LuceneWriterAccess : IDisposable
    {
        public FSDirectory Directory { get; private set; }
        public StandardAnalyzer Analyzer { get; private set; }
        public IndexWriter Writer { get; private set; }

        public LuceneWriterAccess(FSDirectory dir, StandardAnalyzer analyzer, IndexWriter writer)
        {
            Directory = dir;
            Analyzer = analyzer;
            Writer = writer;
        }

        public void Dispose()
        {
            Writer.Dispose();
            Analyzer.Dispose();
            Directory.Dispose();
        }
    }
}
