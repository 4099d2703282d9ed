/*
 * Indexer contract over a Lucene analyzer and writer: initialize with a file location, feed
 * objects, then finish.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Index;

namespace QBSearchIndexer
{
    public interface IDataIndexer
    {
        Analyzer Analyzer { get; set; }
        IndexWriter Writer { get; set; }
        void InitializeIndexer(string companyFileLocation);
        void IndexData(object obj);
        void FinishIndexing();
    }
}
