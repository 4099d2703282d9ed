/*
 * Maps an IndexerTypes value to a new indexer. SearchData gives a SearchDataIndexer,
 * SuggestionData gives a SuggestionDataIndexer, and any other value gives null.
 */
using QBSearchIndexer.DataIndexer;
namespace QBSearchIndexer
{
    internal class SearchDataFactory
    {
        public static IDataIndexer GetIndexerType(IndexerTypes type)
        {
            IDataIndexer dataIndexer = null;
            switch (type)
            {
                case IndexerTypes.SearchData:
                    dataIndexer = new SearchDataIndexer();
                    break;
                case IndexerTypes.SuggestionData:
                    dataIndexer = new SuggestionDataIndexer();
                    break;
            }

            return dataIndexer;
        }
    }
}
