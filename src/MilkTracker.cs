/*
 * Stores the game tick of each unit's last milking, keyed by the unit's id, and saves it with the
 * game. A unit with no record counts as ready. Otherwise, readiness and progress compare the
 * elapsed ticks with the registry's interval for the unit's def.
 */
using System.Collections.Generic;
using Verse;

namespace MechanoidMilk
{
    /// <summary>
    /// Game component that persists milk production cooldowns per mechanoid instance.
    /// </summary>
    public class MilkTracker : GameComponent
    {
        private Dictionary<int, int> lastMilkedTick = new Dictionary<int, int>();

        /// <summary>
        /// The game creates components through a constructor taking Game; no state is read from it.
        /// </summary>
        public MilkTracker(Game game) { }

        public static MilkTracker Get => Current.Game?.GetComponent<MilkTracker>();

        public bool CanBeMilked(Pawn mech)
        {
            if (mech == null || mech.Dead || mech.Downed) return false;
            var entry = MilkRegistry.GetEntry(mech.def);
            if (entry == null) return false;
            if (!lastMilkedTick.ContainsKey(mech.thingIDNumber)) return true;

            int ticksSinceLastMilking = Find.TickManager.TicksGame - lastMilkedTick[mech.thingIDNumber];
            return ticksSinceLastMilking >= entry.intervalTicks;
        }

        public void RecordMilking(Pawn mech)
        {
            lastMilkedTick[mech.thingIDNumber] = Find.TickManager.TicksGame;
        }

        public float GetMilkProgress(Pawn mech)
        {
            var entry = MilkRegistry.GetEntry(mech.def);
            if (entry == null) return 0f;
            if (!lastMilkedTick.ContainsKey(mech.thingIDNumber)) return 1f;

            int ticksSinceLastMilking = Find.TickManager.TicksGame - lastMilkedTick[mech.thingIDNumber];
            // Milked at tick 1,000,000 and now at 1,150,000 with a 300000 interval gives 0.5; the
            // value keeps rising past 1 once the cooldown ends.
            return (float)ticksSinceLastMilking / entry.intervalTicks;
        }

        public override void ExposeData()
        {
            base.ExposeData();
            Scribe_Collections.Look(ref lastMilkedTick, "lastMilkedTick", LookMode.Value, LookMode.Value);
            // Loading a save without this key yields null, so the dictionary is recreated empty.
            if (lastMilkedTick == null) lastMilkedTick = new Dictionary<int, int>();
        }
    }
}
