/*
 * Holds one search's hits bucketed by entity type and reads them back one type at a time.
 * InitializeEnumerator creates an empty id list and a zero read position for every EntityTypes
 * value, and the searcher then appends ids to those lists. MoveNext(EntityTypes) advances that
 * type's position and makes it current. Current loads the current document, decrypts its
 * search_data through DataSecurity, and splits it into a hashtable of fields. The plain
 * IEnumerator MoveNext and Reset throw NotSupportedException.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Lucene.Net.Documents;
using Lucene.Net.Index;

namespace QBSearchIndexer.DataSearcher
{
    public class QBIndexSearcherResultSet : IGeneralResultSet
    {
        private IndexReader _reader;
        /// <summary>
        /// Keyed by the integer value of each EntityTypes member. Each list holds Lucene document
        /// ids in the order they were added.
        /// </summary>
        public Dictionary<int, List<int>> ResultTypeCount { get { return _resultTypeCount; } set { _resultTypeCount = value; } }
        private Dictionary<int, List<int>> _resultTypeCount = new Dictionary<int, List<int>>();
        /// <summary>
        /// For each type, how many ids have been handed out so far, which is also the index of the
        /// next one.
        /// </summary>
        private Dictionary<EntityTypes, int> _typeIdPositionMap = new Dictionary<EntityTypes, int>();
        /// <summary>
        /// Type and list index of the current hit. Before any MoveNext it is NONE at index 0.
        /// </summary>
        KeyValuePair<EntityTypes, int> _currentTypePosition = new KeyValuePair<EntityTypes, int>(EntityTypes.NONE, 0);
        public QBIndexSearcherResultSet(IndexReader reader)
        {
            this._reader = reader;
        }
        public void InitializeEnumerator()
        {
            try
            {
                // Both maps are rebuilt from the enum, so every type has a key even with no hits.
                // Without the Clear calls, Add would throw on the second search.
                ResultTypeCount.Clear();
                _typeIdPositionMap.Clear();
                var entityTypes = Enum.GetValues(typeof(EntityTypes));
                foreach (EntityTypes entity in entityTypes)
                {
                    ResultTypeCount.Add((int)entity, new List<int>());
                    _typeIdPositionMap.Add(entity, 0);
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in InitializeEnumerator of QBIndexSearchResultSet");
                Logger.Log(ex);
                throw ex;
            }
        }
        public object Current
        {
            get
            {
                Hashtable result = null;
                try
                {
                    result = new Hashtable(5);
                    // Reads the id at the current position. An index beyond the list throws and
                    // lands in the catch below.
                    Document doc = _reader.Document(ResultTypeCount[(int)_currentTypePosition.Key][_currentTypePosition.Value]);
                    string searchData = DataSecurity.Instance.Decrypt(doc.Get("search_data"));
                    // The decrypted text is comma separated: entity type, entity id, a
                    // yyyyMMddHHmmss.fff stamp, amount, then the searchable text.
                    var data = searchData.Split(',');
                    result["entity_id"] = data[1];
                    result["entity_type"] = data[0];
                    string dateString = data[2];
                    // The date must match the format exactly, or ParseExact throws.
                    result["transaction_date"] = DateTime.ParseExact(dateString, "yyyyMMddHHmmss.fff", CultureInfo.InvariantCulture);
                    result["amount_amt"] = data[3];
                    // Text that itself contains commas was split into extra parts, and the loop
                    // joins them back. For example, parts "ad", "sad", "", "sad" give
                    // "ad,sad,,sad". Fewer than five parts throws.
                    if (data.Length > 5) //this to handle edge case when doc is like "1,2,23313123,23434.56,ad,sad,,sad"
                    {
                        var i=4;
                        var searchedString = string.Empty;
                        while (i < data.Length)
                        {
                            searchedString = searchedString + data[i++] + ",";
                        }
                        // Drops the trailing comma that the loop adds after the last part.
                        result["search_data"] = searchedString.Remove(searchedString.Length - 1);
                    }
                    else
                    result["search_data"] = data[4];
                }
                catch (Exception ex)
                {
                    // On failure the exception is logged and the hashtable is returned as filled
                    // so far. It is empty if reading or decrypting the document failed.
                    Logger.Log("Exception raised in reading the current element from result set in QBIndexSearcherResultSet");
                    Logger.Log(ex);
                }

                return result;
            }
        }

        public bool MoveNext()
        {
            // Reading needs a type, so callers must use the MoveNext(EntityTypes) overload.
            throw new NotSupportedException();
        }

        public bool MoveNext(EntityTypes type)
        {
            var result = false;
            try
            {
                // The position advances only while it is below the list's count and is stored one
                // ahead of current. For example, a list of 3 ids returns true three times (current
                // indexes 0, 1, 2) and false after that.
                if (_typeIdPositionMap[type] < _resultTypeCount[(int)type].Count)
                {
                    _typeIdPositionMap[type] = _typeIdPositionMap[type] + 1;
                    _currentTypePosition = new KeyValuePair<EntityTypes, int>(type, _typeIdPositionMap[type] - 1);
                    result = true;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in MoveNext(type) of QBIndexSearcherResultSet");
                Logger.Log(ex);
            }

            return result;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public int TotalResultCount()
        {
            var count = 0;
            try
            {
                var entityTypes = Enum.GetValues(typeof(EntityTypes));
                foreach (EntityTypes entityType in entityTypes)
                {
                    // Sums the lists of all enum types. If a key is missing, the exception is
                    // logged and the count gathered so far is returned.
                    count += _resultTypeCount[(int)entityType].Count;
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in TotalResultCount of QBIndexSearcherResultSet");
                Logger.Log(ex);
            }

            return count;
        }
        /// <summary>
        /// Only empties the two maps. The reader is left alone because QBIndexSearcher disposes it.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (_resultTypeCount != null)
                {
                    _resultTypeCount.Clear();
                }
                if (_typeIdPositionMap != null)
                {
                    _typeIdPositionMap.Clear();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in Dispose of QBIndexSearcherResultSet");
                Logger.Log(ex);
            }
        }
    }
}
