/*
 * Builds a Lucene index beside a company file from a stream of DocumentData records, called as
 * InitializeIndexer, then IndexData once per record, then FinishIndexing once. Consecutive records
 * with the same entity type and id form a run: their search_data is joined with "@@@" prefixes,
 * and the run is written out when a record with a different key arrives or indexing finishes.
 * Records for one entity must therefore arrive together, or that entity yields several documents.
 * Name entities are split on carets through an INameData, and each non-empty prepared string
 * becomes its own document. Every document stores only an encrypted key string, and the other
 * fields are indexed for search.
 */
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Store;
using QBSearchIndexer.DataModel;
using System;
using System.Globalization;
using System.IO;


namespace QBSearchIndexer
{
    internal class SearchDataIndexer : IDataIndexer
    {
        /// <summary>
        /// Format template of company-file directory then file name, so "C:\Data\Co.QBW" gives
        /// "C:\Data\Co.QBW.SearchIndex". InitializeIndexer overwrites it with the result, so a
        /// later call keeps the first path.
        /// </summary>
        private string _indexDirectoryLocation = "{0}\\{1}.SearchIndex";
        /// <summary>
        /// Pending text of the current run, each record prefixed with "@@@". It is empty only
        /// before the first record.
        /// </summary>
        private string _cumulativeSearchData = string.Empty;

        private Analyzer _analyzer;
        private IndexWriter _indexWriter;
        /// <summary>
        /// oldDoc holds the last record of the run being collected, and newDoc holds a copy of the
        /// record just received.
        /// </summary>
        private DocumentData oldDoc;
        private DocumentData newDoc;
        private Lucene.Net.Store.Directory _indexDirectory;

        public Analyzer Analyzer
        {
            get
            {
                if (_analyzer == null)
                {
                    _analyzer = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_30);
                }

                return _analyzer;
            }
            set
            {
                _analyzer = value;
            }
        }
        public IndexWriter Writer
        {
            get
            {
                if (_indexWriter == null)
                {
                    // create=true wipes any index already in the directory, so each pass rebuilds
                    // it from scratch. InitializeIndexer must have set _indexDirectory before
                    // first use.
                    _indexWriter = new IndexWriter(_indexDirectory, Analyzer, true,
                        IndexWriter.MaxFieldLength.UNLIMITED);
                }
                return _indexWriter;
            }
            set
            {
                _indexWriter = value;
            }
        }

        public void InitializeIndexer(string companyFileLocation)
        {
            oldDoc = new DocumentData();
            newDoc = new DocumentData();

            FileInfo companyFileInfo = new FileInfo(companyFileLocation);
            _indexDirectoryLocation = string.Format(_indexDirectoryLocation, companyFileInfo.DirectoryName, 
                companyFileInfo.Name);
            DirectoryInfo _indexDirectoryInfo = new DirectoryInfo(_indexDirectoryLocation);
            _indexDirectory = FSDirectory.Open(_indexDirectoryInfo);

            // Encryption must be ready before WriteDocument encrypts search keys.
            DataSecurity.Instance.InitializeDataSecurity();
        }

        /// <summary>
        /// Returns false and adds the record to the run when it is the first one (previous type
        /// NONE) or shares the previous type and id. Returns true, leaving the run untouched, when
        /// the key changes, so the caller flushes the old run first.
        /// </summary>
        private bool PrepareForIndex(DocumentData docData)
        {
            // extract all original data
            newDoc = (DocumentData)docData.Clone();

            if (oldDoc.entity_type == EntityTypes.NONE || 
                (oldDoc.entity_type == newDoc.entity_type &&
                oldDoc.entity_id == newDoc.entity_id))
            {
                _cumulativeSearchData = _cumulativeSearchData + "@@@" +
                    newDoc.search_data;
                oldDoc = (DocumentData)newDoc.Clone();
                return false;
            }
            else
            {
                return true;
            }
        }

        private void AddDocumentToLuceneDataStore()
        {
            // The run starts with "@@@", so element 0 is empty and element 1 is the first record's
            // data: "@@@A^B@@@C" splits to "", "A^B", "C".
            string[] entityData = _cumulativeSearchData.Split(new string[] { "@@@" }, 
                StringSplitOptions.None);

            if (oldDoc.entity_type == EntityTypes.CUSTOMER ||
                oldDoc.entity_type == EntityTypes.VENDOR ||
                oldDoc.entity_type == EntityTypes.EMPLOYEE ||
                oldDoc.entity_type == EntityTypes.OTHER_NAMES)
            {
                INameData nameData = DataModelFactory.GetNameDataType(oldDoc.entity_type);
                if (nameData != null)
                {
                    // Only the first record's data is split into name parts. Later records in the
                    // same run are not used here.
                    nameData.SearchData = entityData[1].Split('^');

                    string[] searchDataPrepared = nameData.PrepareNameForIndex();

                    foreach (string searchData in searchDataPrepared)
                    {
                        if (searchData.Length > 0)
                        {
                            WriteDocument(searchData, entityData[1]);
                        }
                    }
                }
            }
            else
            {
                // Indexes the whole run, separators included, so every record's text is searchable
                // through one document.
                WriteDocument(_cumulativeSearchData, entityData[1]);
            }
        }

