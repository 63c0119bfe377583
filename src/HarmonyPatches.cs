/*
 * Applies every Harmony patch in the assembly at startup, then adds a milking-status line to a
 * mechanoid's inspect text. The postfix takes the unit's interval from the registry and its
 * progress from the tracker. It then appends either a ready line or the days until the next
 * milking.
 */
using HarmonyLib;
using RimWorld;
using Verse;

namespace MechanoidMilk
{
    [StaticConstructorOnStartup]
    public static class HarmonyPatches
    {
        /// <summary>
        /// StaticConstructorOnStartup makes the game run this once after defs load, so PatchAll
        /// finds the postfix class below by its attribute.
        /// </summary>
        static HarmonyPatches()
        {
            var harmony = new Harmony("cynotec.mechanoidmilk");
            harmony.PatchAll();
            Log.Message("[MechanoidMilk] Harmony patches applied.");
        }
    }

    /// <summary>
    /// Adds milk status info to the pawn's inspect panel.
    /// </summary>
    [HarmonyPatch(typeof(Pawn), nameof(Pawn.GetInspectString))]
    public static class Patch_Pawn_GetInspectString
    {
        [HarmonyPostfix]
        public static void Postfix(Pawn __instance, ref string __result)
        {
            // Each early return leaves the game's own text untouched, so unregistered or
            // non-player units show nothing extra.
            if (__instance == null || __instance.Dead) return;
            if (!__instance.RaceProps.IsMechanoid) return;
            if (!MilkRegistry.IsMilkable(__instance.def)) return;
            // Only show for player pawns
            if (__instance.Faction == null || !__instance.Faction.IsPlayer) return;

            var tracker = MilkTracker.Get;
            if (tracker == null) return;

            var entry = MilkRegistry.GetEntry(__instance.def);
            if (entry == null) return;

            var sb = new System.Text.StringBuilder(__result);

            if (tracker.CanBeMilked(__instance))
            {
                sb.AppendLine();
                sb.Append("MechMilk_ReadyToMilk".Translate());
            }
            else
            {
                float progress = tracker.GetMilkProgress(__instance);
                // The remaining fraction of the interval is converted to days at 60000 ticks per
                // day; progress 0.4 with 300000 ticks gives 0.6 × 5 = 3.0.
                float daysLeft = System.Math.Max(0f, (1f - progress) * (entry.intervalTicks / 60000f));
                sb.AppendLine();
                sb.Append("MechMilk_NextMilking".Translate(daysLeft.ToString("F1")));
            }

            __result = sb.ToString();
        }
    }
}
