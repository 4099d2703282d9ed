/*
 * Tests the indexing steps below the level of a full run: a search data indexer fed DocumentData
 * rows by hand, the name models' slot split, the payroll text parser, the search data adaptor and
 * the ConnectionManager singleton. An indexer is used in the order InitializeIndexer, IndexData
 * per row, FinishIndexing. ConnectionManager.Instance keeps its connections between tests, so a
 * test that opens one closes it at the end, and a test that makes a company file deletes its
 * folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QBSearchIndexer;
using QBSearchIndexer.DataModel;
using Xunit;

/// <summary>The rules that indexing rests on: reading rows, merging them, splitting names.</summary>
[Collection("SampleCompany")]
public class IndexingRuleTests
{
    [Fact]
    public void ConsecutiveRowsOfOneEntityMergeAndANewEntityStartsANewEntry()
    {
        var companyFile = SampleCompany.NewCompanyFile();
        var indexer = SearchDataFactory.GetIndexerType(IndexerTypes.SearchData);
        indexer.InitializeIndexer(companyFile);
        var date = new DateTime(2026, 1, 1);
        indexer.IndexData(new DocumentData(EntityTypes.INVOICE, 1, date, 10, "alpha"));
        indexer.IndexData(new DocumentData(EntityTypes.INVOICE, 1, date, 10, "beta"));
        indexer.IndexData(new DocumentData(EntityTypes.INVOICE, 2, date, 20, "gamma"));
        // This row has the same id 2 as the invoice above but another type, so it starts its own
        // entry; the assertions below show INVOICE as 21 and ESTIMATE as 22.
        indexer.IndexData(new DocumentData(EntityTypes.ESTIMATE, 2, date, 30, "delta"));
        indexer.FinishIndexing();

        // The entry keeps the first row's text, alpha, as search_data, yet the second row's beta
        // still finds it.
        var merged = Assert.Single(SampleCompany.Search(companyFile, "beta"));
        Assert.Equal("21:1:alpha", merged["entity_type"] + ":" + merged["entity_id"] + ":" + merged["search_data"]);
        Assert.Equal(new[] { "21:2" }, SampleCompany.Entities(companyFile, "gamma"));
        Assert.Equal(new[] { "22:2" }, SampleCompany.Entities(companyFile, "delta"));
        // The indexer read its key on the server connection, which a run's completion would close.
        ConnectionManager.Instance.CloseSearchIndexDBConnection();
        Directory.Delete(Path.GetDirectoryName(companyFile), true);
    }

    [Fact]
    public void AFailedFinishIsRethrownAndLeavesTheIndexFreeForTheNextRun()
    {
        var companyFile = SampleCompany.NewCompanyFile();
        var date = new DateTime(2026, 1, 1);
        var failing = SearchDataFactory.GetIndexerType(IndexerTypes.SearchData);
        failing.InitializeIndexer(companyFile);
        failing.IndexData(new DocumentData(EntityTypes.INVOICE, 1, date, 10, "alpha"));
        // A customer record short of its model's fields fails when the last run is flushed.
        failing.IndexData(new DocumentData(EntityTypes.CUSTOMER, 2, date, 0, "0^Beta"));
        // FinishIndexing passes the failure out instead of swallowing it.
        Assert.ThrowsAny<Exception>(() => failing.FinishIndexing());

        // A second indexer on the same file succeeds only if the failed finish left the index
        // free.
        var next = SearchDataFactory.GetIndexerType(IndexerTypes.SearchData);
        next.InitializeIndexer(companyFile);
        next.IndexData(new DocumentData(EntityTypes.INVOICE, 3, date, 10, "gamma"));
        next.FinishIndexing();
        Assert.Equal(new[] { "21:3" }, SampleCompany.Entities(companyFile, "gamma"));
        ConnectionManager.Instance.CloseSearchIndexDBConnection();
        Directory.Delete(Path.GetDirectoryName(companyFile), true);
    }

    [Theory]
    [InlineData(EntityTypes.CUSTOMER, 43, 1, "<1><2>", "<12><13><14>", "<17><18><19><20>", "<25><26><27><28>")]
    [InlineData(EntityTypes.VENDOR, 30, 0, "<0><1>", "<4><5><6>", "<7><8><9><10>", "<15><16><17><18>")]
    [InlineData(EntityTypes.EMPLOYEE, 30, 0, "<0>", "<1><2><3>", "<9><10><11><14>", "<19><20><21><22>")]
    [InlineData(EntityTypes.OTHER_NAMES, 24, 0, "<0>", "<1><2><3>", "<4><5><6><7>", "<12><13>")]
    public void NameModelsSplitTheirFieldsIntoFiveSlots(EntityTypes type, int fieldCount, int firstIndexed,
        string names, string fullNames, string phones, string emails)
    {
        var model = DataModelFactory.GetNameDataType(type);
        // Each field holds its own index in angle brackets plus a space. The closing bracket keeps
        // <1> from matching inside <12>, and the expected slots show the fields without the
        // spaces.
        model.SearchData = Enumerable.Range(0, fieldCount).Select(i => "<" + i + "> ").ToArray();
        // Every field from the first indexed one up to IS_HIDDEN, the last, that no other slot takes.
        var others = string.Concat(Enumerable.Range(firstIndexed, fieldCount - 1 - firstIndexed)
            .Select(i => "<" + i + ">").Where(field => !(names + fullNames + phones + emails).Contains(field)));
        // Worked for OTHER_NAMES: with 24 fields the range covers 0 to 22. Removing <0> to <7>,
        // <12> and <13> leaves <8><9><10><11> and <14> through <22> as the last slot.
        Assert.Equal(new[] { names, fullNames, phones, emails, others }, model.PrepareNameForIndex());
    }

    /// <summary>
    /// Between the last two carets, E12345 becomes E00000. Text with no digits there, with fewer
    /// than three segments, or null comes back unchanged.
    /// </summary>
    [Theory]
    [InlineData("Overtime Rate^E12345^Wage", "Overtime Rate^E00000^Wage")]
    [InlineData("Salary^E^Wage", "Salary^E^Wage")]
    [InlineData("Salary^Wage", "Salary^Wage")]
    [InlineData("Salary", "Salary")]
    [InlineData(null, null)]
    public void PayrollItemTextIsZeroFilledBetweenItsLastTwoCarets(string text, string expected)
    {
        Assert.Equal(expected, PayrollItemStringParser.GetPayrollItemSearchString(text));
    }

    [Fact]
    public void SearchDataAdaptorReadsANullAmountAsZero()
    {
        var adaptor = DataAdaptorFactory.GetAdaptorType(AdaptorTypes.SearchData);
        var rows = new List<DocumentData>();
        try
        {
            // ExecuteCommand runs the adaptor's query; ReadData then yields one DocumentData per
            // row and null after the last.
            Assert.True(adaptor.ExecuteCommand());
            DocumentData row;
            while ((row = (DocumentData)adaptor.ReadData()) != null)
            {
                rows.Add(row);
            }
        }
        finally
        {
            // Closing in finally keeps a failed read from leaving the adaptor and the server
            // connection open for later tests.
            adaptor.Close();
            ConnectionManager.Instance.CloseSearchIndexDBConnection();
        }
        // Entity 2001 is the sample row whose amount is null; 501 checks that a real amount,
        // 18.50, is kept.
        Assert.Equal(0m, rows.Single(row => row.entity_id == 2001).amount_amt);
        Assert.Equal(18.50m, rows.Single(row => row.entity_id == 501).amount_amt);
    }

    [Fact]
    public void AServerConnectionThatFailedToOpenIsOpenedAgainOnTheNextCall()
    {
        var connectionString = Environment.GetEnvironmentVariable("QBSEARCH_CONNECTION");
        ConnectionManager.Instance.CloseSearchIndexDBConnection();
        // The database engine is not reachable yet.
        Environment.SetEnvironmentVariable("QBSEARCH_CONNECTION", connectionString + ";Host=localhost:1");
        try
        {
            // The appended Host key comes after any in the string, so DbConnectionStringBuilder
            // uses it. Nothing listens on port 1, so the open fails.
            Assert.ThrowsAny<Exception>(() => ConnectionManager.Instance.GetServerConnectionCommand());
        }
        finally
        {
            Environment.SetEnvironmentVariable("QBSEARCH_CONNECTION", connectionString);
        }
        using (var command = ConnectionManager.Instance.GetServerConnectionCommand())
        {
            command.CommandText = "SELECT 1";
            command.ExecuteNonQuery();
        }
        ConnectionManager.Instance.CloseSearchIndexDBConnection();
    }

    [Fact]
    public void AFinishedIndexerLeavesTheSearchUserConnectionOfALaterReadOpen()
    {
        var companyFile = SampleCompany.NewCompanyFile();
        Assert.Null(MessageLoop.Index(companyFile).Error);
        using (var command = ConnectionManager.Instance.GetSearchUserConnectionCommand())
        {
            // The finished indexer is collected while the later read is under way.
            GC.Collect();
            GC.WaitForPendingFinalizers();
            command.CommandText = "SELECT count(*) FROM QBAdminGroup.v_search_data";
            // The read succeeds only while the search user connection is still open after the
            // finished indexer was collected.
            command.ExecuteReader().Close();
        }
        ConnectionManager.Instance.CloseSearchIndexUserConnection();
        ConnectionManager.Instance.CloseSearchIndexDBConnection();
        Directory.Delete(Path.GetDirectoryName(companyFile), true);
    }

    [Fact]
    public void AFailedRunStillReleasesTheLock()
    {
        SampleCompany.Load();
        var companyFile = SampleCompany.NewCompanyFile();
        Directory.CreateDirectory(Path.GetDirectoryName(companyFile));
        // A file where the index folder should go: no index can be written.
        File.WriteAllText(companyFile + ".SearchIndex", string.Empty);

        // The failure reaches the caller as the completion's Error, not as an exception.
        Assert.NotNull(MessageLoop.Index(companyFile).Error);
        Assert.Equal(0L, SampleCompany.Scalar("SELECT count(*) FROM QBAdminGroup.LOCKS"));
        Directory.Delete(Path.GetDirectoryName(companyFile), true);
    }
}
