// The start: loads "preboot", runs frames in real time (60 a second) and reads typed commands from
// standard input, one a line, until EOF, when the app goes to the background. `--server URL` points
// the game at another server than BootManager's local one.
using System;
using System.Collections.Concurrent;
using System.Threading;

static class Program {
    static void Main(string[] args) {
        int at = Array.IndexOf(args, "--server");
        Host.Start(at >= 0 && at + 1 < args.Length ? args[at + 1] : null);
        var lines = new BlockingCollection<string>();
        new Thread(() => {
            string line;
            while ((line = Console.ReadLine()) != null) lines.Add(line);
            lines.CompleteAdding();
        }) { IsBackground = true }.Start();
        while (!lines.IsCompleted) {
            if (lines.TryTake(out string command)) {
                Console.Write(Host.Execute(command, true));
                Console.Out.Flush();
            }
            else Host.Run(Host.FrameTime, true);
        }
        UnityEngine.Engine.Pause(true);   // the player leaves the app: it goes to the background
    }
}
