using System;
using System.Collections;
using System.Collections.Generic;

namespace QBSearchIndexer.DataSearcher
{
    /// <summary>
    /// Enumerator over search results, which must be initialized before use.
    /// </summary>
    interface IGeneralResultSet : IEnumerator, IDisposable
    {
        void InitializeEnumerator();
    }
}
