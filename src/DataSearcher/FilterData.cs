/*
 * Holds a search filter's date range, its filter type and up to two amounts, all fixed when the
 * object is constructed.
 */
namespace QBSearchIndexer.DataSearcher
{
    public class FilterData
    {
        public string FromDate { get; private set; }
        public string ToDate { get; private set; }
        public FilterType FilterType { get; private set; }
        public float Amount1 { get; private set; }
        public float Amount2 { get; private set; }

        public FilterData(string fromDateStr,string toDateStr, FilterType filterType, float amount1, float amount2)
        {
            this.FromDate = fromDateStr;
            this.ToDate = toDateStr;
            this.FilterType = filterType;
            // Amount1 is kept only for InBetween and stays 0 otherwise: (InBetween, 10, 50) keeps
            // 10 and 50, while any other type given 10 and 50 keeps only 50.
            if(filterType == FilterType.InBetween)
            {
                this.Amount1 = amount1;
            }
            this.Amount2 = amount2;
        }
    }
}
