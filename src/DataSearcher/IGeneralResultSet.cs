/*
 * Contract for a disposable result enumerator that adds an InitializeEnumerator step.
 */
using System;
using System.Collections;

namespace QBSearchIndexer.DataSearcher
{
    interface IGeneralResultSet : IEnumerator, IDisposable
    {
        void InitializeEnumerator();
    }
}
