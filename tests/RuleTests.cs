/*
 * The rules the jobs rest on: which pawns are captured, which kind a restored figure gets, what a
 * restore leaves alone, how a save missing lists loads, which pawns the subject menu offers, and
 * what a failed change of subject shows.
 */
using System.Linq;
using AlienRace;
using RimWorld;
using Verse;
using Xunit;

namespace AlienStatueSupport.Tests
{
    /// <summary>
    /// Each test checks one rule through the World helpers; a test whose result depends on the
    /// shared settings sets them first.
    /// </summary>
    public class RuleTests
    {
        [Fact]
        public void OnlyAliensAndHumansWithTheHarCompAreCaptured()
        {
            // A Human of the Colonist kind has no HAR comp, so no snapshot is stored for its
            // statue.
            Assert.Null(World.SnapshotOf(World.Statue(World.Pawn(World.Colonist, "ada"), new Map())));

            // The HAR comp is on the Human def only while hal is generated and is then removed, so
            // only this human carries it and later Human pawns stay without it.
            CompProperties harComp = new CompProperties { compClass = typeof(AlienPartGenerator.AlienComp) };
            World.Human.comps.Add(harComp);
            Pawn hal = World.Pawn(World.Colonist, "hal");
            World.Human.comps.Remove(harComp);
            // Body variant 5 differs from the alien's 2, so the asserted value must have been read
            // from hal's own comp.
            hal.GetComp<AlienPartGenerator.AlienComp>().bodyVariant = 5;
            AlienStatueSnapshot snapshot = World.SnapshotOf(World.Statue(hal, new Map()));
            Assert.Equal("Human", snapshot.raceDefName);
            Assert.Equal(5, snapshot.harBodyVariant);

            // Muffalo's race is neither humanlike nor carries the HAR comp, so ShouldCapture must
            // return false.
            Assert.False(AlienStatueSnapshotFactory.ShouldCapture(World.Pawn(World.Muffalo, "muffy")));
        }

        [Fact]
        public void RestoreTakesTheNamedKindOfTheRaceElseItsFirstKindElseTheNamedOrColonist()
        {
            // There are four cases. The named kind is used when it belongs to the race. For Xeno,
            // the Colonist name belongs to another race, so Xeno's first registered kind,
            // XenoColonist, is used. Lonely has no kinds, so the named XenoTrader is kept. With no
            // kinds and no name, Colonist is used.
            Assert.Same(World.XenoTrader, Restored("Xeno", "XenoTrader").kindDef);
            Assert.Same(World.XenoColonist, Restored("Xeno", "Colonist").kindDef);
            Assert.Same(World.XenoTrader, Restored("Lonely", "XenoTrader").kindDef);
            Assert.Same(World.Colonist, Restored("Lonely", null).kindDef);
        }

        [Fact]
        public void VariantOfMinusOneKeepsTheFiguresOwn()
        {
            Pawn figure = World.Pawn(World.XenoColonist, "fig");
            AlienPartGenerator.AlienComp har = figure.GetComp<AlienPartGenerator.AlienComp>();
            har.bodyVariant = 7;
            har.headVariant = 7;
            // Only harHeadVariant is set. The body variant keeps the snapshot's default, which the
            // test name gives as -1, and that must leave the figure's 7 in place while head 7
            // becomes 5.
            AlienStatueRestorer.Apply(figure, new AlienStatueSnapshot { raceDefName = "Xeno", hasHarData = true, harHeadVariant = 5 });
            Assert.Equal(7, har.bodyVariant);
            Assert.Equal(5, har.headVariant);
        }

        [Fact]
        public void SaveMissingTheListsLoadsBackWithEmptyLists()
        {
            ThingWithComps statue = World.Statue(World.Alien("zyx"), new Map());
            // The four list elements are removed from the saved XML before loading, as if the save
            // was written without them. Each list must then load as an empty list, since
            // Assert.Empty fails on null.
            AlienStatueSnapshot loaded = World.SnapshotOf(World.SaveAndLoad(statue, "harAddonVariants", "harColorChannels", "apparel", "hediffs"));
            Assert.Empty(loaded.harAddonVariants);
            Assert.Empty(loaded.harColorChannels);
            Assert.Empty(loaded.apparel);
            Assert.Empty(loaded.hediffs);
        }

        [Fact]
        public void UnknownRaceLeavesTheFigureAsBuilt()
        {
            ThingWithComps statue = World.Statue(World.Alien("zyx"), new Map());
            // The race name is changed on the live snapshot before saving, so the file names a
            // race that is not in DefDatabase.
            World.SnapshotOf(statue).raceDefName = "Gone";
            Pawn figure = World.SaveAndLoad(statue).GetComp<CompStatue>().fakePawn;
            // The loaded figure stays as the statue built it, a Human Colonist with no HAR comp,
            // and it is not registered.
            Assert.Same(World.Human, figure.def);
            Assert.Same(World.Colonist, figure.kindDef);
            Assert.Null(figure.GetComp<AlienPartGenerator.AlienComp>());
            Assert.False(AlienStatueRegistry.IsTracked(figure));
        }

