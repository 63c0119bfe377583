/*
 * The host's part: loads the mod folders given (or the mod root and stubs/Mods/*), prints the settings
 * page, spawns colonists and units, lets the colonists work, passes two days, saves the game and
 * loads it into a new one, printing the inspect texts on the way.
 */
using MechanoidMilk;
using RimWorld;
using UnityEngine;
using Verse;

var root = Directory.GetCurrentDirectory();
LoadedModManager.LoadMods(args.Length > 0 ? args : Directory.GetDirectories(Path.Combine(root, "stubs", "Mods")).Order().Prepend(root).ToArray());
foreach (var mod in LoadedModManager.ModHandles)
{
    Console.WriteLine("== Settings: " + mod.SettingsCategory());
    mod.DoSettingsWindowContents(new Rect());
}

new Game();
var map = new Map();
Pawn Spawn(string defName, Faction faction) =>
    (Pawn)GenSpawn.Spawn(new Pawn { def = DefDatabase<ThingDef>.GetNamed(defName), Faction = faction }, new IntVec3(map.things.Count * 5, 0, 0), map);
var colonists = new[] { Spawn("Human", Faction.OfPlayer), Spawn("Human", Faction.OfPlayer) };
colonists[0].mechanitor = new Pawn_MechanitorTracker();
SpawnUnits();

// Its own method, so that the mod's types are looked up after the loader has loaded the mod.
void SpawnUnits()
{
    foreach (var entry in MilkRegistry.AllEntries)
        Spawn(entry.mechDefName, Faction.OfPlayer);
    foreach (var entry in MilkRegistry.AllEntries.Take(1))
        Spawn(entry.mechDefName, new Faction());
}

void Print(string when)
{
    Console.WriteLine("== " + when);
    foreach (var thing in map.things)
        Console.WriteLine($"{thing.thingIDNumber} at x={thing.Position.x}: " + (thing is Pawn pawn
            ? $"{(pawn.Faction.IsPlayer ? "player" : "other")}{(pawn.mechanitor != null ? " mechanitor" : "")}: {pawn.GetInspectString().Replace(Environment.NewLine, " | ")}"
            : $"{thing.def.label} x{thing.stackCount}"));
}

Print("Start");
foreach (var colonist in colonists)
    for (var job = colonist.FindWork(); job != null; job = colonist.FindWork())
        Console.WriteLine($"{colonist.thingIDNumber} milks {job.targetA.thingIDNumber}: {colonist.StartJob(job)}");
Print("After the work");
Find.TickManager.TicksGame += 2 * 60000;
Print("Two days on");
var file = Path.GetTempFileName();
Current.Game.Save(file);
new Game().Load(file);
File.Delete(file);
Print("Loaded into a new game");
