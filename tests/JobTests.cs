/*
 * One test for each of the mod's jobs, then the cases that its rules rest on: the work giver's
 * refusals, a milking that fails, and a save that lacks the cooldown.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Xunit;

namespace MechanoidMilk.Tests
{
    public class JobTests : LoadedMod
    {
        [Fact]
        public void LoadingConstructsTheModAndPatchesTheInspectText()
        {
            // The loader creates each Mod subclass once, so the only handle must be the mod's own
            // instance.
            Assert.Same(MechanoidMilkMod.Instance, Assert.Single(LoadedModManager.ModHandles));
            var patches = Harmony.GetPatchInfo(typeof(Pawn).GetMethod(nameof(Pawn.GetInspectString)));
            Assert.Equal("cynotec.mechanoidmilk", Assert.Single(patches.Postfixes).owner);
        }

        [Fact]
        public void RegistryKeepsUnitsWhoseModIsPresentAndSkipsTheRest()
        {
            var entry = Assert.Single(MilkRegistry.AllEntries);
            // Compares all three registry values at once as a tuple.
            Assert.Equal(("Mech_Magellan", 3, 300000), (entry.mechDefName, entry.milkAmount, entry.intervalTicks));
            Assert.Same(DefDatabase<ThingDef>.GetNamed("MechMilk_Magellan"), entry.MilkDef);
            Assert.Same(DefDatabase<ThoughtDef>.GetNamed("MechMilkThought_Magellan"), entry.ThoughtDef);
            Assert.Same(entry, MilkRegistry.GetEntry(unit.def));
            // The Black Goat's mod is left out of the load, so its unit has no entry and the
            // registry logged the skip while loading, which Output captured.
            Assert.False(MilkRegistry.IsMilkable(new ThingDef { defName = "TBG_Race_TheBlackGoat" }));
            Assert.Contains("Skipped: TBG_Race_TheBlackGoat (mod not installed)", Output.ToString());
        }

        [Fact]
        public void InspectTextTellsWhenAPlayerUnitIsReady()
        {
            var stranger = Spawn("Mech_Magellan", new Faction());
            Assert.Equal("Magellan" + Environment.NewLine + "Ready to milk", unit.GetInspectString());
            Tracker.RecordMilking(unit);
            Find.TickManager.TicksGame += 120000;
            // Recorded at tick 0, then 120000 ticks pass: 300000 − 120000 = 180000 ticks left, and
            // 180000 / 60000 = 3.0 days.
            Assert.Equal("Magellan" + Environment.NewLine + "Next milking in 3.0 days", unit.GetInspectString());
            Find.TickManager.TicksGame += 300000;
            unit.Downed = true;
            // 420000 ticks have passed, beyond the interval, yet a downed unit shows the countdown
            // clamped to 0.0 rather than "Ready to milk".
            Assert.Equal("Magellan" + Environment.NewLine + "Next milking in 0.0 days", unit.GetInspectString());
            Assert.Equal("Magellan", stranger.GetInspectString());
            // A pawn that is not a mechanoid keeps only its label.
            Assert.Equal("human", mechanitor.GetInspectString());
        }

        [Fact]
        public void MechanitorGetsAMilkingJobOnAReadyOwnUnit()
        {
            var job = mechanitor.FindWork();
            Assert.Equal("MilkMechanoid", job.def.defName);
            Assert.Same(unit, job.targetA);
        }

        [Fact]
        public void NoMilkingJobWhenTheMilkerOrTheUnitDoesNotQualify()
        {
            var colonist = Spawn("Human", Faction.OfPlayer);
            // A colonist with no mechanitor tracker gets no job.
            Assert.Null(colonist.FindWork());
            unit.Faction = new Faction();
            Assert.Null(mechanitor.FindWork());
            unit.Faction = Faction.OfPlayer;
            unit.Downed = true;
            Assert.Null(mechanitor.FindWork());
            unit.Downed = false;
            Tracker.RecordMilking(unit);
            Assert.Null(mechanitor.FindWork());
            Find.TickManager.TicksGame += 300000;
            // The cooldown has just ended; only another pawn's claim on the unit now keeps the
            // mechanitor from the job.
            colonist.Reserve(unit, null);
            Assert.Null(mechanitor.FindWork());
        }

        [Fact]
        public void MilkingDropsTheMilkBesideTheMilkerAndStartsTheCooldown()
        {
            Assert.True(mechanitor.StartJob(mechanitor.FindWork()));
            var milk = Assert.Single(map.things, thing => thing.def.defName == "MechMilk_Magellan");
            Assert.Equal(3, milk.stackCount);
            // The unit was spawned at x=5; GotoThing moves the mechanitor to x=6, and the milk is
            // placed one cell further, at x=7.
            Assert.Equal(new IntVec3(mechanitor.Position.x + 1, 0, 0), milk.Position);
            // Walking takes no ticks here, so the 400 ticks all come from the milking toil's
            // delay.
            Assert.Equal(400, Find.TickManager.TicksGame);
            Assert.False(Tracker.CanBeMilked(unit));
        }

        [Fact]
        public void ADownedOrDespawnedUnitEndsTheJobWithNoMilkAndNoCooldown()
        {
            var job = mechanitor.FindWork();
            unit.Downed = true;
            // FailOnDowned is checked before the first toil, so the job ends before any milk is
            // made.
            Assert.False(mechanitor.StartJob(job));
            unit.Downed = false;
            unit.DeSpawn();
            // StartJob released the claim from the first attempt, so this attempt gets past the
            // reservation and ends on the despawned check instead.
            Assert.False(mechanitor.StartJob(job));
            // No item without a race is left on the map, which shows that no milk was dropped.
            Assert.All(map.things, thing => Assert.NotNull(thing.def.race));
            // A progress of 1 shows that no cooldown was recorded by either failed attempt.
            Assert.Equal(1f, Tracker.GetMilkProgress(unit));
        }

        [Fact]
        public void CooldownEndsAfterTheInterval()
        {
            Tracker.RecordMilking(unit);
            Find.TickManager.TicksGame += 150000;
            // 150000 of 300000 ticks gives 0.5.
            Assert.Equal(0.5f, Tracker.GetMilkProgress(unit));
            Assert.False(Tracker.CanBeMilked(unit));
            Find.TickManager.TicksGame += 150000;
            // Exactly one interval after the milking the unit is ready again.
            Assert.True(Tracker.CanBeMilked(unit));
        }

        [Fact]
        public void CooldownIsSavedWithTheGameAndASaveWithoutItLoadsAsNeverMilked()
        {
            var file = Path.GetTempFileName();
            Tracker.RecordMilking(unit);
            Find.TickManager.TicksGame += 60000;
            Current.Game.Save(file);
            new Game().Load(file);
            // The new game makes a fresh tracker, so this value comes from the file: 60000 /
            // 300000 = 0.2.
            Assert.Equal(0.2f, Tracker.GetMilkProgress(unit));
            // This save has no node for the tracker, so the tracker loads from an empty node and
            // its dictionary comes back null.
            File.WriteAllText(file, "<savegame><ticksGame>60000</ticksGame></savegame>");
            new Game().Load(file);
            Assert.True(Tracker.CanBeMilked(unit));
            File.Delete(file);
        }

        [Fact]
        public void SettingsPageListsEachRegisteredUnit()
        {
            var page = Printed(() => MechanoidMilkMod.Instance.DoSettingsWindowContents(new Rect()));
            Assert.Contains("Mechanoid Milk" + Environment.NewLine, page);
            // 300000 ticks / 60000 = 5.0 days, and x3 is the entry's milk amount.
            Assert.Contains("  • Magellan → Magellan milk (x3, 5.0 days)" + Environment.NewLine, page);
            Assert.EndsWith("More mechanoids are added in the registry's code." + Environment.NewLine, page);
            Assert.Equal("Mechanoid Milk", MechanoidMilkMod.Instance.SettingsCategory());
        }
    }
}
