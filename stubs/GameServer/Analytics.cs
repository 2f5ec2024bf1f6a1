// Stand-in game server: the analytics service's paths that the game reaches (GameOps.cs: v1/config/, v2/events/).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace GameServer {
    public partial class Server {
        readonly Dictionary<string, string> installDates = new Dictionary<string, string>(); // analytics user id -> first seen
        static readonly string[] EventBoilerplate = { "event_type", "date", "elapsed_play_time", "session_id", "game_ops_version", "game_version", "device" };

        void AddAnalytics() {
            // GameOps keeps user_id, install_date and config (its own remote config, which BootManager ignores).
            // Asked with compress=lzf, the reply is {compressed, data: base64 of the LZF-compressed reply}.
            analytics["v1/config"] = f => {
                string user = Field(f, "user_id") ?? RandomNumberGenerator.GetHexString(12, true);
                if (!installDates.ContainsKey(user)) installDates[user] = Now.ToString();
                Console.WriteLine("analytics config user=" + user + " domain=" + Field(f, "domain") + " version=" + Field(f, "game_version"));
                var reply = new JsonObject { ["user_id"] = user, ["install_date"] = installDates[user], ["is_debug_mode"] = false, ["config"] = new JsonObject() };
                if (Field(f, "compress") != "lzf") return reply;
                return new JsonObject { ["compressed"] = "lzf", ["data"] = Convert.ToBase64String(Lzf(Encoding.UTF8.GetBytes(reply.ToJsonString(Json)))) };
            };
            // data = {uuid, domain, ..., events: [{event_type, date, ..., params}]}; GameOps only looks at the HTTP status.
            analytics["v2/events"] = f => {
                JsonArray events = JsonNode.Parse(Field(f, "data") ?? "{}")?["events"]?.AsArray() ?? new JsonArray();
                foreach (var e in events.OfType<JsonObject>()) {
                    var rest = new JsonObject(e.Where(kv => !EventBoilerplate.Contains(kv.Key)).Select(kv => KeyValuePair.Create(kv.Key, kv.Value?.DeepClone())));
                    Console.WriteLine("event " + e["event_type"] + " " + rest.ToJsonString(Json));
                }
                return new JsonObject { ["received"] = events.Count };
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
