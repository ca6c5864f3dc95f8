/*
 * One test for each job of the mod (J1 to J8), each going in where RimWorld would and checking
 * what the job promises.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlienRace;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

namespace AlienStatueSupport.Tests
{
    /// <summary>
    /// Every test goes through World, whose static constructor loads the mod once. Settings,
    /// Log.lines, Messages.received and the window stack are static and shared, which is why World
    /// turns off parallel test runs.
    /// </summary>
    public class JobTests
    {
        [Fact]
        public void J1_LoadingTheModReadsSavedSettingsAndAppliesTheFivePatches()
        {
            // ShowApparelAtLoad is read right after the mod is built, before any UseSettings call,
            // so it shows the value from the settings file World wrote with showApparel False.
            Assert.NotNull(World.Mod);
            Assert.False(World.ShowApparelAtLoad);
            // Each patched method becomes its declaring type's name plus its method name, sorted
            // ordinally so the order is fixed; the expected list must match exactly, so any extra
            // patched method fails the test.
            List<string> patched = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, System.StringComparer.Ordinal).ToList();
            Assert.Equal(new[] { "CompStatue.CreateSnapshotOfPawn_HookForMods", "CompStatue.InitFakePawn_HookForMods", "PawnRenderer.GetDrawParms", "PawnRenderer.RenderCache", "ThingComp.CompGetGizmosExtra" }, patched);
        }

        [Fact]
        public void J2_SettingsPanelTogglesAFlagThatIsWrittenAndReadBack()
        {
            // Headgear, apparel and tint are turned on and debug off, so the panel starts from
            // known values in the shared settings.
            World.UseSettings(true, true, true, false);
            Assert.Equal("Alien Statue Support", World.Mod.SettingsCategory());
            // The listing stub is told which label to click, so drawing the panel flips headgear
            // from on to off: the expected lines show [ ] for headgear, while the other boxes keep
            // the values set above.
            Listing_Standard.clickedLabel = "Show headgear on alien statues";
            World.Mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
            Assert.Equal(new[]
            {
                "These settings change how statues of alien pawns are drawn.",
                "",
                "[ ] Show headgear on alien statues",
                "[x] Show apparel on alien statues",
                "[x] Tint alien statues with their material's colour",
                "[ ] Write debug messages to the log"
            }, Listing_Standard.shownLines);

            // Settings are written and then read back under the same folder name and mod class
            // name, so the copy read back must show the clicked headgear flag off and apparel
            // still on.
            World.Mod.WriteSettings();
            AlienStatueSupportSettings read = LoadedModManager.ReadModSettings<AlienStatueSupportSettings>(World.Mod.Content.FolderName, nameof(AlienStatueSupportMod));
            Assert.False(read.showHeadgear);
            Assert.True(read.showApparel);
        }

        [Fact]
        public void J3_StatueOfAnAlienCapturesItsLook()
        {
            // World.Alien gives the pawn distinct base and override skin colours, so the asserts
            // can tell which field went where: skinColor is expected to be the override and
            // skinColorBase the base.
            AlienStatueSnapshot snapshot = World.SnapshotOf(World.Statue(World.Alien("zyx"), new Map()));
            Assert.Equal("Xeno", snapshot.raceDefName);
            Assert.Equal("XenoColonist", snapshot.pawnKindDefName);
            Assert.Equal(World.SkinOverride, snapshot.skinColor);
            Assert.True(snapshot.hasSkinColorBase);
            Assert.Equal(World.SkinBase, snapshot.skinColorBase);
            Assert.True(snapshot.hasSkinColorOverride);
            Assert.True(snapshot.hasHarData);
            // The four variants are compared as one array in body, head, head-mask, body-mask
            // order, against the 2, 3, 1, 4 that World.Alien set.
            Assert.Equal(new[] { 2, 3, 1, 4 }, new[] { snapshot.harBodyVariant, snapshot.harHeadVariant, snapshot.harHeadMaskVariant, snapshot.harBodyMaskVariant });
            Assert.Equal(new[] { 1, 0, 2 }, snapshot.harAddonVariants);
            AlienStatueColorChannelSnapshot channel = Assert.Single(snapshot.harColorChannels);
            Assert.Equal("skin", channel.name);
            Assert.Equal(World.SkinOverride, channel.first);
            Assert.True(channel.hasSecond);
            AlienStatueApparelSnapshot apparel = Assert.Single(snapshot.apparel);
            Assert.Equal("Apparel_Cowboy Tribal", apparel.defName + " " + apparel.styleDefName);
            // World.Alien adds two hediffs, Scar with graphic data and Flu without, and Single
            // expects only Scar, so a hediff without graphic data is left out. Severity is
            // formatted with the invariant culture, so 0.5 reads the same under any culture.
            AlienStatueHediffSnapshot hediff = Assert.Single(snapshot.hediffs);
            Assert.Equal("Scar 0.5", hediff.defName + " " + hediff.severity.ToString(System.Globalization.CultureInfo.InvariantCulture));
        }

        [Fact]
        public void J4_SnapshotComesBackFromTheSavedFileWithTheSameValues()
        {
            ThingWithComps statue = World.Statue(World.Alien("zyx"), new Map());
            AlienStatueSnapshot loaded = World.SnapshotOf(World.SaveAndLoad(statue));
            // NotSame checks that the loaded snapshot is a new object built from the file, not the
            // one the original statue still holds.
            Assert.NotSame(World.SnapshotOf(statue), loaded);
            // Both snapshots are written with the same Scribe and compared as text, so every saved
            // field must survive the round trip, not only the few checked by name below.
            string before = Path.GetTempFileName();
            string after = Path.GetTempFileName();
            Scribe.SaveToFile(World.SnapshotOf(statue), before);
            Scribe.SaveToFile(loaded, after);
            Assert.Equal(File.ReadAllText(before), File.ReadAllText(after));
            Assert.Equal(World.SkinBase, loaded.skinColorBase);
            Assert.Equal(new[] { 1, 0, 2 }, loaded.harAddonVariants);
        }

        [Fact]
        public void J5_LoadedStatuesFigureTakesTheCapturedRace()
        {
            // The figure is taken from the loaded statue, so its race, kind and looks below must
            // come from the saved snapshot being applied on load.
            Pawn figure = World.SaveAndLoad(World.Statue(World.Alien("zyx"), new Map())).GetComp<CompStatue>().fakePawn;
            Assert.Same(World.Xeno, figure.def);
            Assert.Same(World.XenoColonist, figure.kindDef);
            Assert.Equal(World.SkinOverride, figure.story.SkinColor);
            AlienPartGenerator.AlienComp har = figure.GetComp<AlienPartGenerator.AlienComp>();
            Assert.Equal(new[] { 2, 3, 1, 4 }, new[] { har.bodyVariant, har.headVariant, har.headMaskVariant, har.bodyMaskVariant });
            Assert.Equal(new[] { 1, 0, 2 }, har.addonVariants);
            Assert.Equal(World.SkinOverride, har.ColorChannels["skin"].first);
            // rebuildCalls records the HAR comp's rebuild steps in order. Channel links are
            // expected first, then colours, then forced addons, then the graphic re-resolve.
            Assert.Equal(new[] { "RegenerateColorChannelLinks", "UpdateColors", "RegenerateAddonsForced", "ReresolveGraphic Zyx" }, har.rebuildCalls);
            Assert.True(figure.Drawer.renderer.graphicsDirty);
            // RuleTests shows that a figure whose race cannot be found stays untracked, so being
            // tracked here means the snapshot was applied.
            Assert.True(AlienStatueRegistry.IsTracked(figure));
        }

        [Fact]
        public void J6_TrackedFigureIsDrawnWithoutWhatTheSettingsTurnOff()
        {
            // With all four settings off, a tracked figure is expected to lose its headgear and
            // clothes flags and its statue colour.
            World.UseSettings(false, false, false, false);
            ThingWithComps statue = World.Statue(World.Alien("zyx"), new Map());
            // A draw colour is set on the statue, so the null statueColor below has to come from
            // the tint setting being off.
            statue.DrawColor = new Color(0.8f, 0.8f, 0.75f);
            statue.Draw();
            PawnRenderer renderer = statue.GetComp<CompStatue>().fakePawn.Drawer.renderer;
            Assert.Equal(PawnRenderFlags.None, renderer.drawnParms.flags);
            Assert.Null(renderer.drawnParms.statueColor);
            Assert.False(renderer.drewHeadgear);
            Assert.False(renderer.drewClothes);
        }

        [Fact]
        public void J7_ChoosingASubjectFromTheMenuRemakesTheStatue()
        {
            Map map = new Map();
            // Ada is listed as a free colonist on the statue's map, so the menu has a second
            // subject besides the alien, which is added to the same list.
            World.Pawn(World.Colonist, "ada", map.mapPawns.FreeColonistsSpawned);
            ThingWithComps statue = World.Statue(World.Alien("zyx", map.mapPawns.FreeColonistsSpawned), map);
            CompStatue art = statue.GetComp<CompStatue>();
            // The title is read before the change, so the test can check afterwards that it was
            // regenerated.
            string oldTitle = art.Title;

            Command_Action command = statue.GetGizmos().OfType<Command_Action>().Single();
            Assert.Equal("Change subject", command.defaultLabel);
            Assert.False(command.Disabled);
            // The command pushes a float menu onto the shared window stack. Last() picks it
            // because windows from earlier tests stay on the stack.
            command.action();
            FloatMenu menu = (FloatMenu)Find.WindowStack.Windows.Last();
            Assert.Equal("Select a subject", menu.title);
            // Each label is the pawn's name and its race label in brackets, and the labels are
            // sorted, so Ada comes before Zyx.
            Assert.Equal(new[] { "Ada (Human)", "Zyx (Xeno)" }, menu.options.Select(o => o.Label));
            menu.options[0].action();

            // Ada is a plain human without the HAR comp, so after the remake no snapshot is
            // stored.
            Assert.Null(World.SnapshotOf(statue));
            Assert.Equal("Ada", art.fakePawn.name);
            Assert.Same(World.Human, art.fakePawn.def);
            Assert.NotEqual(oldTitle, (string)art.Title);
            // Exactly one colour-changed notice is expected from the remake.
            Assert.Equal(1, statue.colorChangedCount);
            Assert.Equal("PositiveEvent: The statue now depicts Ada.", Messages.received.Last());
        }

        [Fact]
        public void J8_DebugLinesAppearOnlyWhileDebugIsOn()
        {
            World.UseSettings(true, true, true, true);
            // Log.lines is shared across tests, so only the lines added after this count are
            // compared.
            int before = Log.lines.Count;
            World.Statue(World.Alien("zyx"), new Map());
            // Exactly two lines are expected for one statue: the capture, then the apply.
            Assert.Equal(new[] { "[Alien Statue Support] Captured statue snapshot for Xeno", "[Alien Statue Support] Applied alien statue snapshot for race Xeno" }, Log.lines.Skip(before));

            // With debug off, sculpting the same statue must add no log line at all.
            World.UseSettings(true, true, true, false);
            before = Log.lines.Count;
            World.Statue(World.Alien("zyx"), new Map());
            Assert.Equal(before, Log.lines.Count);
        }
    }
}
