/*
 * Enumerates two indexer kinds, SearchData and SuggestionData, plus a NONE value.
 */
namespace QBSearchIndexer
{
    public enum IndexerTypes
    {
        SearchData,
        SuggestionData,
        NONE
    }
}
