/*
 * Stand-in for two outside web services that MixForward's autonomous plug-ins poll, served from one
 * loopback port:
 * - the SelvaVel purchases API (plug-in 002): POST /api/get-purchases with the token in the
 *   Authorization header and a JSON body {date_from, date_to, with_noauth_purchase}; answers
 *   {success, list} with the purchases whose purchase_datetime lies in the range;
 * - the OFD platform's fiscal-data API (plug-in 020): GET /ofd/kkts with the token in the TOKEN
 *   header answers the organisation's register list; GET /ofd/<register>/receipts?dateFrom=&dateTo=
 *   answers {receipts} with that register's receipts (kktRegId) whose receiptDate lies in the range.
 * Usage: PurchasesApi.exe <port> <token> <data folder>. The data folder holds purchases.json (array
 * of purchases), kkts.json (the register list reply) and receipts.json (array of receipts); they are
 * read on every request, so receipts added while it runs are served too. A range is [from, to): the
 * start is inclusive and the end exclusive, so adjoining ranges never give a record twice. A wrong
 * token gets 401, an unknown path 404, a missing or bad date 400.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web.Script.Serialization;

namespace PurchasesApi
{
    internal static class Program
    {
        private static readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private static readonly Regex _receiptsPath = new Regex("^/ofd/(?<register>[^/]+)/receipts$");
        private static string _token;
        private static string _dataFolder;

        private static int Main(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("Usage: PurchasesApi.exe <port> <token> <data folder>");
                return 1;
            }
            _token = args[1];
            _dataFolder = args[2];

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("PurchasesApi listening on http://127.0.0.1:{0}/ (data {1})", args[0], Path.GetFullPath(_dataFolder));
            while (true)
            {
                handle(listener.GetContext());
            }
        }

        private static void handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath;
            Match receipts = _receiptsPath.Match(path);
            int status;
            string body;
            string note = string.Empty;
            try
            {
                if (request.HttpMethod == "POST" && path == "/api/get-purchases")
                {
                    status = checkToken(request.Headers["Authorization"], out body);
                    if (status == 200)
                    {
                        string text;
                        using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                            text = reader.ReadToEnd();
                        var query = (Dictionary<string, object>)_json.DeserializeObject(text);
                        var list = inRange(readArray("purchases.json"), "purchase_datetime", (string)query["date_from"], (string)query["date_to"]);
                        body = _json.Serialize(new Dictionary<string, object> { { "success", true }, { "list", list } });
                        note = list.Count + " purchase(s)";
                    }
                }
                else if (request.HttpMethod == "GET" && path == "/ofd/kkts")
                {
                    status = checkToken(request.Headers["TOKEN"], out body);
                    if (status == 200)
                        body = File.ReadAllText(Path.Combine(_dataFolder, "kkts.json"));
                }
                else if (request.HttpMethod == "GET" && receipts.Success)
                {
                    status = checkToken(request.Headers["TOKEN"], out body);
                    if (status == 200)
                    {
                        string register = receipts.Groups["register"].Value;
                        var list = inRange(readArray("receipts.json").Where(r => (r["kktRegId"] as string) == register),
                                           "receiptDate", request.QueryString["dateFrom"], request.QueryString["dateTo"]);
                        body = _json.Serialize(new Dictionary<string, object> { { "receipts", list } });
                        note = list.Count + " receipt(s)";
                    }
                }
                else
                {
                    status = 404;
                    body = "{\"success\":false,\"error\":\"unknown path\"}";
                }
            }
            catch (Exception ex) when (ex is FormatException || ex is KeyNotFoundException || ex is InvalidCastException || ex is ArgumentException)
            {
                status = 400;
                body = _json.Serialize(new Dictionary<string, object> { { "success", false }, { "error", ex.Message } });
            }

            Console.WriteLine("{0} {1} -> {2} {3}", request.HttpMethod, request.Url.PathAndQuery, status, note);
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        private static int checkToken(string given, out string body)
        {
            body = "{\"success\":false,\"error\":\"wrong token\"}";
            return given == _token ? 200 : 401;
        }

        /// <summary>
        /// The records of a data file (a JSON array of objects); a missing file holds none.
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> readArray(string name)
        {
            string file = Path.Combine(_dataFolder, name);
            if (!File.Exists(file))
                return Enumerable.Empty<Dictionary<string, object>>();
            return ((object[])_json.DeserializeObject(File.ReadAllText(file))).Cast<Dictionary<string, object>>();
        }

        /// <summary>
        /// The records whose date field lies in [from, to).
        /// </summary>
        private static List<Dictionary<string, object>> inRange(IEnumerable<Dictionary<string, object>> records, string field, string from, string to)
        {
            DateTime start = parseDate(from);
            DateTime end = parseDate(to);
            return records.Where(r =>
            {
                DateTime date = parseDate((string)r[field]);
                return date >= start && date < end;
            }).ToList();
        }

        private static DateTime parseDate(string text)
        {
            if (text == null)
                throw new FormatException("date missing");
            return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.None);
        }
    }
}
