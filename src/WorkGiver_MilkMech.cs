/*
 * Finds mechanoids that are registered, share the milker's faction and are off cooldown, then
 * hands a mechanitor a job to milk one. The global scan narrows the map's pawns to candidate
 * units. HasJobOnThing then checks each candidate's state, the milker, the tracker and
 * reservations before JobOnThing builds the job.
 */
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse;
using Verse.AI;

namespace MechanoidMilk
{
    /// <summary>
    /// WorkGiver that finds milkable mechanoids that need milking.
    /// </summary>
    public class WorkGiver_MilkMech : WorkGiver_Scanner
    {
        public override PathEndMode PathEndMode => PathEndMode.Touch;

        /// <summary>
        /// Candidates come from the pawn group, and the scan override below narrows them to
        /// same-faction registered mechanoids, leaving the cooldown and downed checks to
        /// HasJobOnThing.
        /// </summary>
        public override ThingRequest PotentialWorkThingRequest =>
            ThingRequest.ForGroup(ThingRequestGroup.Pawn);

        /// <summary>
        /// Returns all pawns on the map that are registered milkable mechanoids.
        /// </summary>
        public override IEnumerable<Thing> PotentialWorkThingsGlobal(Pawn pawn)
        {
            // Find all pawns on the map that are mechanoids in our registry
            return pawn.Map.mapPawns.AllPawnsSpawned
                .Where(p => p.RaceProps.IsMechanoid && MilkRegistry.IsMilkable(p.def) && IsSameFaction(pawn, p));
        }

        public override bool HasJobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            Pawn mech = t as Pawn;
            if (mech == null) return false;
            if (!mech.RaceProps.IsMechanoid) return false;
            if (!IsSameFaction(pawn, mech)) return false;
            if (mech.Dead || mech.Downed) return false;
            if (!MilkRegistry.IsMilkable(mech.def)) return false;

            // Pawn must be a mechanitor to command the mechanoid
            if (pawn.mechanitor == null) return false;

            // Check cooldown
            var tracker = MilkTracker.Get;
            // With no tracker, as outside a running game, no job is offered.
            if (tracker == null || !tracker.CanBeMilked(mech)) return false;

            // Check if the mechanoid is not already reserved
            if (!pawn.CanReserve(t, 1, -1, null, forced)) return false;

            return true;
        }

        public override Job JobOnThing(Pawn pawn, Thing t, bool forced = false)
        {
            // Looks up the job def by name on each call.
            return JobMaker.MakeJob(DefDatabase<JobDef>.GetNamed("MilkMechanoid"), t);
        }

        private static bool IsSameFaction(Pawn a, Pawn b)
        {
            // Factionless pawns never match, even when both factions are null.
            if (a.Faction == null || b.Faction == null) return false;
            return a.Faction == b.Faction;
        }
    }
}
