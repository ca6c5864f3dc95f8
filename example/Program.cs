/*
 * Does RimWorld's part for every job of the mod, once: loads the mod from the repo root, adds the
 * defs and pawns a game would have, makes a statue of an alien, saves and loads it, draws its
 * figure, shows the settings panel (clicking the checkbox whose label is the first argument, if
 * any) and writes the settings, then changes the statue's subject through its command and menu.
 * It prints what each step gives back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using AlienRace;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            // AppContext.BaseDirectory ends with a separator, so each pass trims it first;
            // otherwise GetDirectoryName("a/b/") would give "a/b", the same folder, and the walk
            // would never climb. It stops at the first ancestor that holds About/About.xml.
            string root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "About", "About.xml")))
            {
                root = Path.GetDirectoryName(root.TrimEnd(Path.DirectorySeparatorChar));
            }

            // The content pack is built from the found root, which also loads the keyed strings
            // under Languages/English/Keyed, so translated labels exist before the mod's code asks
            // for them.
            AlienStatueSupportMod mod = new AlienStatueSupportMod(new ModContentPack(root));
            AlienStatueSupportSettings settings = AlienStatueSupportMod.Settings;
            Console.WriteLine("J1 settings read: headgear " + settings.showHeadgear + ", apparel " + settings.showApparel + ", tint " + settings.materialTint + ", debug " + settings.debugLogging);
            // Harmony.GetAllPatchedMethods lists every method patched in the process so far, so
            // this shows what the mod's construction patched.
            Console.WriteLine("J1 patched: " + string.Join(", ", Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType.Name + "." + m.Name)));

            // Defs go into DefDatabase before any pawn or thing is made: InitializeComps builds
            // comps from the def's comps list, and loading finds the "Statue" def again by
            // defName.
            PawnKindDef colonist = AddKind("Colonist", AddRace("Human", "human", false));
            PawnKindDef xenoColonist = AddKind("XenoColonist", AddRace("Xeno", "xeno", true));
            ThingDef statueDef = new ThingDef { defName = "Statue", label = "statue" };
            statueDef.comps.Add(new CompProperties { compClass = typeof(CompStatue) });
            DefDatabase<ThingDef>.Add(statueDef);

            Map map = new Map();
            // Zyx is the alien subject; its story exists only because AddRace marked the race
            // humanlike, and SkinColor will report the override (0.1, 0.5, 0.2), since the
            // override wins over the base.
            Pawn zyx = Spawn(xenoColonist, "zyx", map.mapPawns.FreeColonistsSpawned);
            zyx.story.SkinColorBase = new Color(0.2f, 0.6f, 0.3f);
            zyx.story.SkinColorOverride = new Color(0.1f, 0.5f, 0.2f);
            AlienPartGenerator.AlienComp har = zyx.GetComp<AlienPartGenerator.AlienComp>();
            har.bodyVariant = 2;
            har.headVariant = 3;
            har.headMaskVariant = 1;
            har.bodyMaskVariant = 4;
            har.addonVariants.AddRange(new[] { 1, 0, 2 });
            // OverwriteColorChannel leaves a slot unchanged when given null, so "hair" keeps a
            // default second colour.
            har.OverwriteColorChannel("skin", new Color(0.1f, 0.5f, 0.2f), new Color(0.3f, 0.3f, 0.9f));
            har.OverwriteColorChannel("hair", new Color(0.9f, 0.1f, 0.1f), null);
            zyx.apparel.WornApparel.Add(new Apparel { def = new ThingDef { defName = "Apparel_Cowboy" }, StyleDef = new ThingStyleDef { defName = "Tribal" } });
            // Only the first hediff has graphicData, so HasDefinedGraphicProperties is true for
            // Scar and false for Flu.
            zyx.health.hediffSet.hediffs.Add(new Hediff { def = new HediffDef { defName = "Scar", graphicData = new GraphicData { texPath = "Scar" } }, Severity = 0.5f });
            zyx.health.hediffSet.hediffs.Add(new Hediff { def = new HediffDef { defName = "Flu" }, Severity = 0.2f });
            // Ada and bob are Human pawns in two different MapPawns lists of the same map: free
            // colonists and prisoners.
            Spawn(colonist, "ada", map.mapPawns.FreeColonistsSpawned);
            Spawn(colonist, "bob", map.mapPawns.PrisonersOfColonySpawned);

            // SpawnSetup comes before InitFromSubject so the statue already has its map.
            // InitFromSubject takes the snapshot first, then builds the figure from it, then sets
            // the title.
            ThingWithComps statue = ThingMaker.MakeThing(statueDef);
            statue.SpawnSetup(map);
            statue.GetComp<CompStatue>().InitFromSubject(zyx, ArtGenerationContext.Colony);
            Console.WriteLine("J3 snapshot of Zyx: " + Describe(statue.GetComp<CompStatue>().additionalSavedPawnDataForMods));

            string path = Path.Combine(Path.GetTempPath(), "alien-statue-example.xml");
            // The loaded statue is a new object. Its comps are rebuilt from the def found by name,
            // and its figure is built again when PostExposeData runs in PostLoadInit. Its map is
            // not saved, which is why SpawnSetup runs again.
            Scribe.SaveToFile(statue, path);
            ThingWithComps loaded = Scribe.LoadFromFile<ThingWithComps>(path);
            loaded.SpawnSetup(map);
            // PostDraw hands parent.DrawColor to RenderPawnAt, so this colour shows up as the
            // drawn tint; without it the tint would be Color.white.
            loaded.DrawColor = new Color(0.8f, 0.8f, 0.75f);
            CompStatue art = loaded.GetComp<CompStatue>();
            Console.WriteLine("J4 loaded from " + path + ": " + Describe(art.additionalSavedPawnDataForMods));
            Console.WriteLine("J5 figure: " + Figure(art.fakePawn));
            loaded.Draw();
            Console.WriteLine("J6 drawn: " + Drawn(art.fakePawn));

            Console.WriteLine("J2 settings panel: " + mod.SettingsCategory());
            // The label must match a checkbox's shown text exactly. CheckboxLabeled flips that box
            // once during the next draw and clears the click, and null means no click.
            Listing_Standard.clickedLabel = args.Length > 0 ? args[0] : null;
            mod.DoSettingsWindowContents(new Rect(0f, 0f, 600f, 400f));
            foreach (string line in Listing_Standard.shownLines)
            {
                Console.WriteLine("  " + line);
            }

            // WriteSettings writes only if settings were read through GetSettings. The file is
            // Mod_<root folder name>_AlienStatueSupportMod.xml, in RIMWORLD_CONFIG_DIR or else
            // LocalApplicationData/RimWorld/Config.
            mod.WriteSettings();
            Console.WriteLine("J2 written to " + LoadedModManager.GetSettingsFilename(mod.Content.FolderName, mod.GetType().Name));

            // Gizmos come from each comp's CompGetGizmosExtra; only those that are Commands are
            // printed.
            foreach (Command command in loaded.GetGizmos().OfType<Command>())
            {
                Console.WriteLine("J7 gizmo: " + command.defaultLabel + " - " + command.defaultDesc + (command.Disabled ? " (disabled: " + command.disabledReason + ")" : ""));
            }

            // First throws if the statue offers no Command_Action, and the cast below throws
            // unless the action left a FloatMenu as the topmost window.
            loaded.GetGizmos().OfType<Command_Action>().First().action();
            FloatMenu menu = (FloatMenu)Find.WindowStack.Windows.Last();
            Console.WriteLine("J7 menu: " + menu.title + ": " + string.Join(", ", menu.options.Select(o => o.Label)));
            Console.WriteLine("J7 choosing " + menu.options[0].Label);
            menu.options[0].action();
            // Last throws if no message was received.
            Console.WriteLine("J7 message: " + Messages.received.Last());
            // Art is the loaded statue's comp, so its title and figure are read again after the
            // choice to show what it changed.
            Console.WriteLine("J7 new title: " + art.Title + "; figure: " + Figure(art.fakePawn));
        }

        /// <summary>
        /// Humanlike is set on every race, because AddAndRemoveDynamicComponents gives a story and
        /// apparel only to humanlike pawns; the alien race also gets the comp that holds its
        /// variants and colour channels.
        /// </summary>
        private static ThingDef AddRace(string defName, string label, bool alien)
        {
            ThingDef race = new ThingDef { defName = defName, label = label, race = new RaceProperties { humanlike = true } };
            if (alien)
            {
                race.comps.Add(new CompProperties { compClass = typeof(AlienPartGenerator.AlienComp) });
            }

            DefDatabase<ThingDef>.Add(race);
            return race;
        }

        private static PawnKindDef AddKind(string defName, ThingDef race)
        {
            PawnKindDef kind = new PawnKindDef { defName = defName, race = race };
            DefDatabase<PawnKindDef>.Add(kind);
            return kind;
        }

        /// <summary>
        /// GeneratePawn puts the pawn on no map. Adding it to the given list is what makes it count
        /// as a colonist or prisoner, and its MapHeld stays null.
        /// </summary>
        private static Pawn Spawn(PawnKindDef kind, string name, List<Pawn> list)
        {
            Pawn pawn = PawnGenerator.GeneratePawn(kind);
            pawn.name = name;
            list.Add(pawn);
            return pawn;
        }

        /// <summary>
        /// Returns "none" when the hooks stored nothing under the snapshot key; a value of any
        /// other type under that key makes the cast throw.
        /// </summary>
        private static string Describe(Dictionary<string, object> modData)
        {
            object raw;
            if (!modData.TryGetValue(AlienStatueConstants.SnapshotKey, out raw))
            {
                return "none";
            }

            AlienStatueSnapshot s = (AlienStatueSnapshot)raw;
            return "race " + s.raceDefName + ", kind " + s.pawnKindDefName + ", skin " + s.skinColor + " (base " + s.skinColorBase + ", override " + s.skinColorOverride + ")"
                + ", variants " + s.harBodyVariant + "/" + s.harHeadVariant + "/" + s.harHeadMaskVariant + "/" + s.harBodyMaskVariant
                + ", addons [" + string.Join(", ", s.harAddonVariants) + "], channels [" + string.Join(", ", s.harColorChannels.Select(c => c.name + " " + (c.hasFirst ? c.first.ToString() : "-") + " " + (c.hasSecond ? c.second.ToString() : "-"))) + "]"
                + ", apparel [" + string.Join(", ", s.apparel.Select(a => a.defName + " " + a.styleDefName)) + "], hediffs [" + string.Join(", ", s.hediffs.Select(h => h.defName + " " + h.severity)) + "]";
        }

        private static string Figure(Pawn pawn)
        {
            string text = pawn.LabelShortCap + ", race " + pawn.def.defName + ", kind " + pawn.kindDef.defName + ", skin " + pawn.story.SkinColor;
            AlienPartGenerator.AlienComp har = pawn.GetComp<AlienPartGenerator.AlienComp>();
            // A Human figure has no AlienComp, so its line has no HAR part. For an alien figure,
            // rebuildCalls lists the rebuild methods in the order they ran.
            if (har != null)
            {
                text += ", HAR variants " + har.bodyVariant + "/" + har.headVariant + "/" + har.headMaskVariant + "/" + har.bodyMaskVariant + ", addons [" + string.Join(", ", har.addonVariants) + "]"
                    + ", channels [" + string.Join(", ", har.ColorChannels.Select(c => c.Key + " " + c.Value.first + " " + c.Value.second)) + "], then " + string.Join(", ", har.rebuildCalls);
            }

            return text + ", graphics dirty " + pawn.Drawer.renderer.graphicsDirty + ", tracked " + AlienStatueRegistry.IsTracked(pawn);
        }

        private static string Drawn(Pawn pawn)
        {
            PawnRenderer renderer = pawn.Drawer.renderer;
            // A null statueColor, meaning no tint was passed, prints as "none".
            return "parms " + renderer.drawnParms.flags + ", tint " + (renderer.drawnParms.statueColor?.ToString() ?? "none") + "; drew headgear " + renderer.drewHeadgear + ", clothes " + renderer.drewClothes;
        }
    }
}
