// Stand-in game server: HttpListener transport, form parsing, routing, reply envelope and replay of repeated requests.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Web;

namespace GameServer {
    /// <summary>A refused game request: the reply is success:false with this reason.</summary>
    public class Refusal : Exception { public Refusal(string reason) : base(reason) { } }

    /// <summary>One game request: its form fields, the player it acts on and the time it is handled.</summary>
    public class Call {
        public Dictionary<string, string> Fields;
        public Player Player;
        public long Now;
        public string this[string key] => Fields.TryGetValue(key, out var v) ? v : null;
    }

    public class Player {
        public string Id, Token;
        public JsonObject State;
        public JsonObject MiniGame; // the won steal or attack (the spin's reply) until it is completed
    }

    public partial class Server {
        readonly HttpListener listener = new HttpListener();
        readonly object gate = new object();
        readonly JsonObject serverConfig, newPlayer, gameConfig;
        readonly string configHash;
        readonly Dictionary<string, Player> players = new Dictionary<string, Player>();
        readonly Dictionary<string, string> replies = new Dictionary<string, string>(); // "userID userToken requestID" -> reply sent
        readonly Dictionary<string, Func<Call, JsonObject>> endpoints = new Dictionary<string, Func<Call, JsonObject>>();
        readonly Dictionary<string, Func<Dictionary<string, string>, JsonNode>> analytics = new Dictionary<string, Func<Dictionary<string, string>, JsonNode>>();

        internal static readonly JsonSerializerOptions Json = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        public int Port { get; }
        public string Url => "http://localhost:" + Port + "/";

        // Port 0 picks a free port (read it from Port); configPath defaults to gameConfig.json beside the assembly.
        public Server(int port, string configPath = null) {
            Port = port != 0 ? port : FreePort();
            string text = File.ReadAllText(configPath ?? Path.Combine(AppContext.BaseDirectory, "gameConfig.json"));
            var root = JsonNode.Parse(text, null, new JsonDocumentOptions { CommentHandling = JsonCommentHandling.Skip }).AsObject();
            serverConfig = root["server"].AsObject(); newPlayer = root["newPlayer"].AsObject(); gameConfig = root["gameConfig"].AsObject();
            gameConfig.Remove("configHash");
            configHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(gameConfig.ToJsonString())))[..12].ToLowerInvariant();
            gameConfig["configHash"] = configHash;
            listener.Prefixes.Add(Url);
            endpoints["initialize"] = Initialize;
            endpoints["ping"] = c => new JsonObject();
            endpoints["update_tutorial_state"] = UpdateTutorialState;
            AddWheel();
            AddTargets();
            AddFlags();
            AddAnalytics();
            AddFriends();
            AddIslands();
            AddStore();
        }

        static int FreePort() {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        public void Start() {
            listener.Start();
            Task.Run(async () => {
                while (listener.IsListening) {
                    HttpListenerContext ctx;
                    try { ctx = await listener.GetContextAsync(); } catch (Exception) { break; }
                    _ = Task.Run(() => Serve(ctx));
                }
            });
        }

        public void Stop() { if (listener.IsListening) listener.Stop(); }

        static long Now => DateTimeOffset.UtcNow.ToUnixTimeSeconds();

        void Serve(HttpListenerContext ctx) {
            int status = 200;
            string body;
            try {
                var fields = ReadFields(ctx.Request);
                string path = ctx.Request.Url.AbsolutePath.Trim('/');
                if (endpoints.TryGetValue(path, out var handler)) body = Dispatch(path, handler, fields);
                else if (analytics.TryGetValue(path, out var a)) {
                    JsonNode reply;
                    lock (gate) reply = a(fields);
                    body = reply.ToJsonString(Json);
                } else { status = 404; body = Envelope(false, "unknown_endpoint", null).ToJsonString(Json); }
            } catch (Exception e) {
                Console.Error.WriteLine("error " + ctx.Request.Url.AbsolutePath + ": " + e);
                status = 500; body = "Internal Server Error";
            }
            try {
                byte[] bytes = Encoding.UTF8.GetBytes(body);
                ctx.Response.StatusCode = status;
                ctx.Response.ContentType = status == 500 ? "text/plain; charset=utf-8" : "application/json; charset=utf-8";
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            } catch (Exception) { } // the client went away
        }

        // Form fields of a url-encoded POST plus the query string.
        static Dictionary<string, string> ReadFields(HttpListenerRequest req) {
            var fields = new Dictionary<string, string>();
            foreach (string k in req.QueryString.AllKeys) if (k != null) fields[k] = req.QueryString[k];
            if (!req.HasEntityBody) return fields;
            using (var reader = new StreamReader(req.InputStream, Encoding.UTF8)) {
                var form = HttpUtility.ParseQueryString(reader.ReadToEnd());
                foreach (string k in form.AllKeys) if (k != null) fields[k] = form[k];
            }
            return fields;
        }

        JsonObject Envelope(bool success, string reason, JsonObject data) {
            var reply = new JsonObject { ["serverTime"] = (int)Now, ["success"] = success };
            if (reason != null) reply["reason"] = reason;
            if (data != null) reply["data"] = data;
            return reply;
        }

        // Checks the session, runs the endpoint and wraps its data with the player's whole userState.
        string Dispatch(string endpoint, Func<Call, JsonObject> handler, Dictionary<string, string> fields) {
            if (Faulted(endpoint, fields) is string fault) return fault;
            var call = new Call { Fields = fields, Now = Now };
            string replyKey = call["userID"] + " " + call["userToken"] + " " + call["requestID"];
            lock (gate) {
                if (call["requestID"] != null && replies.TryGetValue(replyKey, out string stored)) {
                    Console.WriteLine("request " + endpoint + " user=" + call["userID"] + " replayed");
                    return stored;
                }
                JsonObject reply;
                try {
                    players.TryGetValue(call["userID"] ?? "", out call.Player);
                    if (call.Player != null && call["userToken"] != call.Player.Token) throw new Refusal("session_invalid");
                    if (call.Player == null && endpoint != "initialize") throw new Refusal("user_not_found");
                    if (endpoint != "initialize" && call["configHash"] != null && call["configHash"] != configHash) throw new Refusal("game_config_changed");
                    if (call.Player != null) Refresh(call.Player, call.Now);
                    JsonObject data = handler(call) ?? new JsonObject();
                    Refresh(call.Player, call.Now);
                    data["userState"] = call.Player.State.DeepClone();
                    reply = Envelope(true, null, data);
                } catch (Refusal r) {
                    reply = Envelope(false, r.Message, null);
                }
                Console.WriteLine("request " + endpoint + " user=" + (call.Player?.Id ?? call["userID"]) + " -> " + (reply["reason"]?.ToString() ?? "ok"));
                string text = reply.ToJsonString(Json);
                if (call["requestID"] != null) replies[replyKey] = text;
                return text;
            }
        }

        static int Int(JsonNode node, string key) => node?[key]?.GetValue<int>() ?? 0;
    }
}
