/*
 * Checks, through the public searchers and the SampleCompany helpers, what one indexing run of the
 * sample company leaves behind. The xUnit collection hands every test the same fixture, whose
 * Completion, Started and Finished describe that run, so these tests only read its index and
 * database. Each searcher is used in one order: IsIndexValid where checked, InitializeComponents,
 * a search, reading the results, then ReleaseComponents.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QBSearchIndexer.DataSearcher;
using Xunit;

/// <summary>One test for each use the host makes of the library, on the sample company as the example indexes it.</summary>
[Collection("SampleCompany")]
public class IndexAndSearchTests
{
    readonly SampleCompany company;

    public IndexAndSearchTests(SampleCompany company)
    {
        this.company = company;
    }

    [Fact]
    public void IndexingBuildsTheSearchIndexOfEveryRecord()
    {
        Assert.Null(company.Completion.Error);
        // Entities lists hits as type:id strings. Contains allows other records that share the
        // word, whereas freight below must match exactly one entity.
        Assert.Contains("1:101", SampleCompany.Entities(company.CompanyFile, "acme"));
        Assert.Contains("2:201", SampleCompany.Entities(company.CompanyFile, "globex"));
        Assert.Contains("3:301", SampleCompany.Entities(company.CompanyFile, "whitfield"));
        Assert.Contains("4:401", SampleCompany.Entities(company.CompanyFile, "zenith"));
        Assert.Equal(new[] { "21:1001" }, SampleCompany.Entities(company.CompanyFile, "freight"));
        var payrollItem = Assert.Single(SampleCompany.Search(company.CompanyFile, "overtime"));
        // The stored text has its middle segment zero-filled, as PayrollItemStringParser does with
        // E12345.
        Assert.Equal("Overtime Rate^E00000^Wage", payrollItem["search_data"]);
    }

    [Fact]
    public void IndexingBuildsTheSuggestionIndexWithEachWordOnce()
    {
        var words = Suggestions("*:*", 10000);
        Assert.Equal(words.Distinct().Count(), words.Count);
        // Subset takes the superset first, so the four words must all be among the indexed ones.
        Assert.Subset(new HashSet<string>(words), new HashSet<string> { "acme", "globex", "freight", "overtime" });
    }

    [Fact]
    public void IndexingReleasesTheLockAndClosesTheServerConnection()
    {
        Assert.Equal(0L, SampleCompany.Scalar("SELECT count(*) FROM QBAdminGroup.LOCKS"));
        // A closed session leaves the server's list a moment after the client lets it go.
        var deadline = DateTime.Now.AddSeconds(5);
        // Polls every 100 ms for up to five seconds before the final check.
        while (OtherAdminSessions() > 0 && DateTime.Now < deadline)
        {
            System.Threading.Thread.Sleep(100);
        }
        Assert.Equal(0L, OtherAdminSessions());
    }

    static long OtherAdminSessions()
    {
        // Counts this user's server sessions other than the test's own, which would include a
        // connection that the run left open.
        return (long)SampleCompany.Scalar(
            "SELECT count(*) FROM pg_stat_activity WHERE usename = current_user AND pid <> pg_backend_pid()");
    }

    [Fact]
    public void KeywordSearchGivesEachHitDecrypted()
    {
        var invoice = Assert.Single(SampleCompany.Search(company.CompanyFile, "freight"));
        Assert.Equal("21", invoice["entity_type"]);
        Assert.Equal("1001", invoice["entity_id"]);
        // The date keeps its milliseconds through indexing and decryption.
        Assert.Equal(new DateTime(2026, 3, 15, 14, 45, 30, 250), invoice["transaction_date"]);
        Assert.Equal("250.00", invoice["amount_amt"]);
        // The entry stores its entity's first row, and the two rows tie in the query's order.
        Assert.Contains(invoice["search_data"], new[] { "INV-1001^Acme Widgets^Consulting services", "Delivery^Freight surcharge" });
    }

    [Fact]
    public void FilteredSearchKeepsTheHitsInDateAndAmountRange()
    {
        // The dates run from March 1 to May 31, 2026, with a LesserThan amount test; of acme's
        // hits, only entity 23:2001 passes both.
        var filter = new FilterData("20260301", "20260531", FilterType.LesserThan, 0, 100);
        Assert.Equal(new[] { "23:2001" }, SampleCompany.Entities(company.CompanyFile, "acme", filter));
    }

    [Fact]
    public void LastIndexTimeIsTheRuns()
    {
        var searcher = new QBIndexSearcher(company.CompanyFile);
        searcher.InitializeComponents();
        var time = DateTime.Parse(searcher.GetLastIndexRefreshTime());
        searcher.ReleaseComponents();
        // The lower bound is one second before Started, so a time cut to whole seconds still
        // passes.
        Assert.InRange(time, company.Started.AddSeconds(-1), company.Finished);
    }

    [Fact]
    public void SuggestionsGiveTheWordsOfAPrefixAndNoneForEmptyText()
    {
        Assert.Equal(new[] { "acme" }, Suggestions("acm*", 10));
        var searcher = new QBSuggestionSearcher(company.CompanyFile);
        searcher.InitializeComponents();
        Assert.False(searcher.SearchSuggestions(string.Empty, 10));
        // A later search on the same searcher gives its own words alone.
        searcher.SearchSuggestions("acm*", 10);
        searcher.SearchSuggestions("glob*", 10);
        var words = searcher.GetEnumerator();
        Assert.True(words.MoveNext());
        Assert.Equal("globex", words.Current);
        Assert.False(words.MoveNext());
        searcher.ReleaseComponents();
    }

    List<string> Suggestions(string text, int count)
    {
        var searcher = new QBSuggestionSearcher(company.CompanyFile);
        // The helper fails the test if the index is missing or the search is refused.
        Assert.True(searcher.IsIndexValid());
        searcher.InitializeComponents();
        Assert.True(searcher.SearchSuggestions(text, count));
        var words = new List<string>();
        var enumerator = searcher.GetEnumerator();
        while (enumerator.MoveNext())
        {
            words.Add((string)enumerator.Current);
        }
        searcher.ReleaseComponents();
        return words;
    }

    [Fact]
    public void NoIndexIsInvalidForBothSearchers()
    {
        // A new company file has never been indexed, so neither searcher finds an index.
        var neverIndexed = SampleCompany.NewCompanyFile();
        Assert.False(new QBIndexSearcher(neverIndexed).IsIndexValid());
        Assert.False(new QBSuggestionSearcher(neverIndexed).IsIndexValid());
    }
}