        [Fact]
        public void RenderPatchesLeaveAnUntrackedFigureAlone()
        {
            // All settings are off. For an untracked human both flags and the statue's own
            // DrawColor must still pass through; in J6 the same settings strip them from a tracked
            // figure.
            World.UseSettings(false, false, false, false);
            ThingWithComps statue = World.Statue(World.Pawn(World.Colonist, "ada"), new Map());
            statue.Draw();
            PawnRenderer renderer = statue.GetComp<CompStatue>().fakePawn.Drawer.renderer;
            Assert.Equal(PawnRenderFlags.Headgear | PawnRenderFlags.Clothes, renderer.drawnParms.flags);
            Assert.Equal(statue.DrawColor, renderer.drawnParms.statueColor);
            Assert.True(renderer.drewHeadgear);
            Assert.True(renderer.drewClothes);
        }

        [Fact]
        public void SubjectMenuListsHumanlikePawnsOnceSortedAndTheCommandNeedsOne()
        {
            Map map = new Map();
            // On this map carl is both a free colonist and a prisoner, muffy is not humanlike,
            // dora is destroyed, bob is a slave and the alien ava is a prisoner. The expected menu
            // leaves out muffy and dora, lists carl once, and sorts the labels.
            Pawn carl = World.Pawn(World.Colonist, "carl", map.mapPawns.FreeColonistsSpawned);
            World.Pawn(World.Muffalo, "muffy", map.mapPawns.FreeColonistsSpawned);
            World.Pawn(World.Colonist, "dora", map.mapPawns.FreeColonistsSpawned).Destroyed = true;
            Pawn bob = World.Pawn(World.Colonist, "bob", map.mapPawns.SlavesOfColonySpawned);
            World.Alien("ava", map.mapPawns.PrisonersOfColonySpawned);
            map.mapPawns.PrisonersOfColonySpawned.Add(carl);
            ThingWithComps statue = World.Statue(bob, map);
            statue.GetGizmos().OfType<Command_Action>().Single().action();
            FloatMenu menu = (FloatMenu)Find.WindowStack.Windows.Last();
            Assert.Equal(new[] { "Ava (Xeno)", "Bob (Human)", "Carl (Human)" }, menu.options.Select(o => o.Label));

            // A fresh map with eve on no pawn list has no candidates, so the command is disabled
            // and carries the reason text.
            Command_Action lonely = World.Statue(World.Pawn(World.Colonist, "eve"), new Map()).GetGizmos().OfType<Command_Action>().Single();
            Assert.True(lonely.Disabled);
            Assert.Equal("No colonist, slave or prisoner on this map can be depicted.", lonely.disabledReason);
            // A statue that is made but neither spawned nor given a subject offers no gizmos at
            // all.
            Assert.Empty(ThingMaker.MakeThing(World.StatueDef).GetGizmos());
        }

        [Fact]
        public void FailedChangeOfSubjectGivesARejectMessageAndAWarning()
        {
            // Debug logging is off here, yet a warning is still expected, so failure warnings do
            // not depend on that setting.
            World.UseSettings(true, true, true, false);
            Map map = new Map();
            // ned has no story, which is expected to make the change fail. He is the only pawn on
            // the map's lists because zyx is added to none, so Single finds his option.
            World.Pawn(World.Colonist, "ned", map.mapPawns.FreeColonistsSpawned).story = null;
            ThingWithComps statue = World.Statue(World.Alien("zyx"), map);
            statue.GetGizmos().OfType<Command_Action>().Single().action();
            ((FloatMenu)Find.WindowStack.Windows.Last()).options.Single().action();
            Assert.Equal("RejectInput: The statue's subject could not be changed.", Messages.received.Last());
            Assert.StartsWith("Warning: [Alien Statue Support] Failed to customize statue subject:", Log.lines.Last());
        }

        /// <summary>
        /// Applies a snapshot that holds only race and kind names to a freshly generated Human
        /// Colonist and returns the figure for the kind checks.
        /// </summary>
        private static Pawn Restored(string raceDefName, string pawnKindDefName)
        {
            Pawn figure = World.Pawn(World.Colonist, "fig");
            AlienStatueRestorer.Apply(figure, new AlienStatueSnapshot { raceDefName = raceDefName, pawnKindDefName = pawnKindDefName });
            return figure;
        }
    }
}
