using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net;
using System.Net.Sockets;
using TallatorCbs;
using Xunit;

[assembly: AssemblyFixture(typeof(Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Tests.CbsProxyFixture))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Tests
{
    /// <summary>
    /// The proxy loads its settings once per process, so the database from the shipped schema,
    /// every setting and the CBS stand-in are ready before the first proxy is created.
    /// </summary>
    public class CbsProxyFixture : IDisposable
    {
        /// <summary>
        /// Kept public so tests can reuse a value the proxy was given, such as the template
        /// directory that the communicator test passes on.
        /// </summary>
        public readonly Dictionary<string, string> Settings;
        public readonly string DatabaseFile = Path.Combine(AppContext.BaseDirectory, "proxy-tests.db");
        private readonly TallatorCbsStandIn _standIn;

        public CbsProxyFixture()
        {
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            int port = ((IPEndPoint)portFinder.LocalEndpoint).Port;
            portFinder.Stop();

            Settings = new Dictionary<string, string>
            {
                { "CbsWebServiceApiUrl", string.Format("http://127.0.0.1:{0}/", port) },
                { "TallatorCbsInputterUserId", "INPUTTER1" },
                { "TallatorCbsInputterPassword", "in-pass" },
                { "CbsAuthorizerUserId", "AUTHORISER1" },
                { "CbsAuthorizerPassword", "au-pass" },
                { "CbsApiMiddleUserId", "CPSMIDDLEWARE" },
                { "CbsApiMiddlewarePassword", "mw-pass-1" },
                { "CbsApiMiddlewareFixedRefKey", "CPS" },
                { "CbsApiMiddlewareFixedMethodName", "OFS.REQUEST" },
                { "T24CbsInputStringTemplateDir", Path.Combine(AppContext.BaseDirectory, "CbsTemplates") },
                { "CbsApiMiddlewareTimeout", "5000" },
                { "T24CommaSeparatedCbsAccountPrefix", "01,02" },
                { "ShouldUseAccountMapperDb", "false" }
            };

            // File.Delete does not throw when the file is absent, so every run starts from an
            // empty database.
            File.Delete(DatabaseFile);
            using (var connection = new SQLiteConnection("data source=" + DatabaseFile))
            {
                connection.Open();
                // The schema script runs first because the inserts below need its CbsProxySetting
                // and AccountMapper tables.
                Execute(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "T24CbsProviderProxy.sql")));
                foreach (var setting in Settings)
                {
                    // Each key and value pair becomes one row, bound to @p0 and @p1.
                    Execute(connection, "INSERT INTO CbsProxySetting (LookupKey, Value) VALUES (@p0, @p1)", setting.Key, setting.Value);
                }
                // Maps routing number 125150000 and cheque account 1234567890123 to CBS account
                // 010012345678901, the mapping the inward fund transfer test relies on.
                Execute(connection, "INSERT INTO AccountMapper (RoutingNumber, ChequeAccount, CbsAccount) VALUES (@p0, @p1, @p2)",
                    "125150000", "1234567890123", "010012345678901");
            }

            _standIn = new TallatorCbsStandIn(port, Path.Combine(AppContext.BaseDirectory, "cbs-data.txt"));
            _standIn.Start();
        }

        public static void Execute(SQLiteConnection connection, string sql, params string[] values)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                command.ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            _standIn.Dispose();
        }
    }
}
