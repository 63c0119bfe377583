/*
 * Loads the mod root and the stand-ins of the core and the Magellan mod once a process, through the
 * stand-in's loader, before any test touches the registry; the Black Goat's mod stays absent. Each
 * test then gets a new game and map with a player mechanitor and a ready player Magellan.
 */
using MechanoidMilk;
using RimWorld;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MechanoidMilk.Tests
{
    public abstract class LoadedMod
    {
        protected static readonly StringWriter Output = new StringWriter();

        protected readonly Map map = new Map();
        protected readonly Pawn mechanitor;
        protected readonly Pawn unit;

        static LoadedMod()
        {
            Console.SetOut(Output);
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            LoadedModManager.LoadMods(root, Path.Combine(root, "stubs", "Mods", "Core"), Path.Combine(root, "stubs", "Mods", "Magellan"));
        }

        protected LoadedMod()
        {
            new Game();
            mechanitor = Spawn("Human", Faction.OfPlayer);
            mechanitor.mechanitor = new Pawn_MechanitorTracker();
            unit = Spawn("Mech_Magellan", Faction.OfPlayer);
        }

        protected static MilkTracker Tracker => MilkTracker.Get;

        protected Pawn Spawn(string defName, Faction faction)
        {
            var pawn = new Pawn { def = DefDatabase<ThingDef>.GetNamed(defName), Faction = faction };
            return (Pawn)GenSpawn.Spawn(pawn, new IntVec3(map.things.Count * 5, 0, 0), map);
        }

        protected static string Printed(Action action)
        {
            int start = Output.GetStringBuilder().Length;
            action();
            return Output.ToString().Substring(start);
        }
    }
}
