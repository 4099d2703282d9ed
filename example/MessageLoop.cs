// The host's message loop, as far as indexing needs one: shared by the example and the tests.
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Threading;
using Indexer = QBSearchIndexer.QBSearchIndexer;

/// <summary>
/// The worker posts its completion to the thread that started it; this loop runs what is posted on
/// that thread, as a host's message loop would.
/// </summary>
internal class MessageLoop : SynchronizationContext
{
    readonly BlockingCollection<Action> posted = new BlockingCollection<Action>();

    public override void Post(SendOrPostCallback callback, object state)
    {
        posted.Add(() => callback(state));
    }

    /// <summary>
    /// Starts indexing the company file and returns the completion's event args once the whole
    /// completion handler, lock release included, has run.
    /// </summary>
    public static RunWorkerCompletedEventArgs Index(string companyFile)
    {
        var loop = new MessageLoop();
        var previous = Current;
        RunWorkerCompletedEventArgs completion = null;
        EventHandler completed = (sender, e) => completion = (RunWorkerCompletedEventArgs)e;
        SetSynchronizationContext(loop);
        Indexer.IndexingCompleted += completed;
        try
        {
            Indexer.StartIndexer(companyFile);
            while (completion == null)
            {
                loop.posted.Take()();
            }
        }
        finally
        {
            Indexer.IndexingCompleted -= completed;
            SetSynchronizationContext(previous);
        }
        return completion;
    }
}