        private void WriteDocument(string searchIndexData, string searchStoreData)
        {
            Document doc = new Document();

            int entityType = (int)oldDoc.entity_type;
            // Comma-joined type number, id, timestamp (yyyyMMddHHmmss.fff), invariant-culture
            // amount and the first record's data. It is stored encrypted as the only stored field
            // of this document.
            string searchKey = entityType + ","
                    + oldDoc.entity_id.ToString() + ","
                    + oldDoc.transaction_date.ToString("yyyyMMddHHmmss.fff") + ","
                    + oldDoc.amount_amt.ToString(CultureInfo.InvariantCulture) + ","
                    + searchStoreData;

            try
            {
                int txnDate = 0;
                // The date becomes an int such as yyyyMMdd, so numeric ranges on transaction_date
                // compare in calendar order.
                bool success = Int32.TryParse(oldDoc.transaction_date.ToString("yyyyMMdd"),out txnDate);
                if(!success)
                {
                    txnDate = 19010101;
                }

                doc.Add(new Field("entity_type", entityType.ToString(),
                    Field.Store.NO, Field.Index.NOT_ANALYZED));

                // The third argument true indexes the value for numeric range queries. It is not
                // stored.
                NumericField txnDocField = new NumericField("transaction_date", Field.Store.NO, true);
                txnDocField.SetIntValue(txnDate);
                doc.Add(txnDocField);
                
                NumericField amtField = new NumericField("amount_amt", Field.Store.NO, true);
                // The amount is narrowed to float for range search, and its full text survives
                // only inside the encrypted key.
                amtField.SetFloatValue((float)oldDoc.amount_amt);
                doc.Add(amtField);

                // Analyzed, so StandardAnalyzer tokenizes it for full-text search.
                doc.Add(new Field("cumulative_search_data", searchIndexData,
                    Field.Store.NO, Field.Index.ANALYZED));
                doc.Add(new Field("search_data", DataSecurity.Instance.Encrypt(
                        searchKey),
                    Field.Store.YES, Field.Index.NO));
                
            }
            catch (Lucene.Net.QueryParsers.ParseException ex)
            {
                Logger.Log("Parse exception raised in WriteDocument of SearchDataIndexer");
                Logger.Log(ex);
                return;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in WriteDocument");
                Logger.Log(ex);
                return;
            }

            // Reached only if every field was built. On an error this document is dropped, but
            // indexing goes on.
            Writer.AddDocument(doc);
        }

        private void WriteIndexingTime()
        {
            Document doc = new Document();
            try
            {
                // Stored marker document holding the local time of this run, formatted with the
                // current culture.
                doc.Add(new Field("SearchDataRefreshTime", "LastIndexTime=" +
                    DateTime.Now.ToString(), Field.Store.YES, Field.Index.ANALYZED));
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in WriteIndexingTime");
                Logger.Log(ex);
                return;
            }
            Writer.AddDocument(doc);
        }

        /// <summary>
        /// On a key change, writes the previous run and then starts a new run with this record. Any
        /// exception, including a non-DocumentData argument, is logged and swallowed, so a bad
        /// record is lost without stopping indexing.
        /// </summary>
        public void IndexData(object obj)
        {
            try
            {
                DocumentData docData = (DocumentData)obj;

                if (PrepareForIndex(docData))
                {
                    AddDocumentToLuceneDataStore();
                    // The reset must follow the write, because AddDocumentToLuceneDataStore reads
                    // oldDoc and the old run.
                    oldDoc = (DocumentData)newDoc.Clone();
                    _cumulativeSearchData = "@@@" + newDoc.search_data;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in IndexData");
                Logger.Log(ex);
            }
        }

        /// <summary>
        /// Flushes the last pending run, adds the time marker, then commits and closes. After this
        /// the indexer can't be reused, because the analyzer and directory are closed. On failure
        /// the writer is closed without a commit, which keeps the index as it was and releases its
        /// lock, and the error is rethrown.
        /// </summary>
        public void FinishIndexing()
        {
            try
            {
                // after reading all the records, index any remaining data (none when no record came)
                if (_cumulativeSearchData.Length > 0)
                {
                    AddDocumentToLuceneDataStore();
                }
                WriteIndexingTime();
                // Optimize merges segments before Commit makes the documents visible.
                Writer.Optimize();
                Writer.Commit();
                Writer.Dispose();
                // Clearing it means that if a later step throws, the catch block sees no writer
                // and skips Rollback on a disposed one.
                Writer = null;
                Analyzer.Close();
                _indexDirectory.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in FinishIndexing");
                Logger.Log(ex);
                if (_indexWriter != null)
                {
                    _indexWriter.Rollback();
                    _indexWriter = null;
                }
                _indexDirectory.Dispose();
                throw ex;
            }
        }
    }
}
