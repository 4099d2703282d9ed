/*
 * Enumerable searcher contract with an index validity check and component setup and release.
 */
using System.Collections;

namespace QBSearchIndexer.DataSearcher
{
    interface IIndexSearcher : IEnumerable
    {
        bool IsIndexValid();
        void InitializeComponents();
        void ReleaseComponents();
    }
}
