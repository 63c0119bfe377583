/*
 * Stand-in for the game: things and pawns on a map, how they are made, spawned and placed, and the
 * host's part of a pawn's work. It scans the WorkGiverDefs for a job and runs the job's toils.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RimWorld;
using Verse.AI;

namespace Verse
{
    public struct IntVec3
    {
        public int x, y, z;

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public class Thing
    {
        private static int nextID = 1;

        public ThingDef def;
        public int stackCount = 1;
        public int thingIDNumber = nextID++;
        public IntVec3 Position;
        public Map Map;

        public bool Spawned => Map != null;

        public void DeSpawn()
        {
            Map.things.Remove(this);
            Map = null;
        }
    }

    public class Pawn : Thing
    {
        public bool Dead;
        public bool Downed;
        public Faction Faction;
        public Pawn_MechanitorTracker mechanitor;
        public Pawn_RotationTracker rotationTracker = new Pawn_RotationTracker();
        public Job CurJob;

        public RaceProperties RaceProps => def.race;

        /// <summary>Not inlined, so that a Harmony patch on it applies to every call.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual string GetInspectString() => def.label;

        /// <summary>The first job any WorkGiverDef's giver has for this pawn, or null.</summary>
        public Job FindWork()
        {
            foreach (var giver in DefDatabase<WorkGiverDef>.AllDefs.Select(giverDef => giverDef.Worker))
                foreach (var thing in giver.PotentialWorkThingsGlobal(this))
                    if (giver.HasJobOnThing(this, thing))
                        return giver.JobOnThing(this, thing);
            return null;
        }

        /// <summary>Runs a job to its end and releases its claims; false when it ended early.</summary>
        public bool StartJob(Job job)
        {
            var driver = (JobDriver)Activator.CreateInstance(job.def.driverClass);
            driver.pawn = this;
            driver.job = job;
            CurJob = job;
            bool done = driver.TryMakePreToilReservations(false) && driver.RunToils();
            foreach (var claimed in Map.reservations.Where(claim => claim.Value == this).Select(claim => claim.Key).ToList())
                Map.reservations.Remove(claimed);
            CurJob = null;
            return done;
        }
    }

    public class Pawn_RotationTracker
    {
        /// <summary>
        /// Empty in this stub; the game's FaceTarget turns the pawn toward the target.
        /// </summary>
        public void FaceTarget(Thing target) { }
    }

    public class Map
    {
        public readonly List<Thing> things = new List<Thing>();
        public readonly Dictionary<Thing, Pawn> reservations = new Dictionary<Thing, Pawn>();
        public readonly MapPawns mapPawns;

        public Map()
        {
            mapPawns = new MapPawns(this);
        }
    }

    public class MapPawns
    {
        private readonly Map map;

        public MapPawns(Map map)
        {
            this.map = map;
        }

        public List<Pawn> AllPawnsSpawned => map.things.OfType<Pawn>().ToList();
    }

    public enum ThingPlaceMode
    {
        Near
    }

    public enum ThingRequestGroup
    {
        Pawn
    }

    public struct ThingRequest
    {
        public ThingRequestGroup group;

        public static ThingRequest ForGroup(ThingRequestGroup group) => new ThingRequest { group = group };
    }

    public static class ThingMaker
    {
        public static Thing MakeThing(ThingDef def) => new Thing { def = def };
    }

    public static class GenSpawn
    {
        public static Thing Spawn(Thing thing, IntVec3 loc, Map map)
        {
            thing.Position = loc;
            thing.Map = map;
            map.things.Add(thing);
            return thing;
        }
    }

    public static class GenPlace
    {
        public static bool TryPlaceThing(Thing thing, IntVec3 center, Map map, ThingPlaceMode mode)
        {
            // Unlike the game, this stub never searches for a free cell near the center and never
            // fails: it always spawns the thing one cell past the center on x and returns true.
            GenSpawn.Spawn(thing, new IntVec3(center.x + 1, center.y, center.z), map);
            return true;
        }
    }
}

namespace RimWorld
{
    public class Faction
    {
        /// <summary>
        /// One static faction shared by every game here, whereas the game gets the player's faction
        /// from the current game's faction manager.
        /// </summary>
        public static readonly Faction OfPlayer = new Faction { IsPlayer = true };

        public bool IsPlayer { get; private set; }
    }

    public class Pawn_MechanitorTracker { }
}
