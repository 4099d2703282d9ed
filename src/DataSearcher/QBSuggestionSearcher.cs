/*
 * Serves word suggestions from a second Lucene index kept in a SuggestionIndex folder inside the
 * main index directory. InitializeComponents opens that index read-only and creates a parser over
 * the "word" field and a result set sharing the reader. SearchSuggestions runs a query for the
 * typed text and stores up to count hit ids in that result set. GetEnumerator hands the result set
 * out, and it yields the words in score order. ReleaseComponents disposes the result set, searcher
 * and reader in that order.
 */
using System;
using System.IO;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Version = Lucene.Net.Util.Version;

namespace QBSearchIndexer.DataSearcher
{
    public class QBSuggestionSearcher : IIndexSearcher
    {
        private IndexReader _reader;
        private string _indexDirectory = string.Empty;
        private IndexSearcher _searcher;
        private QueryParser _parser;
        private QBSuggestionSearcherResultSet _resultSetIterator;

        public QBSuggestionSearcher(string companyFileLocation)
        {
            // For example, "C:\data\file" gives "C:\data\file.SearchIndex\SuggestionIndex".
            _indexDirectory = companyFileLocation + ".SearchIndex\\SuggestionIndex";
        }

        public bool IsIndexValid()
        {
            // Reports false both when no index exists and when opening the directory throws; the
            // exception is only logged.
            var isSuccess = false;
            Lucene.Net.Store.Directory directory = null;
            try
            {
                directory = FSDirectory.Open(_indexDirectory);
                isSuccess = IndexReader.IndexExists(directory);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in IsIndexValid of QBSuggestionSearcher");
                Logger.Log(ex);
            }
            finally
            {
                if (directory != null)
                {
                    try
                    {
                        directory.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Exception raised in IsIndexValid of QBSuggestionSearcher in finally block");
                        Logger.Log(ex);
                    }
                }
            }

            return isSuccess;
        }

        public void InitializeComponents()
        {
            try
            {
                var directoryInfo = new DirectoryInfo(_indexDirectory);
                // The true argument opens the reader read-only.
                _reader = IndexReader.Open(FSDirectory.Open(directoryInfo), true);
                _searcher = new IndexSearcher(_reader);
                // Unqualified query terms search the "word" field.
                _parser = new QueryParser(Version.LUCENE_30, "word", new StandardAnalyzer(Version.LUCENE_30));
                _resultSetIterator = new QBSuggestionSearcherResultSet(_reader);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeComponents of QBSuggestionSearcher");
                Logger.Log(ex);
                throw ex;
            }
        }

        public bool SearchSuggestions(string text, int count)
        {
            var isSuccess = true;
            try
            {
                // Drops the hits of an earlier search before this one fills the list.
                _resultSetIterator.InitializeEnumerator();
                // Empty text returns false without searching, leaving the list empty after the
                // reset above. A null text throws NullReferenceException, which is logged and
                // rethrown.
                if (text.Length > 0)
                {
                    // The text is parsed as query syntax, so characters such as ':' or '(' carry
                    // meaning. Unbalanced syntax throws ParseException, which is rethrown.
                    var query = _parser.Parse(text);

                    // Returns at most count top hits by score. TotalHits can exceed count, but
                    // only the returned ScoreDocs are copied.
                    _resultSetIterator.SuggestionResultDocs = _searcher.Search(query, count);
                    if (_resultSetIterator.SuggestionResultDocs.TotalHits > 0)
                    {
                        var documents = _resultSetIterator.SuggestionResultDocs.ScoreDocs;
                        foreach (var doc in documents)
                        {
                            // Ids are appended in score order, which is the order the enumerator
                            // yields them.
                            _resultSetIterator.ResultDocIdList.Add(doc.Doc);
                        }
                    }
                }
                else
                {
                    isSuccess = false;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in SearchSuggestions of QBSuggestionSearcher");
                Logger.Log(ex);
                throw ex;
            }

            // True means a search ran, even if it found nothing.
            return isSuccess;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return _resultSetIterator;
        }

        public void ReleaseComponents()
        {
            try
            {
                if (_resultSetIterator != null)
                {
                    _resultSetIterator.Dispose();
                    // The reference is dropped here, so GetEnumerator returns null until
                    // InitializeComponents runs again.
                    _resultSetIterator = null;
                }
                _parser = null;
                if (_searcher != null)
                {
                    _searcher.Dispose();
                    _searcher = null;
                }
                if (_reader != null)
                {
                    _reader.Dispose();
                    _reader = null;
                }
            }
            catch (Exception ex)
            {
                // Failures while releasing are only logged, so this method does not throw.
                Logger.Log("Exception raised in SearchSuggestions of QBSuggestionSearcher");
                Logger.Log(ex);
            }
        }
    }
}
