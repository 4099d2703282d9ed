using System;
using Lucene.Net.Store;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Index;
using Lucene.Net.Documents;
using System.IO;
using System.Collections;

namespace QBSearchIndexer.DataIndexer
{
    /// <summary>
    ///  Indexer class to be used for Firm Search Suggestion
    /// </summary>
    public class SuggestionDataIndexer : IDataIndexer
    {
        //Analyzer object for the indexer
        private Analyzer _analyzer;

        //Indexer object for the indexer
        private IndexWriter _indexWriter;

        //Directory of the Index
        private Lucene.Net.Store.Directory _indexDirectory;

        //Index Reader Object
        private IndexReader _indexReader;

        //File location of the Suggestion index
        private string _indexDirectoryLocation = @"{0}\{1}.SearchIndex\SuggestionIndex";

        /// <summary>
        /// Defaults to a StandardAnalyzer for LUCENE_30. A value set here takes effect only if it
        /// is set before Writer is first used.
        /// </summary>
        public Analyzer Analyzer
        {
            get
            {
                if (_analyzer == null)
                {
                    _analyzer = new StandardAnalyzer(Lucene.Net.Util.Version.LUCENE_30);
                }
                return (_analyzer);
            }
            set { _analyzer = value; }
        }

        public IndexWriter Writer
        {
            get
            {
                if (_indexWriter == null)
                {
                    // Create is true, so the first access wipes any suggestion index already in
                    // the directory. InitializeIndexer must have run first, because
                    // _indexDirectory is null until then.
                    _indexWriter = new IndexWriter(_indexDirectory, this.Analyzer, true,
                       IndexWriter.MaxFieldLength.UNLIMITED);
                }
                return (_indexWriter);
            }
            set { _indexWriter = value; }
        }

        public IndexReader Reader
        {
            get
            {
                if (_indexReader == null)
                {
                    DirectoryInfo dirInfo = new DirectoryInfo(_indexDirectoryLocation);
                    _indexReader = IndexReader.Open(FSDirectory.Open(dirInfo.Parent), false);
                }
                return _indexReader;
            }
            set { _indexReader = value; }
        }

        public void InitializeIndexer(string companyFileLocation)
        {
            try
            {
                FileInfo qbwFile = new FileInfo(companyFileLocation);
                // Example: "C:\Data\Co.qbw" gives "C:\Data\Co.qbw.SearchIndex\SuggestionIndex".
                // The result overwrites the template field.
                _indexDirectoryLocation = string.Format(_indexDirectoryLocation, qbwFile.DirectoryName, qbwFile.Name);
                DirectoryInfo dirInfo = new DirectoryInfo(_indexDirectoryLocation);
                _indexDirectory = FSDirectory.Open(dirInfo);
            }
            catch (Exception e)
            {
                Logger.Log("Exception raised in InitializeIndexer of SuggestionDataIndexer");
                Logger.Log(e);
                throw e;
            }
        }

        public void IndexData(object obj)
        {
            try
            {
                // Each distinct term of cumulative_search_data becomes one document with a stored,
                // analyzed "word" field, so every indexed word appears once.
                WordDictionary wd = new WordDictionary(Reader, "cumulative_search_data");
                IEnumerator it = wd.GetWordIterator();
                // Current is read exactly once per step here, because any further read of Current
                // would advance the iterator again.
                while (it.MoveNext())
                {
                    string text = it.Current.ToString();
                    Document doc = new Document();
                    doc.Add(new Field("word", text, Field.Store.YES, Field.Index.ANALYZED));
                    Writer.AddDocument(doc);
                }
            }
            catch (Exception e)
            {
                Logger.Log("Excpetion raised in IndexData of SuggestionDataIndexer");
                Logger.Log(e);
                throw e;
            }
        }

        public void FinishIndexing()
        {
            try
            {
                // The writer is optimized and committed before it is disposed, so the finished
                // index is on disk. After this, InitializeIndexer must run again before reuse.
                // On an error the writer is closed without a commit, which releases its lock, the
                // reader and directory are closed too, and the error is rethrown.
                Writer.Optimize();
                Writer.Commit();
                Writer.Dispose();
                Writer = null;
                Reader.Dispose();
                Reader = null;
                _indexDirectory.Dispose();
                _indexDirectory = null;
            }
            catch (Exception e)
            {
                Logger.Log("Excpetion raised in FinishIndexing of SuggestionDataIndexer");
                Logger.Log(e);
                if (_indexWriter != null)
                {
                    _indexWriter.Rollback();
                    _indexWriter = null;
                }
                if (_indexReader != null)
                {
                    _indexReader.Dispose();
                    _indexReader = null;
                }
                _indexDirectory.Dispose();
                _indexDirectory = null;
                throw e;
            }
        }
    }

    /*
     * The purpose of this class is to read the underlying terms from the index.
     * this class provides a methods which will return the enumerator to read the terms.
     */
    class WordDictionary
    {
        internal IndexReader reader;
        internal String field;

        public WordDictionary(IndexReader reader, String field)
        {
            this.reader = reader;
            this.field = field;
        }

        public IEnumerator GetWordIterator()
        {
            return new LuceneIterator(this);
        }

        public IEnumerator GetEnumerator()
        {
            return (GetWordIterator());
        }

        /// <summary>
        /// Single-pass iterator over the terms of one field; Reset always throws.
        /// </summary>
        internal sealed class LuceneIterator : IEnumerator
        {
            private TermEnum _termEnum;
            private Term _actualTerm;
            bool _hasNextCalled;
            private WordDictionary enclosingInstance;

            public LuceneIterator(WordDictionary enclosingInstance)
            {
                this.enclosingInstance = enclosingInstance;
                try
                {
                    // Start from the beginning until we encounter a new field or empty term.
                    _termEnum = enclosingInstance.reader.Terms(new Term(enclosingInstance.field, ""));
                }
                catch (System.IO.IOException e)
                {
                    Logger.Log("IOException raised in LuceneIterator");
                    Logger.Log(e);
                    throw e;
                }
            }


            public System.Object Current
            {
                get
                {
                    // Reading Current without a MoveNext just before it advances by itself, so two
                    // reads in a row return two different terms.
                    if (!_hasNextCalled)
                    {
                        MoveNext();
                    }
                    _hasNextCalled = false;
                    if (_actualTerm == null)
                    {
                        return null;
                    }

                    return _actualTerm.Text;
                }
            }

            public bool MoveNext()
            {
                _hasNextCalled = true;
                // Terms() already leaves the enumerator on its first term, so that term is taken
                // before Next() moves past it.
                _actualTerm = _termEnum.Term;
                /* If the new (proposed) _actualTerm is not valid, then we simply return false */
                if (_actualTerm == null)
                    return false;

                String fieldName = _actualTerm.Field;
                /*
                 * When _termEnum.next() returns false and sets _actualTerm to null, it means
                 * that _termEnum has reached the end of the <Term,Docs> entries and that it
                 * must be exhausted (it no longer holds any instantiated objects).
                 */
                _termEnum.Next();

                // Terms come sorted by field and then text, so the first term from another field
                // ends this field's words.
                if (fieldName != enclosingInstance.field)
                {
                    _actualTerm = null;
                    return false;
                }
                return true;
            }

            public void Reset()
            {
                throw new NotSupportedException();
            }
        }

    }
}
