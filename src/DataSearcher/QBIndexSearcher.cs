/*
 * Opens a Lucene index stored next to a given file path and answers keyword searches over it,
 * grouping matching document ids by entity type. InitializeComponents must run before
 * SearchKeyword or GetLastIndexRefreshTime. It opens a read-only reader, builds the query parser
 * and result set, and maps every document id to its entity_type value. SearchKeyword turns the
 * keyword into a bit set of matches, intersects it with optional date and amount range filters,
 * and files each remaining id under its type in the shared result set. GetEnumerator hands that
 * result set out for reading, and ReleaseComponents disposes the result set, searcher and reader.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers;
using Lucene.Net.Search;
using Lucene.Net.Store;
using Lucene.Net.Util;
using Version = Lucene.Net.Util.Version;

namespace QBSearchIndexer.DataSearcher
{
    public class QBIndexSearcher : IIndexSearcher
    {
        private IndexReader _reader;
        private string _indexDirectory = string.Empty;
        private IndexSearcher _searcher;
        private QueryParser _parser;
        /// <summary>
        /// Maps a Lucene document id to its numeric entity type. LoadInitialData fills it once, and
        /// SearchKeyword reads it to bucket each hit.
        /// </summary>
        private Dictionary<int, int> _docIdEntityTypeDict;
        /// <summary>
        /// The same instance is reset on every search and returned by GetEnumerator, so a new
        /// search replaces results that may still be in use.
        /// </summary>
        private QBIndexSearcherResultSet _resultSetIterator;

        public QBIndexSearcher(string companyFileLocation)
        {
            // The index lives in a sibling directory named after the file. For example,
            // "C:\data\file" gives "C:\data\file.SearchIndex".
            _indexDirectory = companyFileLocation + ".SearchIndex";
        }

        public bool IsIndexValid()
        {
            // Reports false both when no index exists and when opening the directory throws; in
            // that case the exception is only logged.
            var isSuccess = false;
            Lucene.Net.Store.Directory directory = null;
            try
            {
                directory = FSDirectory.Open(_indexDirectory);
                isSuccess = IndexReader.IndexExists(directory);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in IsIndexValid of QBIndexSearcher");
                Logger.Log(ex);
            }
            finally
            {
                // The directory handle is disposed whatever the outcome. A failure while disposing
                // is logged and does not replace the result.
                if (directory != null)
                {
                    try
                    {
                        directory.Dispose();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("Exception raised in IsIndexValid of QBIndexSearcher in finally block");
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
                // The true argument opens the reader read-only, so this searcher never changes the
                // index.
                _reader = IndexReader.Open(FSDirectory.Open(directoryInfo), true);
                _searcher = new IndexSearcher(_reader);
                // Unqualified terms in a keyword go to the "cumulative_search_data" field,
                // analysed with the standard analyzer at the Lucene 3.0 compatibility level.
                _parser = new QueryParser(Version.LUCENE_30, "cumulative_search_data", new StandardAnalyzer(Version.LUCENE_30));
                _resultSetIterator = new QBIndexSearcherResultSet(_reader);
                // Lets a query start with a wildcard, such as "*son", which the parser rejects
                // otherwise.
                _parser.AllowLeadingWildcard = true;
                _docIdEntityTypeDict = new Dictionary<int, int>();
                // Must come after the reader is opened and the dictionary created, because it
                // fills the dictionary from the reader.
                LoadInitialData();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeComponents of QBIndexSearcher");
                Logger.Log(ex);
                // Rethrown so the caller learns that the searcher is not usable.
                throw ex;
            }
        }

        public void InitializeDataSecurity(string key, string IV)
        {
            try
            {
                // Sets up the shared DataSecurity instance, which QBIndexSearcherResultSet.Current
                // uses to decrypt each hit's search_data. It must run before results are read.
                DataSecurity.Instance.InitializeDataSecurity(key, IV);
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeDataSecurity of QBIndexSearcher with key, iv");
                Logger.Log(ex);
                throw ex;
            }
        }

        private void LoadInitialData()
        {
            try
            {
                // For each enum value, lists the documents whose entity_type term is that value
                // written as text. For example, a type with value 3 looks up the term "3".
                var entityTypes = Enum.GetValues(typeof(EntityTypes));
                foreach (EntityTypes entityType in entityTypes)
                {
                    var key = (int)entityType;
                    var docId = _reader.TermDocs(new Term("entity_type", key.ToString()));
                    while (docId.Next())
                    {
                        // Dictionary.Add throws on a repeated id, so a document found under two
                        // entity_type terms fails initialization through the catch below.
                        _docIdEntityTypeDict.Add(docId.Doc, key);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in LoadInitialData in QBIndexSearcher");
                Logger.Log(ex);
                throw ex;
            }
        }

        public Dictionary<int, List<int>> SearchKeyword(string keyword, FilterData filter = null)
        {
            try
            {
                Filter dateRangeFilter = null, amountRangeFilter = null;
                DocIdSet dateRangeDocIdSet = null, amountRangeDocIdSet = null;
                // Empties every type bucket first, so hits never carry over from the previous
                // search.
                _resultSetIterator.InitializeEnumerator();
                //Filter Initialization
                //Date Filter
                if (filter != null && (!string.IsNullOrEmpty(filter.FromDate) || !string.IsNullOrEmpty(filter.ToDate)))
                {
                    // With only FromDate, the range is open above and includes FromDate. With only
                    // ToDate, it is open below and includes ToDate. With both, it includes both
                    // ends. The dates are parsed with int.Parse, so a non-numeric string throws
                    // and the search fails.
                    if (!string.IsNullOrEmpty(filter.FromDate) && string.IsNullOrEmpty(filter.ToDate))
                    {
                        dateRangeFilter = NumericRangeFilter.NewIntRange("transaction_date", int.Parse(filter.FromDate), null, true, false);
                    }
                    else if (!string.IsNullOrEmpty(filter.ToDate) && string.IsNullOrEmpty(filter.FromDate))
                    {
                        dateRangeFilter = NumericRangeFilter.NewIntRange("transaction_date", null, int.Parse(filter.ToDate), false, true);
                    }
                    else
                    {
                        dateRangeFilter = NumericRangeFilter.NewIntRange("transaction_date", int.Parse(filter.FromDate), int.Parse(filter.ToDate), true, true);
                    }
                }

                //Amount Filter
                if (filter != null && filter.FilterType != FilterType.None)
                {
                    // Amount2 is the bound for LesserThan (excluded), GreaterThan (excluded) and
                    // EqualTo. Only InBetween uses Amount1, as an inclusive lower bound with
                    // Amount2 as the inclusive upper bound.
                    if (filter.FilterType == FilterType.LesserThan)
                    {
                        // A numeric range filter relies on the same precision step the field was
                        // indexed with, here the default one.
                        amountRangeFilter = NumericRangeFilter.NewFloatRange("amount_amt", NumericUtils.PRECISION_STEP_DEFAULT, null, filter.Amount2, true, false);
                    }
                    else if (filter.FilterType == FilterType.GreaterThan)
                    {
                        amountRangeFilter = NumericRangeFilter.NewFloatRange("amount_amt", NumericUtils.PRECISION_STEP_DEFAULT, filter.Amount2, null, false, true);
                    }
                    else if (filter.FilterType == FilterType.EqualTo)
                    {
                        amountRangeFilter = NumericRangeFilter.NewFloatRange("amount_amt", NumericUtils.PRECISION_STEP_DEFAULT, filter.Amount2, filter.Amount2, true, true);
                    }
                    else if (filter.FilterType == FilterType.InBetween)
                    {
                        amountRangeFilter = NumericRangeFilter.NewFloatRange("amount_amt", NumericUtils.PRECISION_STEP_DEFAULT, filter.Amount1, filter.Amount2, true, true);
                    }
                    else
                    {
                        // Any other filter type fails the whole search through the outer catch.
                        throw new InvalidOperationException("wrong parameter in amount filter");
                    }
                }

                // keyword filter
                var query = _parser.Parse(keyword);
                // Wrapping the query as a filter yields the plain set of matching ids without
                // scoring, which the bit set below can intersect.
                var filteredQuery = new QueryWrapperFilter(query);
                var searchedDocuments = filteredQuery.GetDocIdSet(_reader);
                // Copies the matches into a bit set sized to MaxDoc, which gives every document id
                // a bit.
                var bitSetSearchedDoc = new OpenBitSetDISI(searchedDocuments.Iterator(), _reader.MaxDoc);

                //Applying both the filters
                if (dateRangeFilter != null)
                {
                    dateRangeDocIdSet = dateRangeFilter.GetDocIdSet(_reader);
                    // InPlaceAnd clears every bit that is not also in the range. For example,
                    // matches {2,5,9} and date range {5,9,12} leave {5,9}. The amount filter then
                    // narrows the result the same way.
                    bitSetSearchedDoc.InPlaceAnd(dateRangeDocIdSet.Iterator());
                }
                if (amountRangeFilter != null)
                {
                    amountRangeDocIdSet = amountRangeFilter.GetDocIdSet(_reader);
                    bitSetSearchedDoc.InPlaceAnd(amountRangeDocIdSet.Iterator());
                }

                var resultDocumentSet = bitSetSearchedDoc.Iterator();

                var docId = 0;
                while (resultDocumentSet.NextDoc() != DocIdSetIterator.NO_MORE_DOCS)
                {
                    try
                    {
                        docId = resultDocumentSet.DocID();
                        // An id missing from the type map throws KeyNotFoundException. It is
                        // logged and that id is skipped, so the other hits are still returned.
                        _resultSetIterator.ResultTypeCount[_docIdEntityTypeDict[docId]].Add(docId);
                    }
                    catch (KeyNotFoundException keyError)
                    {
                        Logger.Log("KeyNotFoundException raised in SearchKeyword of QBIndexSearcher");
                        Logger.Log(keyError);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in SearchKeyword of QBIndexSearcher");
                Logger.Log(ex);
                throw ex;
            }

            // Returns the result set's own dictionary, which the next search clears and refills.
            return _resultSetIterator.ResultTypeCount;
        }

        public string GetLastIndexRefreshTime()
        {
            string result = string.Empty;
            try
            {
                // Matches the term the standard analyzer makes from "LastIndexTime" in the
                // SearchDataRefreshTime field.
                var queryParser = new QueryParser(Version.LUCENE_30, "SearchDataRefreshTime",
                                                new StandardAnalyzer(Version.LUCENE_30));
                var query = queryParser.Parse("LastIndexTime");

                // Only the top hit is read. With no hit, the method returns an empty string.
                var topDocs = _searcher.Search(query, 1);
                var scoreDocs = topDocs.ScoreDocs;
                if (scoreDocs.Length > 0)
                {
                    var doc = _searcher.Doc(scoreDocs[0].Doc);
                    var time = doc.Get("SearchDataRefreshTime");
                    // Returns the text after the first '='. For example, "LastIndexTime=X" gives
                    // "X". A value with no '=' makes ElementAt throw, and the exception is
                    // rethrown.
                    result = time.Split('=').ElementAt(1);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in GetLastIndexRefreshTime of QBIndexSearcher");
                Logger.Log(ex);
                throw ex;
            }

            return result;
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            // Returns the shared result set itself. Its parameterless MoveNext throws, so reading
            // goes through MoveNext(EntityTypes).
            return _resultSetIterator;
        }

        public void ReleaseComponents()
        {
            try
            {
                if (_resultSetIterator != null)
                {
                    _resultSetIterator.Dispose();
                }

                if (_docIdEntityTypeDict != null)
                {
                    _docIdEntityTypeDict.Clear();
                    _docIdEntityTypeDict = null;
                }
                _parser = null;
                // The searcher is disposed before the reader it was built on.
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
                Logger.Log("Exception raised in ReleaseComponents of QBIndexSearcher");
                Logger.Log(ex);
            }
        }
    }
}
