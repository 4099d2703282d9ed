/*
 * Enumerates two adaptor kinds, SearchData and SecurityData, plus a NONE value.
 */
namespace QBSearchIndexer
{
    public enum AdaptorTypes
    {
        SearchData,
        SecurityData,
        NONE
    }
}
