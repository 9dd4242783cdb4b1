// The library's one short example: one job of each of the seven parts, with fixed inputs.
using System;
using System.Collections.Generic;
using System.IO;
using WalkingSkeleton.Appearance;
using WalkingSkeleton.Audio;
using WalkingSkeleton.Delve;
using WalkingSkeleton.GameEvents;
using WalkingSkeleton.Inventory;
using WalkingSkeleton.Map;
using WalkingSkeleton.Party;

// Appearance: an outfit's key.
Console.WriteLine("Outfit key: " + new Gear("leather_coat", null, "short_sword", null, null).Key);

// Audio: the region under Paris picks the music for a world tick.
var region = ContinentMap.RegionAt(48.8566, 2.3522);
Console.WriteLine("Region at Paris: " + region);
var director = new MusicDirector(() => 0.0);
director.SetLibrary(new[] { new MusicTrack("eu1", region, "Old Streets", "hash-eu1", 1000, 120000) });
var command = director.Tick(new MusicInputs { Scene = MusicScene.World, Region = region, Now = 0 });
Console.WriteLine("Music: " + command.Kind + " " + command.Track);

// Delve: the HUD line mid-run.
Console.WriteLine("Delve HUD: " + DelveRooms.HudLine(DelveRooms.StageActive, 2, 5, false, 0, 0));

// GameEvents: the countdown line an hour and a minute before the end.
Console.WriteLine("Event: " + GameEventView.CountdownLine("live", "", 0, 3660000, 0));

// Inventory: the window's view of a small snapshot.
var view = InventoryComposer.Compose(new InventoryInput
{
    CarriedGrams = 9000,
    CapacityGrams = 10000,
    Wallets = { new WalletInput { Currency = "crowns", DisplayName = "Crowns", Balance = 120, Droppable = true } },
    Items =
    {
        new GearInput { ItemInstanceId = "i1", DefinitionId = "potion", DisplayName = "Potion", Droppable = true,
            Facts = new ItemFacts { Category = "consumable", ConsumableEffect = "heal" } },
        new GearInput { ItemInstanceId = "i2", DefinitionId = "potion", DisplayName = "Potion", Droppable = true,
            Facts = new ItemFacts { Category = "consumable", ConsumableEffect = "heal" } },
    },
}, null);
Console.WriteLine("Weight: " + view.Weight.State + " (" + view.Weight.Fraction + ")");
foreach (var currency in view.Currencies) Console.WriteLine("Currency: " + currency.DisplayName + " " + currency.Balance);
foreach (var section in view.Sections)
    foreach (var entry in section.Entries)
        Console.WriteLine(section.Title + ": " + entry.Name + " x" + entry.Quantity + " [" + entry.Actions + "]");

// Map: a tile stored into and read back from the disk cache in a temporary folder.
var root = Path.Combine(Path.GetTempPath(), "walking-skeleton-example-" + Guid.NewGuid().ToString("N"));
try
{
    var cache = new TileDiskCache(root, "example", 1000000);
    cache.Ready.Wait();
    var tile = new MapTileId(3, 4, 2);
    cache.Store(tile, new byte[] { 1, 2, 3, 4 }, DateTime.UtcNow.AddDays(1), "\"v1\"", "");
    cache.TryRead(tile, out var cached);
    Console.WriteLine("Tile cache: " + cached.Data.Length + " bytes, fresh " + cached.IsFresh
        + ", etag " + cached.EntityTag + ", ledger " + cache.CurrentBytes + " bytes");
}
finally
{
    Directory.Delete(root, true);
}

// Party: a roster applied and its leader found.
var roster = new PartyRoster();
roster.Apply("p1", "acc1", 1, new List<PartyMember>
{
    new PartyMember { AccountId = "acc1", Username = "Astrid", IsLeader = true },
    new PartyMember { AccountId = "acc2", Username = "Bjorn" },
});
Console.WriteLine("Party leader: " + roster.Leader.Username + " of " + roster.Members.Count);
