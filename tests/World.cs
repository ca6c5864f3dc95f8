/*
 * RimWorld's part for the tests: a config folder of their own holding saved settings, the mod
 * loaded once from the repo root (a second load would patch twice), the defs a game would have,
 * and helpers that put pawns on a map, sculpt statues of them and save and load a statue.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AlienRace;
using RimWorld;
using UnityEngine;
using Verse;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AlienStatueSupport.Tests
{
    /// <summary>
    /// The static constructor runs once per test run, so the defs, the mod and its patches exist
    /// only once. Everything here is static and persists between tests.
    /// </summary>
    public static class World
    {
        /// <summary>
        /// The two skin colours differ, so tests can tell the base colour from the override.
        /// </summary>
        public static readonly Color SkinBase = new Color(0.2f, 0.6f, 0.3f);

        public static readonly Color SkinOverride = new Color(0.1f, 0.5f, 0.2f);

        public static readonly AlienStatueSupportMod Mod;

        /// <summary>
        /// The apparel flag as the mod read it from the saved settings, which turn it off.
        /// </summary>
        public static readonly bool ShowApparelAtLoad;

        public static readonly ThingDef Human;

        public static readonly ThingDef Xeno;

        public static readonly ThingDef Lonely;

        public static readonly ThingDef StatueDef;

        public static readonly PawnKindDef Colonist;

        public static readonly PawnKindDef XenoColonist;

        public static readonly PawnKindDef XenoTrader;

        public static readonly PawnKindDef Muffalo;

        static World()
        {
            // A new temp folder per run, named by a GUID, keeps settings from other runs out. The
            // environment variable is set before any settings filename is built.
            string config = Path.Combine(Path.GetTempPath(), "alien-statue-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("RIMWORLD_CONFIG_DIR", config);
            string root = AppContext.BaseDirectory;
            // Walks up from the test binaries to the first folder that holds About/About.xml.
            // TrimEnd removes the trailing separator so GetDirectoryName moves up a level instead
            // of only dropping it. If no such folder exists, root becomes null at the drive root
            // and Path.Combine throws.
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            ModContentPack content = new ModContentPack(root);
            // The folder must exist before the settings file is written into it. The file turns
            // showApparel off, so J1 can see that the mod read it.
            Directory.CreateDirectory(config);
            File.WriteAllText(LoadedModManager.GetSettingsFilename(content.FolderName, nameof(AlienStatueSupportMod)), "<saved><showApparel>False</showApparel></saved>");

            // Defs are registered before the mod is built. Human is humanlike without HAR; Xeno
            // and Lonely carry HAR, but only Xeno gets kinds, which makes Lonely the kindless race
            // for restore fallbacks; Muffalo is neither.
            Human = Race("Human", true, false);
            Xeno = Race("Xeno", true, true);
            Lonely = Race("Lonely", true, true);
            Colonist = Kind("Colonist", Human);
            XenoColonist = Kind("XenoColonist", Xeno);
            XenoTrader = Kind("XenoTrader", Xeno);
            Muffalo = Kind("Muffalo", Race("Muffalo", false, false));
            // The statue def lists CompStatue, so ThingMaker gives statues that carry that comp.
            StatueDef = new ThingDef { defName = "Statue", label = "statue" };
            StatueDef.comps.Add(new CompProperties { compClass = typeof(CompStatue) });
            DefDatabase<ThingDef>.Add(StatueDef);

            // The mod is built last and reads the settings file written above. ShowApparelAtLoad
            // is captured now because later UseSettings calls overwrite the same shared object.
            Mod = new AlienStatueSupportMod(content);
            ShowApparelAtLoad = AlienStatueSupportMod.Settings.showApparel;
        }

        public static void UseSettings(bool headgear, bool apparel, bool tint, bool debug)
        {
            // Writes straight into the mod's static settings. Callers pass all four values, so
            // nothing carries over from an earlier test.
            AlienStatueSupportSettings settings = AlienStatueSupportMod.Settings;
            settings.showHeadgear = headgear;
            settings.showApparel = apparel;
            settings.materialTint = tint;
            settings.debugLogging = debug;
        }

        public static Pawn Pawn(PawnKindDef kind, string name, List<Pawn> list = null)
        {
            // The name is set after generation. A given list is one of a map's pawn lists, which
            // puts the pawn on that map's roster.
            Pawn pawn = PawnGenerator.GeneratePawn(kind);
            pawn.name = name;
            list?.Add(pawn);
            return pawn;
        }

        /// <summary>
        /// A Xeno with its own skin colours, HAR variants, addons and channels, worn apparel, a
        /// hediff with graphics and one without.
        /// </summary>
        public static Pawn Alien(string name, List<Pawn> list = null)
        {
            // Each look field gets a distinct value (variants 2, 3, 1, 4, addons 1, 0, 2), so the
            // snapshot asserts catch swapped fields.
            Pawn pawn = Pawn(XenoColonist, name, list);
            pawn.story.SkinColorBase = SkinBase;
            pawn.story.SkinColorOverride = SkinOverride;
            AlienPartGenerator.AlienComp har = pawn.GetComp<AlienPartGenerator.AlienComp>();
            har.bodyVariant = 2;
            har.headVariant = 3;
            har.headMaskVariant = 1;
            har.bodyMaskVariant = 4;
            har.addonVariants.AddRange(new[] { 1, 0, 2 });
            har.OverwriteColorChannel("skin", SkinOverride, Color.white);
            pawn.apparel.WornApparel.Add(new Apparel { def = new ThingDef { defName = "Apparel_Cowboy" }, StyleDef = new ThingStyleDef { defName = "Tribal" } });
            pawn.health.hediffSet.hediffs.Add(new Hediff { def = new HediffDef { defName = "Scar", graphicData = new GraphicData() }, Severity = 0.5f });
            pawn.health.hediffSet.hediffs.Add(new Hediff { def = new HediffDef { defName = "Flu" }, Severity = 0.2f });
            return pawn;
        }

        public static ThingWithComps Statue(Pawn subject, Map map)
        {
            // The statue is spawned on the map first and then given its subject. J8 shows that the
            // capture and apply log lines are written before this returns.
            ThingWithComps statue = ThingMaker.MakeThing(StatueDef);
            statue.SpawnSetup(map);
            statue.GetComp<CompStatue>().InitFromSubject(subject, ArtGenerationContext.Colony);
            return statue;
        }

        public static AlienStatueSnapshot SnapshotOf(ThingWithComps statue)
        {
            // Gives null when nothing is stored under the key, as for plain humans, or when the
            // stored value is not a snapshot.
            object raw;
            statue.GetComp<CompStatue>().additionalSavedPawnDataForMods.TryGetValue(AlienStatueConstants.SnapshotKey, out raw);
            return raw as AlienStatueSnapshot;
        }

        /// <summary>
        /// Saves the statue to a file, drops the named elements from it, and loads it back.
        /// </summary>
        public static ThingWithComps SaveAndLoad(ThingWithComps statue, params string[] dropped)
        {
            // A GUID makes each file name unique, so no two calls share a file.
            string path = Path.Combine(Path.GetTempPath(), "alien-statue-test-" + Guid.NewGuid().ToString("N") + ".xml");
            Scribe.SaveToFile(statue, path);
            XElement xml = XElement.Load(path);
            // Elements with a dropped local name are removed at any depth, not only at the top
            // level.
            xml.Descendants().Where(e => dropped.Contains(e.Name.LocalName)).Remove();
            xml.Save(path);
            // Loading builds a new statue from the edited file, so its snapshot and figure come
            // only from what was saved.
            return Scribe.LoadFromFile<ThingWithComps>(path);
        }

        private static ThingDef Race(string defName, bool humanlike, bool alien)
        {
            ThingDef race = new ThingDef { defName = defName, label = defName.ToLowerInvariant(), race = new RaceProperties { humanlike = humanlike } };
            // Alien races list the HAR comp on their def, so pawns generated from them carry it.
            if (alien)
            {
                race.comps.Add(new CompProperties { compClass = typeof(AlienPartGenerator.AlienComp) });
            }

            DefDatabase<ThingDef>.Add(race);
            return race;
        }

        private static PawnKindDef Kind(string defName, ThingDef race)
        {
            // Kinds are registered in creation order; the restore rule test relies on this order
            // for a race's first kind.
            PawnKindDef kind = new PawnKindDef { defName = defName, race = race };
            DefDatabase<PawnKindDef>.Add(kind);
            return kind;
        }
    }
}
