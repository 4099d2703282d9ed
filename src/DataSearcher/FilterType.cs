/*
 * Comparison kinds for filters, with fixed integer values from None (0) to InBetween (4).
 */
namespace QBSearchIndexer.DataSearcher
{
    public enum FilterType
    {
        None = 0,
        EqualTo = 1,
        GreaterThan = 2,
        LesserThan = 3,
        InBetween = 4
    }
}
