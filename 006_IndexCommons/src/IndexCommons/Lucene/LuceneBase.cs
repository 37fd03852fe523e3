/*
 * Holds the folder layout of three Lucene indexes under one base path and opens a searcher on any
 * of them. The constructor fixes the MainIndex, MediaIndex and CompressedIndex subfolders and maps
 * each IndexType to its folder. InitializeFolders creates the folders. GetSearcher opens the
 * directory, a reader and an IndexSearcher and returns all three in a LuceneAccess.
 */
using IndexCommons.Models;
using IndexCommons.Parser;
using IndexCommons.Utils;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Util;
using System;
using System.Collections.Generic;
using System.IO;

namespace IndexCommons.Lucene
{
    public class LuceneBase
    {
        public string CompressedIndexPath { get; private set; }
        public string DocumentIndexPath { get; private set; }
        public string MediaIndexPath { get; private set; }

        /// <summary>
        /// Only Document, Media and Compressed have entries, so GetSearcher(IndexType) throws
        /// KeyNotFoundException for any other type.
        /// </summary>
        protected Dictionary<IndexType, string> PathByIndexType { get; private set; }

        /// <summary>
        /// Directory.CreateDirectory leaves existing folders untouched, so this can run on every
        /// start.
        /// </summary>
        public void InitializeFolders()
        {
            Directory.CreateDirectory(CompressedIndexPath);
            Directory.CreateDirectory(DocumentIndexPath);
            Directory.CreateDirectory(MediaIndexPath);
        }

        public LuceneBase(string basePath)
        {
            DocumentIndexPath = Path.Combine(basePath, "MainIndex");
            MediaIndexPath = Path.Combine(basePath, "MediaIndex");
            CompressedIndexPath = Path.Combine(basePath, "CompressedIndex");
            PathByIndexType = new Dictionary<IndexType, string>()
            {
                { IndexType.Document, DocumentIndexPath },
                { IndexType.Media, MediaIndexPath },
                {IndexType.Compressed, CompressedIndexPath },
            };
        }

        public LuceneAccess GetSearcher(IndexType type)
        {
            return GetSearcher(PathByIndexType[type]);
        }

        /// <summary>
        /// The directory and reader stay open inside the returned LuceneAccess and are not closed
        /// here. The reader sees the index as it was last committed when opened.
        /// </summary>
        public LuceneAccess GetSearcher(string path)
        {
            long sizeOfIndex = DirectoryHelper.GetDirectorySize(path);
            long memoryAvaiableBytes = MemoryInfo.GetAvailableMemory();                    

            global::Lucene.Net.Store.FSDirectory dir = null;
            dir = global::Lucene.Net.Store.FSDirectory.Open(path);
            
            global::Lucene.Net.Index.DirectoryReader reader = global::Lucene.Net.Index.DirectoryReader.Open(dir);
            global::Lucene.Net.Search.IndexSearcher indexSearcher = new global::Lucene.Net.Search.IndexSearcher(reader);

            return new LuceneAccess(dir, reader, indexSearcher);
        }
    }
}
