/*
 * Stand-in for the game: the Def classes the mod and its XML use, and the database that holds them by
 * name. The loader in Mods.cs fills them from each mod's Defs folder.
 */
using System;
using System.Collections.Generic;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public class Def
    {
        public string defName;
        public string label;
    }

    public class ThingDef : Def
    {
        /// <summary>Set for pawns only; items have no race.</summary>
        public RaceProperties race;
    }

    public class RaceProperties
    {
        public string fleshType;

        public bool IsMechanoid => fleshType == "Mechanoid";
    }

    public class JobDef : Def
    {
        public Type driverClass;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly Dictionary<string, T> defs = new Dictionary<string, T>();

        public static IEnumerable<T> AllDefs => defs.Values;

        public static void Add(T def)
        {
            defs[def.defName] = def;
        }

        public static T GetNamedSilentFail(string defName)
        {
            defs.TryGetValue(defName, out var def);
            return def;
        }

        public static T GetNamed(string defName)
        {
            return GetNamedSilentFail(defName) ?? throw new KeyNotFoundException("No " + typeof(T).Name + " named " + defName);
        }
    }
}

namespace RimWorld
{
    public class ThoughtDef : Verse.Def { }

    public class WorkGiverDef : Verse.Def
    {
        public Type giverClass;
        private WorkGiver_Scanner worker;

        public WorkGiver_Scanner Worker => worker ??= (WorkGiver_Scanner)Activator.CreateInstance(giverClass);
    }

    public abstract class WorkGiver_Scanner
    {
        public abstract PathEndMode PathEndMode { get; }

        public abstract Verse.ThingRequest PotentialWorkThingRequest { get; }

        public abstract IEnumerable<Verse.Thing> PotentialWorkThingsGlobal(Verse.Pawn pawn);

        public abstract bool HasJobOnThing(Verse.Pawn pawn, Verse.Thing t, bool forced = false);

        public abstract Job JobOnThing(Verse.Pawn pawn, Verse.Thing t, bool forced = false);
    }
}
