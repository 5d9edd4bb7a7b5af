using System;
using Evrivik.RCTM.Player;

// Starts the game outside the engine: `dotnet run --project Start [frames]` (default 3000 frames at most).
int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 3000;
GameStart.Launch();
int frames = GameStart.Run(maxFrames);
Park park = ParkManager.currentPark;
Console.WriteLine($"[start] stopped after {frames} frames ({UnityEngine.Time.time:0.0} s of game time), scene {GameStart.ReachedScene ?? "none"}, " +
    $"park entered: {park != null && park.IsCurrentlyInPark}, guests in the park: {(park != null && park.PeepSpawner != null ? park.PeepSpawner.GetCurrentAmountOfVisualPeeps() : 0)}, " +
    $"coins: {Wallet.Instance.SoftCurrency}");
