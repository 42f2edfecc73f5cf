/*
 * Stand-in for the video system's event API that the SecurOS plug-in (015) subscribes to, on a
 * loopback port:
 * - POST /api/v1/events/subscriptions with Basic auth and a JSON body {callback, filter: {action, id,
 *   type}} keeps the subscription and answers 201 {status: "success", data: {id, callback, filter}};
 * - DELETE /api/v1/events/subscriptions/<id> drops it and answers 200 with the same shape.
 * Wrong credentials get 401, a body without an absolute http callback or a filter type 400, an
 * unknown subscription or path 404.
 * Events come from a data file: a JSON array of events {type, id, action, time, params}. Every time
 * the file is written, each subscription gets one POST to its callback with the JSON array of the
 * file's events its filter matches (same type; id and action too when the filter gives them).
 * Usage: SecurOSServer.exe <port> <login> <password> <events file>
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;

namespace SecurOSServer
{
    internal static class Program
    {
        private const string SUBSCRIPTIONS = "/api/v1/events/subscriptions";
        private static readonly JavaScriptSerializer _json = new JavaScriptSerializer();
        private static readonly Dictionary<string, Dictionary<string, object>> _subscriptions = new Dictionary<string, Dictionary<string, object>>();
        private static string _authorization;
        private static int _lastId;

        private static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("Usage: SecurOSServer.exe <port> <login> <password> <events file>");
                return 1;
            }
            _authorization = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(args[1] + ":" + args[2]));
            string eventsFile = Path.GetFullPath(args[3]);
            new Thread(() => watchEvents(eventsFile)) { IsBackground = true }.Start();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("SecurOSServer listening on http://127.0.0.1:{0}/api/v1/ (events {1})", args[0], eventsFile);
            while (true)
            {
                handle(listener.GetContext());
            }
        }

        private static void handle(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            int status = 404;
            object reply = new Dictionary<string, object> { { "status", "error" } };
            try
            {
                if (request.Headers["Authorization"] != _authorization)
                {
                    status = 401;
                }
                else if (request.HttpMethod == "POST" && path == SUBSCRIPTIONS)
                {
                    string body;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var subscription = _json.Deserialize<Dictionary<string, object>>(body);
                    var filter = subscription["filter"] as Dictionary<string, object>;
                    Uri callback;
                    if (filter == null || string.IsNullOrEmpty(filter["type"] as string)
                        || !Uri.TryCreate(subscription["callback"] as string, UriKind.Absolute, out callback) || callback.Scheme != "http")
                    {
                        status = 400;
                    }
                    else
                    {
                        lock (_subscriptions)
                        {
                            subscription["id"] = (++_lastId).ToString();
                            _subscriptions[(string)subscription["id"]] = subscription;
                        }
                        Console.WriteLine("subscription {0} created: {1}", subscription["id"], body);
                        status = 201;
                        reply = success(subscription);
                    }
                }
                else if (request.HttpMethod == "DELETE" && path.StartsWith(SUBSCRIPTIONS + "/"))
                {
                    string id = path.Substring(SUBSCRIPTIONS.Length + 1);
                    Dictionary<string, object> subscription;
                    lock (_subscriptions)
                    {
                        if (_subscriptions.TryGetValue(id, out subscription))
                            _subscriptions.Remove(id);
                    }
                    if (subscription != null)
                    {
                        Console.WriteLine("subscription {0} deleted", id);
                        status = 200;
                        reply = success(subscription);
                    }
                }
            }
            catch (Exception e)
            {
                // An unreadable body or one without callback or filter.
                Console.WriteLine("bad request: {0}", e.Message);
                status = 400;
            }

            byte[] bytes = Encoding.UTF8.GetBytes(_json.Serialize(reply));
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
            Console.WriteLine("{0} {1} -> {2}", request.HttpMethod, path, status);
        }

        private static Dictionary<string, object> success(Dictionary<string, object> subscription)
        {
            return new Dictionary<string, object> { { "status", "success" }, { "data", subscription } };
        }

        /// <summary>
        /// Looks at the events file four times a second; a new write time or length counts as a
        /// new version, which is posted once it reads as a JSON array.
        /// </summary>
        private static void watchEvents(string file)
        {
            string posted = null;
            while (true)
            {
                Thread.Sleep(250);
                var info = new FileInfo(file);
                if (!info.Exists)
                    continue;
                string version = info.LastWriteTimeUtc.Ticks + "/" + info.Length;
                if (version == posted)
                    continue;
                try
                {
                    var events = _json.Deserialize<List<Dictionary<string, object>>>(File.ReadAllText(file, Encoding.UTF8));
                    posted = version;
                    postEvents(events);
                }
                catch (Exception e)
                {
                    // Read again on the next look, the file may still be being written.
                    Console.WriteLine("cannot read {0}: {1}", file, e.Message);
                }
            }
        }

        private static void postEvents(List<Dictionary<string, object>> events)
        {
            List<Dictionary<string, object>> subscriptions;
            lock (_subscriptions)
                subscriptions = _subscriptions.Values.ToList();
            foreach (var subscription in subscriptions)
            {
                var filter = (Dictionary<string, object>)subscription["filter"];
                var matching = events.Where(e => matches(filter, "type", e) && matches(filter, "id", e) && matches(filter, "action", e)).ToList();
                if (matching.Count == 0)
                    continue;
                string callback = (string)subscription["callback"];
                try
                {
                    using (var client = new WebClient())
                    {
                        client.Headers[HttpRequestHeader.ContentType] = "application/json; charset=utf-8";
                        client.UploadData(callback, "POST", Encoding.UTF8.GetBytes(_json.Serialize(matching)));
                    }
                    Console.WriteLine("posted {0} event(s) to {1} for subscription {2}", matching.Count, callback, subscription["id"]);
                }
                catch (Exception e)
                {
                    Console.WriteLine("cannot post to {0}: {1}", callback, e.Message);
                }
            }
        }

        /// <summary>
        /// An empty filter field matches any value.
        /// </summary>
        private static bool matches(Dictionary<string, object> filter, string field, Dictionary<string, object> ev)
        {
            string wanted = filter.ContainsKey(field) ? filter[field] as string : null;
            return string.IsNullOrEmpty(wanted) || (ev.ContainsKey(field) && Convert.ToString(ev[field]) == wanted);
        }
    }
}
