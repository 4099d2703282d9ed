/*
 * Walks the document ids of one suggestion search and returns each one's stored "word".
 * SearchSuggestions resets it and fills ResultDocIdList. MoveNext then steps a position from -1
 * through the list, and Current loads the word at that position from the reader passed in at
 * construction.
 */
using System;
using System.Collections.Generic;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.Search;

namespace QBSearchIndexer.DataSearcher
{
    public class QBSuggestionSearcherResultSet : IGeneralResultSet
    {
        public TopDocs SuggestionResultDocs { get { return _suggestionResultDocs; } set { _suggestionResultDocs = value; } }

        /// <summary>
        /// Created on first access, so callers never see null, even after Dispose has cleared the
        /// field.
        /// </summary>
        public List<int> ResultDocIdList
        {
            get
            {
                if (_resultDocIdList == null)
                {
                    _resultDocIdList = new List<int>();
                }
                return _resultDocIdList;
            }
        }

        /// <summary>
        /// Empties the hit list and moves back before its first id, ready for the next search.
        /// </summary>
        public void InitializeEnumerator()
        {
            ResultDocIdList.Clear();
            // -1 means before the first id, so the first MoveNext lands on index 0.
            position = -1;
        }

        int position = -1;
        private IndexReader _reader;
        private TopDocs _suggestionResultDocs;
        private List<int> _resultDocIdList;
        public QBSuggestionSearcherResultSet(IndexReader reader)
        {
            this._reader = reader;
        }
        public object Current
        {
            get
            {
                try
                {
                    // Any failure, such as reading before the first MoveNext or after Dispose, is
                    // logged and returns an empty string.
                    Document doc = _reader.Document(ResultDocIdList[position]);
                    return doc.Get("word");
                }
                catch (Exception ex)
                {
                    Logger.Log("Exception raised while reading curent element in QBSuggestionSearcherResultSet");
                    Logger.Log(ex);
                    return string.Empty;
                }
            }
        }

        public bool MoveNext()
        {
            // With 3 ids the position goes -1 to 0, 1, 2, returning true three times. It then
            // returns false and stays at 2.
            if (position < ResultDocIdList.Count - 1)
            {
                position++;
                return true;
            }
            return false;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public void Dispose()
        {
            try
            {
                if (_resultDocIdList != null)
                {
                    _resultDocIdList.Clear();
                    _resultDocIdList = null;
                }
                // The reader is only dropped, not disposed, because the searcher disposes it.
                this._reader = null;
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Dispose of QBSuggestionSearcherResultSet");
                Logger.Log(ex);
            }
        }
    }
}
