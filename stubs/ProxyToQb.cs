// Stand-in for the host program's ManagedCommon.Utils.ProxyToQb, which hands the company database's
// connection string to the library: here it comes, in SQL Anywhere's form, from the environment
// variable QBSEARCH_CONNECTION.
using System;

namespace ManagedCommon.Utils
{
    public class ProxyToQb
    {
        public string GetDbConnectionString()
        {
            return Environment.GetEnvironmentVariable("QBSEARCH_CONNECTION");
        }
    }
}
