/*
 * Stand-in for the game: jobs and their drivers, the toils a driver yields, fail conditions and
 * reservations. The host runs a driver's toils in order and checks its fail conditions before each
 * toil and each tick of a Delay toil; a Delay toil advances the game's ticks.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Verse.AI
{
    public enum TargetIndex
    {
        A
    }

    public enum PathEndMode
    {
        Touch
    }

    public enum ToilCompleteMode
    {
        Instant,
        Delay
    }

    public class Job
    {
        public JobDef def;
        public Thing targetA;
    }

    public static class JobMaker
    {
        public static Job MakeJob(JobDef def, Thing targetA) => new Job { def = def, targetA = targetA };
    }

    public class Toil
    {
        public Pawn actor;
        public ToilCompleteMode defaultCompleteMode;
        public int defaultDuration;
        public bool handlingFacing;
        public Action initAction;
    }

    public static class ToilMaker
    {
        public static Toil MakeToil(string debugName) => new Toil();
    }

    public static class Toils_Goto
    {
        /// <summary>Walking is instant here: the pawn steps onto the cell beside the target.</summary>
        public static Toil GotoThing(TargetIndex ind, PathEndMode peMode)
        {
            var toil = ToilMaker.MakeToil("GotoThing");
            toil.initAction = () =>
            {
                var target = toil.actor.CurJob.targetA.Position;
                toil.actor.Position = new IntVec3(target.x + 1, target.y, target.z);
            };
            return toil;
        }
    }

    public abstract class JobDriver
    {
        public Pawn pawn;
        public Job job;
        private readonly List<Func<bool>> failConditions = new List<Func<bool>>();

        public Thing TargetThingA => job.targetA;

        public abstract bool TryMakePreToilReservations(bool errorOnFailed);

        protected abstract IEnumerable<Toil> MakeNewToils();

        public void AddFailCondition(Func<bool> condition) => failConditions.Add(condition);

        internal bool RunToils()
        {
            foreach (var toil in MakeNewToils())
            {
                if (failConditions.Any(failed => failed())) return false;
                toil.actor = pawn;
                toil.initAction?.Invoke();
                if (toil.defaultCompleteMode != ToilCompleteMode.Delay) continue;
                for (int tick = 0; tick < toil.defaultDuration; tick++)
                {
                    if (failConditions.Any(failed => failed())) return false;
                    Find.TickManager.TicksGame++;
                }
            }
            return true;
        }
    }

    public static class ToilFailConditions
    {
        /// <summary>Nothing is forbidden in the stand-in, so this checks null and despawned.</summary>
        public static JobDriver FailOnDespawnedNullOrForbidden(this JobDriver f, TargetIndex ind)
        {
            f.AddFailCondition(() => f.TargetThingA == null || !f.TargetThingA.Spawned);
            return f;
        }

        public static JobDriver FailOnDowned(this JobDriver f, TargetIndex ind)
        {
            f.AddFailCondition(() => ((Pawn)f.TargetThingA).Downed);
            return f;
        }
    }

    public static class ToilEffects
    {
        public static Toil WithProgressBarToilDelay(this Toil toil, TargetIndex ind) => toil;
    }

    public static class ReservationUtility
    {
        /// <summary>Free, already this pawn's, or forced past another's claim.</summary>
        public static bool CanReserve(this Pawn p, Thing target, int maxPawns = 1, int stackCount = -1, Def layer = null, bool ignoreOtherReservations = false)
        {
            return ignoreOtherReservations || !p.Map.reservations.TryGetValue(target, out var claimant) || claimant == p;
        }

        public static bool Reserve(this Pawn p, Thing target, Job job, int maxPawns = 1, int stackCount = -1, Def layer = null, bool errorOnFailed = true)
        {
            if (!p.CanReserve(target)) return false;
            p.Map.reservations[target] = p;
            return true;
        }
    }
}
