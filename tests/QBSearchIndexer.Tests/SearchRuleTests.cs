/*
 * Checks the rules that searching relies on, using the sample company indexed once by the shared
 * fixture: encryption round trips, how FilterData stores its amounts, how date and amount filters
 * narrow the "acme" hits, how commas inside search data survive, and how a non-numeric date is
 * reported. Each test builds its own filter or searcher over the fixture's company file.
 */
using System;
using System.Linq;
using QBSearchIndexer;
using QBSearchIndexer.DataSearcher;
using Xunit;

/// <summary>The rules that searching rests on, on the sample company's index.</summary>
[Collection("SampleCompany")]
public class SearchRuleTests
{
    readonly SampleCompany company;

    public SearchRuleTests(SampleCompany company)
    {
        this.company = company;
    }

    [Fact]
    public void DataSecurityRoundTripsAndGivesEmptyForAWrongKeyOrTextThatIsNotBase64()
    {
        var security = DataSecurity.Instance;
        security.InitializeDataSecurity(SampleCompany.Key, SampleCompany.IV);
        var encrypted = security.Encrypt("21,1001,20260315144530.250,250.00,INV-1001");
        Assert.Equal("21,1001,20260315144530.250,250.00,INV-1001", security.Decrypt(encrypted));
        Assert.Equal(string.Empty, security.Decrypt("not Base64!"));
        // Only the first two characters of the key change, yet the earlier ciphertext must decrypt
        // to an empty string rather than throw.
        security.InitializeDataSecurity("Zz" + SampleCompany.Key.Substring(2), SampleCompany.IV);
        Assert.Equal(string.Empty, security.Decrypt(encrypted));
    }

    [Fact]
    public void FilterDataKeepsAmount1OnlyForInBetween()
    {
        Assert.Equal(5f, new FilterData(null, null, FilterType.InBetween, 5, 7).Amount1);
        Assert.Equal(0f, new FilterData(null, null, FilterType.GreaterThan, 5, 7).Amount1);
    }

    // "acme" stands in the customer (2026-01-05, amount 0), the invoice (2026-03-15, 250) and the
    // check (2026-05-01, NULL amount, so 0).
    [Theory]
    [InlineData("20260315", null, FilterType.None, 0, 0, "21:1001 23:2001")]
    [InlineData(null, "20260315", FilterType.None, 0, 0, "1:101 21:1001")]
    [InlineData(null, null, FilterType.EqualTo, 0, 250, "21:1001")]
    [InlineData(null, null, FilterType.GreaterThan, 0, 0, "21:1001")]
    [InlineData(null, null, FilterType.LesserThan, 0, 250, "1:101 23:2001")]
    [InlineData(null, null, FilterType.InBetween, 0, 250, "1:101 21:1001 23:2001")]
    public void FiltersKeepTheHitsWithinTheirBounds(string fromDate, string toDate, FilterType type, float amount1, float amount2, string expected)
    {
        // Amount1 is zero except for InBetween, so the single bound is amount2. GreaterThan 0
        // drops both zero amounts and LesserThan 250 drops the invoice, so both are strict, while
        // InBetween 0 to 250 keeps all three.
        var filter = new FilterData(fromDate, toDate, type, amount1, amount2);
        Assert.Equal(expected, string.Join(" ", SampleCompany.Entities(company.CompanyFile, "acme", filter)));
    }

    [Fact]
    public void ResultSetJoinsSearchDataThatHoldsCommas()
    {
        // Assert.Single fails unless exactly one hit matches. The expected text joins the fields
        // with '^' and keeps the comma inside the memo.
        var check = Assert.Single(SampleCompany.Search(company.CompanyFile, "refund"));
        Assert.Equal("CHK-2001^Acme Widgets^Refund, returned goods", check["search_data"]);
    }

    [Fact]
    public void SearchKeywordRethrowsOnADateThatIsNotANumber()
    {
        var searcher = new QBIndexSearcher(company.CompanyFile);
        searcher.InitializeComponents();
        // The dashed date is not all digits, so the FormatException comes out of SearchKeyword to
        // the caller.
        Assert.Throws<FormatException>(() => searcher.SearchKeyword("acme", new FilterData("2026-03-15", null, FilterType.None, 0, 0)));
        searcher.ReleaseComponents();
    }
}
