/*
 * Keeps a lookup from mechanoid def name to milking settings, filled once on first use. Every
 * query goes through EnsureInitialized, which registers the built-in entries. Each entry is kept
 * only if its mechanoid def exists in DefDatabase at that moment. Entries resolve their milk and
 * thought defs by name on access and cache what they find. The registry is static, so it lasts the
 * whole session, across loaded games.
 */
using System.Collections.Generic;
using RimWorld;
using Verse;

namespace MechanoidMilk
{
    /// <summary>
    /// Defines a milkable mechanoid: which ThingDef it is, what milk it produces, and which thought it has.
    /// Def names are stored as strings and resolved via DefDatabase at runtime.
    /// </summary>
    public class MilkEntry
    {
        /// <summary>Def name of the mechanoid (e.g. "Mech_Magellan")</summary>
        public string mechDefName;

        /// <summary>Def name of the milk item to produce (our custom item)</summary>
        public string milkDefName;

        /// <summary>Def name of the thought</summary>
        public string thoughtDefName;

        /// <summary>How many milk items to produce per milking</summary>
        public int milkAmount = 3;

        /// <summary>Game ticks between milking sessions (default = 5 in-game days = 300000 ticks)</summary>
        public int intervalTicks = 300000;

        /// <summary>Lazily resolved at runtime from DefDatabase</summary>
        public ThingDef MilkDef =>
            cachedMilkDef ??= DefDatabase<ThingDef>.GetNamedSilentFail(milkDefName);

        /// <summary>Lazily resolved at runtime from DefDatabase</summary>
        public ThoughtDef ThoughtDef
        {
            get
            {
                // The lookup is skipped when the name is null or empty; a failed lookup leaves the
                // cache null, so later reads try again.
                if (cachedThoughtDef == null && !thoughtDefName.NullOrEmpty())
                    cachedThoughtDef = DefDatabase<ThoughtDef>.GetNamedSilentFail(thoughtDefName);
                return cachedThoughtDef;
            }
        }

        // Runtime caches (set after DefDatabase resolution)
        private ThingDef cachedMilkDef;
        /// <summary>
        /// Both caches stay null until a lookup succeeds, so a missing def is looked up again on
        /// each access rather than remembered as absent.
        /// </summary>
        private ThoughtDef cachedThoughtDef;
    }

    /// <summary>
    /// Central registry of all milkable mechanoids.
    /// 
    /// To add a new mechanoid: add one line to the RegisterAllEntries() method below.
    /// </summary>
    public static class MilkRegistry
    {
        /// <summary>
        /// Keyed by mechDefName; a second entry with the same name replaces the first.
        /// </summary>
        private static Dictionary<string, MilkEntry> registry = new Dictionary<string, MilkEntry>();
        private static bool initialized = false;

        /// <summary>
        /// Registers built-in mechanoids that DEPEND on other conditional mods.
        /// Since these mechanoid/milk Defs live inside those separate mods' folders,
        /// we use RegisterEntry which validates via DefDatabase.GetNamedSilentFail before storing.
        /// </summary>
        public static void RegisterAllEntries()
        {
            // Registration runs at most once per session, so a unit skipped here because its def
            // was absent stays skipped until the game restarts.
            if (initialized) return;

            // ---- Conditional entries (evaluated late so all mods are loaded by then) ----
            RegisterEntry(new MilkEntry
            {
                mechDefName = "Mech_Magellan",
                milkDefName = "MechMilk_Magellan",
                thoughtDefName = "MechMilkThought_Magellan",
                milkAmount = 3,
                intervalTicks = 300000, // 5 days
            });

            RegisterEntry(new MilkEntry
            {
                mechDefName = "TBG_Race_TheBlackGoat",
                milkDefName = "MechMilk_TheBlackGoat",
                thoughtDefName = "MechMilkThought_TheBlackGoat",
                milkAmount = 2,
                intervalTicks = 300000, // 5 days
            });

            // Marked done even when nothing was registered, so an empty registry is not rebuilt on
            // later queries.
            initialized = true;
            Log.Message("[MechanoidMilk] Registry initialized. " + $"{registry.Count} mechanoid(s) registered for milking.");
        }

        /// <summary>
        /// Registers a single milkable entry after validating its mechanoid def exists.
        /// Uses DefDatabase' silent-fail pattern so references to missing mods are safely skipped.
        /// </summary>
        private static void RegisterEntry(MilkEntry entry)
        {
            // Validate that the mechanoid def actually exists before registering
            if (DefDatabase<ThingDef>.GetNamedSilentFail(entry.mechDefName) != null)
            {
                registry[entry.mechDefName] = entry;
                Log.Message("[MechanoidMilk] Registered: " + entry.mechDefName + " → " + entry.milkDefName);
            }
            else
            {
                // A missing def is logged and dropped, not treated as an error; the entry is
                // simply absent from every later query.
                Log.Message("[MechanoidMilk] Skipped: " + entry.mechDefName + " (mod not installed)");
            }
        }

        /// <summary>
        /// Check if a ThingDef is a registered milkable mechanoid.
        /// </summary>
        public static bool IsMilkable(ThingDef def)
        {
            // If not initialized yet, initialize now
            EnsureInitialized();
            return registry.ContainsKey(def.defName);
        }

        /// <summary>
        /// Get the registry entry for a mechanoid, or null.
        /// </summary>
        public static MilkEntry GetEntry(ThingDef def)
        {
            EnsureInitialized();
            // TryGetValue leaves entry null on a miss, which callers treat as not milkable.
            registry.TryGetValue(def.defName, out var entry);
            return entry;
        }

        /// <summary>
        /// Get all registered entries.
        /// </summary>
        public static IEnumerable<MilkEntry> AllEntries
        {
            get
            {
                EnsureInitialized();
                // Returns the dictionary's live value collection, not a copy.
                return registry.Values;
            }
        }

        private static void EnsureInitialized()
        {
            // Every public member calls this first, so the first call must come after all mods'
            // defs are loaded, or their units are dropped.
            if (!initialized)
                RegisterAllEntries();
        }
    }
}
