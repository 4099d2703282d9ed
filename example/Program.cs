// The host's part, for trying the library on a company file: index it, search it, ask for suggestions.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using QBSearchIndexer;
using QBSearchIndexer.DataSearcher;

/// <summary>
/// Exit code 2 marks bad arguments, apart from 1 for a missing index or a failed run.
/// </summary>
static class Program
{
    const string Usage = "usage: Example index <company file>\n"
        + "       Example search <company file> <key> <iv> <keyword> [<from yyyyMMdd or -> <to yyyyMMdd or -> <None|EqualTo|GreaterThan|LesserThan|InBetween> <amount1> <amount2>]\n"
        + "       Example suggest <company file> <text> [count]";

    static int Main(string[] args)
    {
        // At least a command and a company file are needed; a single argument leaves the command
        // empty, so it falls through to the usage text.
        var command = args.Length > 1 ? args[0] : string.Empty;
        if (command == "index") return Index(args[1]);
        // A search takes exactly 5 arguments (keyword only) or 10 (with the five filter values);
        // any other count prints the usage text.
        if (command == "search" && (args.Length == 5 || args.Length == 10)) return Search(args);
        // Without text the search gets an empty string, which SearchSuggestions answers with
        // false; the count defaults to 10, and int.Parse throws on a non-number.
        if (command == "suggest") return Suggest(args[1], args.Length > 2 ? args[2] : string.Empty, args.Length > 3 ? int.Parse(args[3]) : 10);
        Console.Error.WriteLine(Usage);
        return 2;
    }

    static int Index(string companyFile)
    {
        // Index returns only after the completion handler has run, so Error is final here; null
        // means the run succeeded.
        var error = MessageLoop.Index(companyFile).Error;
        Console.WriteLine(error == null ? "Indexing completed" : "Indexing failed: " + error.Message);
        return error == null ? 0 : 1;
    }

    static int Search(string[] args)
    {
        var searcher = new QBIndexSearcher(args[1]);
        if (!searcher.IsIndexValid())
        {
            Console.WriteLine("No search index for " + args[1]);
            return 1;
        }
        searcher.InitializeComponents();
        searcher.InitializeDataSecurity(args[2], args[3]);
        FilterData filter = null;
        if (args.Length == 10)
        {
            // A "-" leaves that date bound null. Enum.Parse reads the filter name case-sensitively
            // and throws on an unknown one. The amounts parse in the invariant culture, so "12.5"
            // reads the same in any locale.
            filter = new FilterData(args[5] == "-" ? null : args[5], args[6] == "-" ? null : args[6],
                (FilterType)Enum.Parse(typeof(FilterType), args[7]),
                float.Parse(args[8], CultureInfo.InvariantCulture), float.Parse(args[9], CultureInfo.InvariantCulture));
        }
        var hitsByType = searcher.SearchKeyword(args[4], filter);
        // The cast gives access to MoveNext with an entity type, which walks the hits of that type
        // alone.
        var results = (QBIndexSearcherResultSet)searcher.GetEnumerator();
        // Types with no hits are skipped, and ToList fixes the key list before the walk.
        foreach (var type in hitsByType.Keys.Where(type => hitsByType[type].Count > 0).ToList())
        {
            while (results.MoveNext((EntityTypes)type))
            {
                var hit = (Hashtable)results.Current;
                Console.WriteLine("{0} {1} {2:yyyy-MM-dd HH:mm:ss.fff} {3} {4}", hit["entity_type"], hit["entity_id"],
                    hit["transaction_date"], hit["amount_amt"], hit["search_data"]);
            }
        }
        Console.WriteLine("Total results: " + results.TotalResultCount());
        Console.WriteLine("Last index time: " + searcher.GetLastIndexRefreshTime());
        searcher.ReleaseComponents();
        return 0;
    }

    static int Suggest(string companyFile, string text, int count)
    {
        var searcher = new QBSuggestionSearcher(companyFile);
        if (!searcher.IsIndexValid())
        {
            Console.WriteLine("No suggestion index for " + companyFile);
            return 1;
        }
        searcher.InitializeComponents();
        if (searcher.SearchSuggestions(text, count))
        {
            var words = searcher.GetEnumerator();
            while (words.MoveNext())
            {
                Console.WriteLine(words.Current);
            }
        }
        else
        {
            Console.WriteLine("Empty text gives no suggestions");
        }
        searcher.ReleaseComponents();
        return 0;
    }
}
