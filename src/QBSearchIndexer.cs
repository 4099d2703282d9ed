/*
 * Builds the search indexes for one file on a background worker. The constructor points the shared
 * ConnectionManager at the file and wires the worker. StartIndexingInBackground runs
 * CreateIndexInBackground, which builds the main search-data index from the adaptor's rows and
 * then the suggestion index. On completion the static IndexingCompleted event is raised, the
 * handlers are unhooked, a LOCKS row is deleted and the ConnectionManager connections are closed.
 * StartIndexer creates an indexer and starts it in one call.
 */
using System;
using System.ComponentModel;

namespace QBSearchIndexer
{
    public class QBSearchIndexer
    {
        BackgroundWorker worker;
        DoWorkEventHandler backgroundWorkerDoWork;
        RunWorkerCompletedEventHandler backgroundWorkerCompleted;
        /// <summary>
        /// Static, so subscribers hear the completion of every indexer instance. The sender is the
        /// finishing indexer and the args are the worker's RunWorkerCompletedEventArgs.
        /// </summary>
        public static event EventHandler IndexingCompleted;
        private string companyFileLocation = string.Empty;

        public QBSearchIndexer(string cfLocation)
        {
            companyFileLocation = cfLocation;
            // Sets the file on the shared ConnectionManager instance that the data adaptors use.
            ConnectionManager.Instance.SetFileName(companyFileLocation);
            backgroundWorkerDoWork = new DoWorkEventHandler(CreateIndexInBackground);
            backgroundWorkerCompleted = new RunWorkerCompletedEventHandler(BackgroundIndexCreationCompleted);
            worker = new BackgroundWorker();
            worker.DoWork += backgroundWorkerDoWork;
            worker.RunWorkerCompleted += backgroundWorkerCompleted;
        }

        /// <summary>
        /// Runs only for an indexer whose run did not complete: completion closes the shared
        /// search-user connection itself, so a finished indexer can't close it under a later run.
        /// </summary>
        ~QBSearchIndexer()
        {
            ConnectionManager.Instance.CloseSearchIndexUserConnection();
        }

        public static void StartIndexer(string companyFileName)
        {
            var indexer = new QBSearchIndexer(companyFileName);
            if (!indexer.StartIndexingInBackground())
            {
                // A failed start is only logged; the caller gets no error.
                Logger.Log("Indexing didn't start as Background Worker is busy");
            }
        }

        private void CreateSearchDataIndex()
        {
            var searchDataAdaptor = DataAdaptorFactory.GetAdaptorType(AdaptorTypes.SearchData);
            var searchDataIndexer = SearchDataFactory.GetIndexerType(IndexerTypes.SearchData);
            try
            {
                searchDataIndexer.InitializeIndexer(companyFileLocation);
                // Indexes rows one by one until ReadData returns null. FinishIndexing runs only if
                // the command succeeded, and the adaptor is closed either way.
                if (searchDataAdaptor.ExecuteCommand())
                {
                    DocumentData documentData = null;
                    while ((documentData = (DocumentData)searchDataAdaptor.ReadData()) != null)
                    {
                        searchDataIndexer.IndexData(documentData);
                    }
                    searchDataIndexer.FinishIndexing();
                }
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in CreateSearchDataIndex of QBSearchIndexer");
                Logger.Log(ex);
                throw ex;
            }
            finally
            {
                searchDataAdaptor.Close();
            }
        }

        private void CreateSuggestionsIndex()
        {
            try
            {
                var suggestionIndexer = SearchDataFactory.GetIndexerType(IndexerTypes.SuggestionData);
                suggestionIndexer.InitializeIndexer(companyFileLocation);
                // Called once with null, unlike the search-data indexer, which is fed one document
                // per row.
                suggestionIndexer.IndexData(null);
                suggestionIndexer.FinishIndexing();
            }
            catch (Exception ex)
            {
                Logger.Log("Exception raised in CreateSuggestionsIndex");
                Logger.Log(ex);
                // Replaces the original exception with a generic one, so the worker's completion
                // args carry only this message. The details go to the log.
                throw new Exception("Exception raised while suggestions indexing");
            }
        }

        public bool StartIndexingInBackground()
        {
            // The worker runs only one job at a time; while busy, this returns false and starts
            // nothing.
            if (!worker.IsBusy)
            {
                worker.RunWorkerAsync();
                return true;
            }
            return false;
        }

        private void CreateIndexInBackground(object sender, DoWorkEventArgs e)
        {
            Logger.Log("Starting Indexer" + companyFileLocation);

            // Both indexes are built in sequence on the worker thread. An exception from the first
            // skips the second and the timer end, and reaches the completed handler through
            // e.Error.
            Timer.StartTimer();
            CreateSearchDataIndex();
            CreateSuggestionsIndex();
            Timer.EndTimer();

            Logger.Log("Total Time fetch and index = " + Timer.Timediff());
        }

        private void BackgroundIndexCreationCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (IndexingCompleted != null)
                {
                    IndexingCompleted(this, e);
                }

                // Unhooks both handlers so this indexer's worker does not run them again.
                worker.DoWork -= backgroundWorkerDoWork;
                worker.RunWorkerCompleted -= backgroundWorkerCompleted;
                
                // The number of deleted rows is logged; -1 means the delete threw.
                var rowDeleted = this.ClearIndexingLock();
                Logger.Log("Removed Indexing lock no " + rowDeleted);
                ConnectionManager.Instance.CloseSearchIndexDBConnection();
                ConnectionManager.Instance.CloseSearchIndexUserConnection();
                // Reached only if every step above succeeded. A failure earlier leaves the
                // finalizer registered.
                GC.SuppressFinalize(this);
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }
        }

        private int ClearIndexingLock()
        {
            int modificationRow = -1;
            try
            {
                using (var cmd = ConnectionManager.Instance.GetServerConnectionCommand())
                {
                    // Deletes only the 'QBSearch Refresh' lock row whose lock_recval is 0.
                    cmd.CommandText = @"DELETE FROM QBAdminGroup.LOCKS WHERE lock_recval = 0 AND lock_key = 'QBSearch Refresh'";
                    modificationRow = cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
            }

            return modificationRow;
        }
    }

}
