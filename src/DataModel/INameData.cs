/*
 * Contract for name entities: settable caret-split search fields and a method returning strings to
 * index.
 */
namespace QBSearchIndexer.DataModel
{
    interface INameData
    {
        string[] SearchData
        {
            get;
            set;
        }

        string[] PrepareNameForIndex();
    }
}
