// Stand-in game server: the analytics service's paths (GameOps.cs: v1/config/, v2/events/, v1/game_data/, v1/user_email_set/, v1/scores/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        readonly Dictionary<string, string> installDates = new Dictionary<string, string>(); // analytics user id -> first seen
        readonly Dictionary<string, string> emails = new Dictionary<string, string>();
        readonly Dictionary<string, JsonObject> savedStates = new Dictionary<string, JsonObject>(); // key -> game_state, version, user_id
        readonly Dictionary<string, Dictionary<string, int>> boards = new Dictionary<string, Dictionary<string, int>>();
        static readonly string[] EventBoilerplate = { "event_type", "date", "elapsed_play_time", "session_id", "game_ops_version", "game_version", "device" };

        // A path matches its name exactly, or "v1/game_data" with a key after it (GET, the key is passed on as rest).
        bool FindAnalytics(string path, out Func<Dictionary<string, string>, string, JsonNode> handler, out string rest) {
            rest = null;
            if (analytics.TryGetValue(path, out handler)) return true;
            if (!path.StartsWith("v1/game_data/")) return false;
            rest = path["v1/game_data/".Length..];
            return analytics.TryGetValue("v1/game_data", out handler);
        }

        void AddAnalytics() {
            // GameOps keeps user_id, install_date and config (its own remote config, which BootManager ignores).
            // Asked with compress=lzf, the reply is {compressed, data: base64 of the LZF-compressed reply}.
            analytics["v1/config"] = (f, _) => {
                string user = Field(f, "user_id") ?? RandomNumberGenerator.GetHexString(12, true);
                if (!installDates.ContainsKey(user)) installDates[user] = Now.ToString();
                Console.WriteLine("analytics config user=" + user + " domain=" + Field(f, "domain") + " version=" + Field(f, "game_version"));
                var reply = new JsonObject { ["user_id"] = user, ["install_date"] = installDates[user], ["is_debug_mode"] = false, ["config"] = new JsonObject() };
                if (Field(f, "compress") != "lzf") return reply;
                return new JsonObject { ["compressed"] = "lzf", ["data"] = Convert.ToBase64String(Lzf(Encoding.UTF8.GetBytes(reply.ToJsonString(Json)))) };
            };
            // data = {uuid, domain, ..., events: [{event_type, date, ..., params}]}; GameOps only looks at the HTTP status.
            analytics["v2/events"] = (f, _) => {
                JsonArray events = JsonNode.Parse(Field(f, "data") ?? "{}")?["events"]?.AsArray() ?? new JsonArray();
                foreach (var e in events.OfType<JsonObject>()) {
                    var rest = new JsonObject(e.Where(kv => !EventBoilerplate.Contains(kv.Key)).Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));
                    Console.WriteLine("event " + e["event_type"] + " " + rest.ToJsonString(Json));
                }
                return new JsonObject { ["received"] = events.Count };
            };
            analytics["v1/user_email_set"] = (f, _) => {
                if (Field(f, "user_id") == null) return new JsonObject { ["error_msg"] = "user_id missing" };
                emails[Field(f, "user_id")] = Field(f, "email");
                return new JsonObject();
            };
            // POST saves game_state under key (or a new token) with a rising version; GET v1/game_data/KEY loads it.
            analytics["v1/game_data"] = (f, key) => {
                if (key != null) return savedStates.TryGetValue(key, out var saved) ? saved.DeepClone() : new JsonObject();
                if (Field(f, "game_state") == null) return new JsonObject { ["error_msg"] = "game_state missing" };
                key = Field(f, "key") ?? RandomNumberGenerator.GetHexString(10, true);
                int version = savedStates.TryGetValue(key, out var old) ? int.Parse((string)old["version"]) + 1 : 1;
                savedStates[key] = new JsonObject { ["game_state"] = Field(f, "game_state"), ["version"] = version.ToString(), ["user_id"] = Field(f, "user_id") ?? "" };
                return new JsonObject { ["token"] = key, ["version"] = version.ToString() };
            };
            // set keeps the best value for board_type max (min likewise), else the last; get answers [[user_id, score], ...] best first.
            analytics["v1/scores/set"] = (f, _) => {
                string board = Field(f, "board_id") ?? "", user = Field(f, "user_id") ?? "", type = Field(f, "board_type") ?? "max";
                if (!int.TryParse(Field(f, "value"), out int value)) return new JsonObject { ["error_msg"] = "value missing" };
                if (!boards.TryGetValue(board, out var scores)) boards[board] = scores = new Dictionary<string, int>();
                bool has = scores.TryGetValue(user, out int old);
                scores[user] = !has ? value : type == "max" ? Math.Max(old, value) : type == "min" ? Math.Min(old, value) : value;
                return new JsonObject();
            };
            analytics["v1/scores/get"] = (f, _) => {
                boards.TryGetValue(Field(f, "board_id") ?? "", out var scores);
                var wanted = Field(f, "user_ids")?.Split(',');
                var rows = (scores ?? new Dictionary<string, int>()).Where(kv => wanted == null || wanted.Contains(kv.Key)).OrderByDescending(kv => kv.Value);
                return new JsonArray(rows.Select(kv => (JsonNode)new JsonArray(kv.Key, kv.Value)).ToArray());
            };
        }

        // liblzf's format: runs of up to 32 literal bytes, and back-references of 3 to 264 bytes at most 8 KiB back,
        // found through the last place each 3-byte sequence was seen.
        static byte[] Lzf(byte[] input) {
            var output = new List<byte>();
            var literals = new List<byte>();
            var seen = new Dictionary<int, int>();
            void Flush() {
                for (int at = 0; at < literals.Count; at += 32) {
                    int n = Math.Min(32, literals.Count - at);
                    output.Add((byte)(n - 1));
                    output.AddRange(literals.GetRange(at, n));
                }
                literals.Clear();
            }
            for (int i = 0; i < input.Length;) {
                int length = 0, from = 0, key = i + 2 < input.Length ? input[i] << 16 | input[i + 1] << 8 | input[i + 2] : -1;
                if (key >= 0 && seen.TryGetValue(key, out from) && i - from <= 8192)
                    while (length < 264 && i + length < input.Length && input[from + length] == input[i + length]) length++;
                if (key >= 0) seen[key] = i;
                if (length < 3) { literals.Add(input[i++]); continue; }
                Flush();
                int offset = i - from - 1;
                output.Add((byte)(Math.Min(length - 2, 7) << 5 | offset >> 8));
                if (length - 2 >= 7) output.Add((byte)(length - 9));
                output.Add((byte)offset);
                i += length;
            }
            Flush();
            return output.ToArray();
        }

        static string Field(Dictionary<string, string> f, string key) => f.TryGetValue(key, out var v) ? v : null;
    }
}
