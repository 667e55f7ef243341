// The start: the host's part of the engine. It builds the scene and runs the player loop until the input ends
// or the line "quit"; the line "update" does what the updater does before an update.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

GameObject main = new GameObject("Main");
main.AddComponent<Log>();
main.AddComponent<ProcessGuard>();
new GameObject("Camera").AddComponent<TransparencyCamera>();

BlockingCollection<string> lines = new BlockingCollection<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

Engine.Run(() =>
{
    while (lines.TryTake(out string line))
    {
        if (line == "quit") return false;
        if (line == "update") ProcessGuard.ExitForUpdate();
    }
    return !lines.IsCompleted;
});
ProcessGuard.Kill();
