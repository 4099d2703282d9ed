using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using iAnywhere.Data.SQLAnywhere;
using ManagedCommon.Utils;
using QBSearchIndexer;
using QBSearchIndexer.DataSearcher;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The sample company of stubs/company.sql, loaded into the company database and indexed once into
/// a temporary folder, as the example does it.
/// </summary>
public class SampleCompany : IDisposable
{
    public const string Key = "Kq3v9XbT2mLw8ZrP5nYc1HdF7sJg4QeA";
    public const string IV = "u6Rt0WzN3pLk8VbE";

    public readonly string CompanyFile = NewCompanyFile();
    public readonly DateTime Started;
    public readonly RunWorkerCompletedEventArgs Completion;
    public readonly DateTime Finished;

    public SampleCompany()
    {
        Load();
        Started = DateTime.Now;
        Completion = MessageLoop.Index(CompanyFile);
        Finished = DateTime.Now;
    }

    public static string NewCompanyFile()
    {
        return Path.Combine(Path.GetTempPath(), "QBSearchTests", Guid.NewGuid().ToString("N"), "Sample.qbw");
    }

    /// <summary>
    /// Loads company.sql afresh. Its schema is new, so the search user's open connection is closed
    /// too, as a new host process would start without one.
    /// </summary>
    public static void Load()
    {
        using (var connection = OpenAsAdmin())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "company.sql"));
            command.ExecuteNonQuery();
        }
        ConnectionManager.Instance.CloseSearchIndexUserConnection();
    }

    /// <summary>The first column of the first row, read as the admin on a connection of its own.</summary>
    public static object Scalar(string sql)
    {
        using (var connection = OpenAsAdmin())
        using (var command = connection.CreateCommand())
        {
            command.CommandText = sql;
            using (var reader = command.ExecuteReader())
            {
                reader.Read();
                return reader[0];
            }
        }
    }

    static SAConnection OpenAsAdmin()
    {
        var connection = new SAConnection(new ProxyToQb().GetDbConnectionString() + ";Pooling=false");
        connection.Open();
        return connection;
    }

    /// <summary>Every hit of the keyword, type by type, as the result set gives them.</summary>
    public static List<Hashtable> Search(string companyFile, string keyword, FilterData filter = null)
    {
        var searcher = new QBIndexSearcher(companyFile);
        searcher.InitializeComponents();
        searcher.InitializeDataSecurity(Key, IV);
        try
        {
            var hitsByType = searcher.SearchKeyword(keyword, filter);
            var results = (QBIndexSearcherResultSet)searcher.GetEnumerator();
            var hits = new List<Hashtable>();
            foreach (var type in hitsByType.Keys.ToList())
            {
                while (results.MoveNext((EntityTypes)type))
                {
                    hits.Add((Hashtable)results.Current);
                }
            }
            Assert.Equal(hits.Count, results.TotalResultCount());
            return hits;
        }
        finally
        {
            searcher.ReleaseComponents();
        }
    }

    /// <summary>The distinct entity type and id of each hit, such as "21:1001".</summary>
    public static string[] Entities(string companyFile, string keyword, FilterData filter = null)
    {
        return Search(companyFile, keyword, filter).Select(hit => hit["entity_type"] + ":" + hit["entity_id"]).Distinct().ToArray();
    }

    public void Dispose()
    {
        Directory.Delete(Path.GetDirectoryName(CompanyFile), true);
    }
}

[CollectionDefinition("SampleCompany")]
public class SampleCompanyCollection : ICollectionFixture<SampleCompany>
{ }
