/*
 * Bundles an open index directory, its reader and a searcher for one search session. Dispose
 * closes the reader before the directory it reads from and leaves the searcher itself undisposed.
 */
using Lucene.Net.Index;
using Lucene.Net.Search;
using Lucene.Net.Store;
using System;

namespace IndexCommons.Models
{
    public class LuceneAccess : IDisposable
    {
        public FSDirectory Directory { get; private set; }
        public DirectoryReader Reader { get; private set; }
        public IndexSearcher Searcher { get; private set; }

        public LuceneAccess(FSDirectory dir, DirectoryReader reader, IndexSearcher searcher)
        {
            Directory = dir;
            Reader = reader;
            Searcher = searcher;
        }

        public void Dispose()
        {
            Reader.Dispose();
            Directory.Dispose();
        }
    }
}
