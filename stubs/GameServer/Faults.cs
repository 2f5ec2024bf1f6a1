// Stand-in game server: chosen faults, so that the client's failure paths can be run. `--fail ENDPOINT REASON`
// answers every request to ENDPOINT with that failure reason ("invalid_json": a body that is not JSON; "500": the
// server's own HTTP 500); `--delay ENDPOINT SECONDS` holds its replies that long. Tests set Fault themselves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace GameServer {
    public partial class Server {
        /// <summary>Asked with each game request's endpoint and fields before it is handled: null answers it as usual,
        /// "12s" delays the answer 12 seconds, anything else is a fault as above. A fault's reply is not kept for replay.</summary>
        public Func<string, Dictionary<string, string>, string> Fault;

        public void AddFaults(string[] args) {
            var faults = new Dictionary<string, string>();
            for (int i = 0; i + 2 < args.Length; i++)
                if (args[i] == "--fail" || args[i] == "--delay") faults[args[i + 1]] = args[i] == "--fail" ? args[i + 2] : args[i + 2] + "s";
            if (faults.Count > 0) Fault = (endpoint, _) => faults.TryGetValue(endpoint, out string what) ? what : null;
        }

        // The reply of a chosen fault, or null once any delay is over.
        string Faulted(string endpoint, Dictionary<string, string> fields) {
            string what = Fault?.Invoke(endpoint, fields);
            if (what == null) return null;
            Console.WriteLine("request " + endpoint + " user=" + Field(fields, "userID") + " requestID=" + Field(fields, "requestID") + " retry=" + Field(fields, "retryNumber") + " fault " + what);
            if (what.EndsWith("s") && double.TryParse(what[..^1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds)) {
                Thread.Sleep(TimeSpan.FromSeconds(seconds));
                return null;
            }
            if (what == "500") throw new InvalidOperationException("chosen fault");
            return what == "invalid_json" ? "Service busy, try again" : Envelope(false, what, null).ToJsonString(Json);
        }
    }
}
