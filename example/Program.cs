// The start: both windows of the viewer, driven by commands typed on standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

var viewer = new Viewer(args.Length > 0 ? args[0] : null);
var lines = new ConcurrentQueue<string>();
new Thread(() =>
{
    string line;
    while ((line = Console.ReadLine()) != null) lines.Enqueue(line);
    lines.Enqueue(null);
}) { IsBackground = true }.Start();

Console.WriteLine("commands: import, pick PATH, model N, anim N, playpause, light V, background N, depth V, cursor on|off, postfx on|off, optin yes|no, reload, guide, privacy, terms, drag DX DY, scroll V, leave, enter, show, quit");
// A command waits a few frames after the one before, so that one typed ahead sees its effects.
for (int sinceCommand = 0; ; sinceCommand++)
{
    if (sinceCommand >= 10 && lines.TryDequeue(out string command))
    {
        if (command == null) break;
        try
        {
            if (!viewer.Do(command)) break;
        }
        catch (Exception e)
        {
            Console.WriteLine(e.Message);
        }
        sinceCommand = 0;
    }
    SceneManager.RunFrame();
    Thread.Sleep(1000 / Application.targetFrameRate);
}
