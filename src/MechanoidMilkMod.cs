/*
 * Registers the mod with the game and draws a read-only settings page. The page lists each
 * supported unit with its milk item, yield and cooldown in days. Labels fall back to raw def names
 * when a def is not loaded.
 */
using UnityEngine;
using Verse;

namespace MechanoidMilk
{
    public class MechanoidMilkMod : Mod
    {
        public static MechanoidMilkMod Instance;

        public MechanoidMilkMod(ModContentPack content) : base(content)
        {
            Instance = this;
            Log.Message("[MechanoidMilk] Mod loaded.");
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            var listing = new Listing_Standard();
            listing.Begin(inRect);
            listing.Label("MechMilk_SettingsTitle".Translate());
            listing.GapLine();
            listing.Label("MechMilk_RegisteredInfo".Translate());
            listing.Gap(8);

            // Reading AllEntries initializes the registry on first use, so only units whose defs
            // were found at that moment appear here.
            foreach (var entry in MilkRegistry.AllEntries)
            {
                var mechDef = DefDatabase<ThingDef>.GetNamedSilentFail(entry.mechDefName);
                string mechLabel = mechDef?.label?.CapitalizeFirst() ?? entry.mechDefName;
                var milkDef = entry.MilkDef;
                string milkLabel = milkDef?.label?.CapitalizeFirst() ?? entry.milkDefName;
                // Ticks become days at 60000 per day, so 300000 ticks shows as 5.0.
                float daysActual = entry.intervalTicks / 60000f;
                listing.Label($"  • {mechLabel} → {milkLabel} (x{entry.milkAmount}, {daysActual:F1}" + "MechMilk_Days".Translate() + ")");
            }

            listing.Gap(16);
            listing.Label("MechMilk_AddMoreInfo".Translate());
            listing.End();
        }

        public override string SettingsCategory()
        {
            return "MechMilk_ModName".Translate();
        }
    }
}
