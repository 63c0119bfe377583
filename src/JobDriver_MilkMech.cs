/*
 * Job a colonist runs to milk a mechanoid: walk up to it, work a timed progress bar while facing
 * it, then spawn the milk beside the milker and start the unit's cooldown. The registry supplies
 * the milk item and amount, and the tracker records when the milking happened.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace MechanoidMilk
{
    public class JobDriver_MilkMech : JobDriver
    {
        private const int MilkingDuration = 400; // ~7 seconds milking animation

        private Pawn MechTarget => (Pawn)TargetThingA;

        public override bool TryMakePreToilReservations(bool errorOnFailed)
        {
            // Reserves the target for this one pawn so two milkers cannot claim the same unit;
            // this matches the one-pawn CanReserve check in the work giver.
            return pawn.Reserve(MechTarget, job, 1, -1, null, errorOnFailed);
        }

        protected override IEnumerable<Toil> MakeNewToils()
        {
            // These fail conditions cover every toil below, so the job ends if the unit despawns,
            // becomes forbidden or is downed during the walk or the milking.
            this.FailOnDespawnedNullOrForbidden(TargetIndex.A);
            this.FailOnDowned(TargetIndex.A);

            // Go to the mechanoid
            yield return Toils_Goto.GotoThing(TargetIndex.A, PathEndMode.Touch);

            // Milking toil
            var milkToil = ToilMaker.MakeToil("MilkMechanoid");
            milkToil.defaultCompleteMode = ToilCompleteMode.Delay;
            // 400 ticks of delay, shown as a progress bar over the target.
            milkToil.defaultDuration = MilkingDuration;
            milkToil.WithProgressBarToilDelay(TargetIndex.A);
            milkToil.handlingFacing = true;
            milkToil.initAction = () =>
            {
                pawn.rotationTracker.FaceTarget(MechTarget);
            };
            yield return milkToil;

            // Produce milk when done
            Toil finishToil = ToilMaker.MakeToil("FinishMilking");
            finishToil.defaultCompleteMode = ToilCompleteMode.Instant;
            finishToil.initAction = () =>
            {
                var entry = MilkRegistry.GetEntry(MechTarget.def);
                if (entry == null)
                {
                    Log.Warning("[MechanoidMilk] No registry entry for " + MechTarget.def.defName);
                    return;
                }

                var milkDef = entry.MilkDef;
                if (milkDef == null)
                {
                    Log.Warning("[MechanoidMilk] Milk def '" + entry.milkDefName + "' not found");
                    return;
                }

                var milk = ThingMaker.MakeThing(milkDef);
                milk.stackCount = entry.milkAmount;
                GenPlace.TryPlaceThing(milk, pawn.Position, pawn.Map, ThingPlaceMode.Near);

                // Track cooldown
                var tracker = MilkTracker.Get;
                // An early return above skips this call, so a missing entry or milk item leaves
                // the unit's cooldown unrecorded and it stays ready.
                tracker?.RecordMilking(MechTarget);
            };
            yield return finishToil;
        }
    }
}
