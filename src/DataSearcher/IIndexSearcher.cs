using System.Collections;
using System.Collections.Generic;

namespace QBSearchIndexer.DataSearcher
{
    /// <summary>
    /// Enumerating yields the search results.
    /// </summary>
    interface IIndexSearcher : IEnumerable
    {
        bool IsIndexValid();
        void InitializeComponents();
        void ReleaseComponents();
    }
}
