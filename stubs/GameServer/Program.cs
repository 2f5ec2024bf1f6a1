// Stand-in game server: entry point. Listens on http://localhost:9292/ or on the port given with --port N;
// --config FILE reads another game configuration than gameConfig.json; --fail and --delay choose faults (Faults.cs).
using System;
using System.Threading;

namespace GameServer {
    public static class Program {
        public static void Main(string[] args) {
            int port = 9292;
            string config = null;
            for (int i = 0; i + 1 < args.Length; i++) {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--config") config = args[i + 1];
            }
            var server = new Server(port, config);
            server.AddFaults(args);
            server.Start();
            Console.WriteLine("Game server listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
