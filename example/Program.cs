/*
 * Writes the proxy settings and one account mapping into a SQLite database, then drives
 * TALLATORCbsProviderProxy through two cheques and a balance query. The outward cheque goes
 * through fund transfer, authorization, collection and collection authorization; the inward cheque
 * goes through fund transfer and authorization. Each step is called in order with the cheque's
 * trace id, and the profile fetched from RepoStore shows the CBS numbers the steps produced.
 * PrepareDatabase runs first, so the settings and the mapping are written before any proxy call.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Enumeration;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.ProxyBL;
using Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Types.TALLATOR;

namespace CbsProxyExample
{
    /// <summary>
    /// Does the middleware's part: prepares the proxy database, then sends one outward and one
    /// inward cheque through their steps and queries one balance. Start the CBS stand-in first:
    /// dotnet run --project stubs/TallatorCbs -- 8085
    /// </summary>
    public class Program
    {
        public static void Main(string[] args)
        {
            string cbsPort = args.Length > 0 ? args[0] : "8085";
            PrepareDatabase(Path.Combine(AppContext.BaseDirectory, "example.db"), cbsPort);

            var proxy = new TALLATORCbsProviderProxy();
            // The tick count gives each run a new trace id, since example.db and its rows are kept
            // between runs.
            string outwardTraceId = "OUT" + DateTime.Now.Ticks;
            // Debits 990000000000001 and credits 010012345678901 with 1500 BDT.
            var outwardFt = proxy.SendOutwardFundTransferRequest(Cheque(outwardTraceId, "990000000000001", "010012345678901", 1500));
            Console.WriteLine("Outward FT: {0}", outwardFt.CbsFtNo);
            proxy.SendOutwardAuthorizationRequest(outwardTraceId, "0001");
            // The values printed after the collection calls are read from this object without
            // fetching the profile again.
            var outward = proxy.RepoStore.T24TransactionProfileRepository.GetTransactionProfile(outwardTraceId);
            Console.WriteLine("Outward authorization: {0}, collection record {1}", outward.CbsAuthorizationTxNo, outward.CbsOutwardCCNo);
            proxy.SendOutwardCollectionRequest(outwardTraceId, "0001", false);
            Console.WriteLine("Outward collection (Paid): {0}", outward.CbsOutwardCollectionTxNo);
            proxy.SendOutwardCollectionAuthorizationRequest(outwardTraceId, "0001");
            Console.WriteLine("Outward collection authorization: {0}", outward.CbsOutwardCollectionAuthorizationTxNo);

            // The cheque account 1234567890123 reaches the CBS as the account AccountMapper gives.
            string inwardTraceId = "IN" + DateTime.Now.Ticks;
            // The debit account and the routing number 125150000 set by Cheque match the
            // AccountMapper row written by PrepareDatabase.
            var inwardFt = proxy.SendInwardFundTransferRequest(Cheque(inwardTraceId, "1234567890123", "990000000000002", 500));
            Console.WriteLine("Inward FT: {0}", inwardFt.CbsFtNo);
            proxy.SendInwardAuthorizationRequest(inwardTraceId, "0001");
            Console.WriteLine("Inward authorization: {0}",
                proxy.RepoStore.T24TransactionProfileRepository.GetTransactionProfile(inwardTraceId).CbsAuthorizationTxNo);

            var balance = proxy.QueryBalance("0012345678901", "0001");
            Console.WriteLine("Balance of {0} ({1}): {2}", balance.T24AccountNumber, balance.AccountHolderName, balance.AccountBalance);
        }

        /// <summary>
        /// Only the trace id, the two accounts and the amount vary. Branch 0001, BDT, cheque
        /// number, routing number 125150000 and the Regular session are fixed, and the settlement
        /// date is today.
        /// </summary>
        private static TallatorCbsFtRequest Cheque(string traceId, string debitAccount, string creditAccount, double amount)
        {
            return new TallatorCbsFtRequest
            {
                CallerTraceIdId = traceId,
                InternalBranchCode = "0001",
                CurrencyName = CurrencyName.BDT,
                DebitAccount = debitAccount,
                CreditAccount = creditAccount,
                Amount = amount,
                SettlementDateTime = DateTime.Today,
                ChequeNo = "4711001",
                IssuingOrPresentingBankName = "Sonali Bank",
                AccountTransactionCode = "CHQ",
                InstrumentRoutingNumber = "125150000",
                ClearingSession = ClearingSession.Regular
            };
        }

        /// <summary>
        /// Creates the database from the shipped schema when it is missing, and writes the settings
        /// that point the proxy at the stand-in and the shipped templates.
        /// </summary>
        private static void PrepareDatabase(string databaseFile, string cbsPort)
        {
            // Checked before Open, because opening a SQLite connection creates a missing file, and
            // a check made after it would always find one.
            bool isNew = !File.Exists(databaseFile);
            using (var connection = new SQLiteConnection("data source=" + databaseFile))
            {
                connection.Open();
                if (isNew)
                {
                    // The schema script runs only for a new file; an existing database keeps its
                    // tables and rows.
                    Execute(connection, File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "T24CbsProviderProxy.sql")));
                }
                var settings = new Dictionary<string, string>
                {
                    { "CbsWebServiceApiUrl", "http://127.0.0.1:" + cbsPort + "/" },
                    { "TallatorCbsInputterUserId", "INPUTTER1" },
                    { "TallatorCbsInputterPassword", "in-pass" },
                    { "CbsAuthorizerUserId", "AUTHORISER1" },
                    { "CbsAuthorizerPassword", "au-pass" },
                    { "CbsApiMiddleUserId", "CPSMIDDLEWARE" },
                    { "CbsApiMiddlewarePassword", "mw-pass-1" },
                    { "CbsApiMiddlewareFixedRefKey", "CPS" },
                    { "CbsApiMiddlewareFixedMethodName", "OFS.REQUEST" },
                    { "T24CbsInputStringTemplateDir", Path.Combine(AppContext.BaseDirectory, "CbsTemplates") },
                    { "CbsApiMiddlewareTimeout", "10000" },
                    { "T24CommaSeparatedCbsAccountPrefix", "01,02" },
                    { "ShouldUseAccountMapperDb", "false" }
                };
                foreach (var setting in settings)
                {
                    // On a rerun, INSERT OR REPLACE replaces a row that clashes with a unique key
                    // of the table instead of failing, so the URL follows the current port.
                    Execute(connection, "INSERT OR REPLACE INTO CbsProxySetting (LookupKey, Value) VALUES (@p0, @p1)", setting.Key, setting.Value);
                }
                Execute(connection, "INSERT OR REPLACE INTO AccountMapper (RoutingNumber, ChequeAccount, CbsAccount) VALUES (@p0, @p1, @p2)",
                    "125150000", "1234567890123", "010012345678901");
            }
        }

        private static void Execute(SQLiteConnection connection, string sql, params string[] values)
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
    }
}
