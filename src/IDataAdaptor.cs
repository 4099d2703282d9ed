/*
 * Data-source contract: run a command, read a result as an untyped object, then close.
 */
using System;

namespace QBSearchIndexer
{
    interface IDataAdaptor
    {
        bool ExecuteCommand();
        Object ReadData();
        void Close();
    }
}
