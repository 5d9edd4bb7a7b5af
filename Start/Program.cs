using System;

// Starts the game outside the engine: `dotnet run --project Start [frames]` (default 3000 frames at most).
int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 3000;
GameStart.Launch();
int frames = GameStart.Run(maxFrames);
Console.WriteLine($"[start] stopped after {frames} frames ({UnityEngine.Time.time:0.0} s of game time)" +
    (GameStart.ReachedScene != null ? $", at the load of the scene {GameStart.ReachedScene}" : ""));
