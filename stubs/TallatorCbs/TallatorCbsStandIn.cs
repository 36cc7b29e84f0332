// Stand-in for the bank's core banking system (the Tallator CBS), which is not part of this
// repository. It answers the input strings that the proxy's communicator posts, keeps the
// accounts of cbs-data.txt and its records in memory, and computes every reply from the request.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web;

namespace TallatorCbs
{
    public class TallatorCbsStandIn : IDisposable
    {
        private class Account
        {
            public string HolderName;
            public decimal Balance;
        }

        private class CbsRecord
        {
            public string Application;
            public string Version;
            public string Inputter;
            public bool IsAuthorised;
            public Dictionary<string, string> Fields;
        }

        private readonly HttpListener _listener = new HttpListener();
        private readonly object _lock = new object();
        private readonly Dictionary<string, Account> _accounts = new Dictionary<string, Account>();
        private readonly Dictionary<string, CbsRecord> _records = new Dictionary<string, CbsRecord>();
        private string[] _middlewareSignOn;
        private int _lastRecordNo;

        /// <summary>
        /// Reads the middleware sign-on (user id, password, method name) and the accounts from the
        /// data file, and listens on 127.0.0.1:port once started.
        /// </summary>
        public TallatorCbsStandIn(int port, string dataFile)
        {
            foreach (string[] line in File.ReadAllLines(dataFile).Where(l => l.Length > 0 && l[0] != '#').Select(l => l.Split(',')))
            {
                if (line[0] == "middleware")
                {
                    _middlewareSignOn = line.Skip(1).ToArray();
                }
                else if (line[0] == "account")
                {
                    _accounts[line[1]] = new Account { HolderName = line[2], Balance = decimal.Parse(line[3], CultureInfo.InvariantCulture) };
                }
            }
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Close();
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                string reply;
                lock (_lock)
                {
                    reply = Reply(HttpUtility.ParseQueryString(body));
                }
                byte[] bytes = Encoding.UTF8.GetBytes(reply);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// Answers "APPLICATION,VERSION/FUNCTION/PROCESS,USER/PASSWORD/BRANCH,RECORDID,FIELD::=VALUE,..."
        /// with "RECORDID/REF/1,FIELD=VALUE,..." or "RECORDID/REF/-1,CODE=MESSAGE".
        /// </summary>
        private string Reply(NameValueCollection form)
        {
            string refNo = form["RefNo"];
            if (!new[] { form["UserId"], form["Password"], form["MethodName"] }.SequenceEqual(_middlewareSignOn))
            {
                return Error("", refNo, "EB-SECURITY", "Wrong middleware user id, password or method name");
            }
            string[] parts = (form["InputString"] ?? "").Split(',');
            string[] operation = parts.Length < 4 ? new string[0] : parts[1].Split('/');
            if (operation.Length != 3)
            {
                return Error("", refNo, "EB-REQUEST", "Unreadable input string");
            }
            string application = parts[0], function = operation[1], process = operation[2];
            string user = parts[2].Split('/')[0], recordId = parts[3];
            var fields = parts.Skip(4).Select(f => f.Split(new[] { "::=" }, 2, StringSplitOptions.None))
                .Where(pair => pair.Length == 2).ToDictionary(pair => pair[0], pair => pair[1]);

            Account account;
            if (application == "ACCOUNT" && function == "S")
            {
                return _accounts.TryGetValue(recordId, out account)
                    ? string.Format(CultureInfo.InvariantCulture, "{0}/{1}/1,SHORT.TITLE={2},WORKING.BALANCE={3:0.00}", recordId, refNo, account.HolderName, account.Balance)
                    : Error(recordId, refNo, "EB-ACCOUNT", "Account " + recordId + " not found");
            }
            if ((application != "FUNDS.TRANSFER" && application != "CHEQUE.COLLECTION") || !new[] { "I", "A", "D" }.Contains(function) ||
                (process != "PROCESS" && !(process == "VALIDATE" && function == "I")))
            {
                return Error(recordId, refNo, "EB-REQUEST", "Unsupported request " + parts[0] + "," + parts[1]);
            }

            CbsRecord record = null;
            if (recordId != "" && (!_records.TryGetValue(recordId, out record) || record.Application != application))
            {
                return Error(recordId, refNo, "EB-RECORD", "Record " + recordId + " not found");
            }
            if (record != null && record.IsAuthorised)
            {
                return Error(recordId, refNo, "EB-STATE", "Record " + recordId + " is already authorised");
            }

            if (function == "I")
            {
                if (application == "FUNDS.TRANSFER")
                {
                    foreach (string accountField in new[] { "DEBIT.ACCT.NO", "CREDIT.ACCT.NO" })
                    {
                        string accountNo = fields.ContainsKey(accountField) ? fields[accountField] : "";
                        if (!_accounts.ContainsKey(accountNo))
                        {
                            return Error(recordId, refNo, "EB-ACCOUNT", "Account " + accountNo + " not found");
                        }
                    }
                    decimal amount;
                    if (!fields.ContainsKey("DEBIT.AMOUNT") || !decimal.TryParse(fields["DEBIT.AMOUNT"], NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
                    {
                        return Error(recordId, refNo, "EB-AMOUNT", "Amount must be positive");
                    }
                }
                if (process == "VALIDATE")
                {
                    return string.Format("{0}/{1}/1,REMARKS=Validated only; nothing stored", recordId, refNo);
                }
                if (record == null)
                {
                    recordId = (application == "FUNDS.TRANSFER" ? "FT" : "CC") + (++_lastRecordNo).ToString("D6");
                    _records[recordId] = record = new CbsRecord { Application = application };
                }
                record.Version = operation[0];
                record.Inputter = user;
                record.Fields = fields;
                return string.Format("{0}/{1}/1", recordId, refNo);
            }

            if (record == null)
            {
                return Error(recordId, refNo, "EB-RECORD", "No record id given");
            }
            if (function == "D")
            {
                _records.Remove(recordId);
                return string.Format("{0}/{1}/1", recordId, refNo);
            }
            if (record.Inputter == user)
            {
                return Error(recordId, refNo, "EB-INPUTTER", "Record " + recordId + " can't be authorised by its inputter " + user);
            }
            record.IsAuthorised = true;
            if (application != "FUNDS.TRANSFER")
            {
                return string.Format("{0}/{1}/1", recordId, refNo);
            }
            decimal ftAmount = decimal.Parse(record.Fields["DEBIT.AMOUNT"], CultureInfo.InvariantCulture);
            _accounts[record.Fields["DEBIT.ACCT.NO"]].Balance -= ftAmount;
            _accounts[record.Fields["CREDIT.ACCT.NO"]].Balance += ftAmount;
            if (record.Version != "OUTWARD")
            {
                return string.Format("{0}/{1}/1", recordId, refNo);
            }
            // The cheque collection record of an outward FT waits for the collection result.
            string ccNo = "CC" + (++_lastRecordNo).ToString("D6");
            _records[ccNo] = new CbsRecord { Application = "CHEQUE.COLLECTION", Version = record.Version, Inputter = user, Fields = new Dictionary<string, string> { { "FT.REF", recordId } } };
            return string.Format("{0}/{1}/1,CC.NO={2}", recordId, refNo, ccNo);
        }

        private static string Error(string recordId, string refNo, string code, string message)
        {
            return string.Format("{0}/{1}/-1,{2}={3}", recordId, refNo, code, message);
        }
    }
}
