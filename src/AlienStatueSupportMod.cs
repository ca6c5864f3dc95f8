/*
 * Loads the saved settings into a static field that other code reads, then applies every Harmony
 * patch in the assembly, and draws the settings panel, where each checkbox edits its flag by
 * reference. Normalize runs before and after the edits, so the stored values pass through it
 * whichever flags change.
 */
using HarmonyLib;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public class AlienStatueSupportMod : Mod
    {
        /// <summary>
        /// Stays null until the constructor runs, which is why the debug logger checks it for null
        /// before reading a flag.
        /// </summary>
        public static AlienStatueSupportSettings Settings;

        public AlienStatueSupportMod(ModContentPack content) : base(content)
        {
            Settings = GetSettings<AlienStatueSupportSettings>();
            Settings.Normalize();
            // Patching comes after Settings is assigned, so any patched method reached afterwards
            // sees a non-null Settings.
            new Harmony("codex.alienstatuesupport").PatchAll();
        }

        public override string SettingsCategory()
        {
            return "AlienStatueSupport_ModName".Translate();
        }

        public override void DoSettingsWindowContents(Rect inRect)
        {
            Listing_Standard listing = new Listing_Standard();
            listing.Begin(inRect);

            Settings.Normalize();

            listing.Label("AlienStatueSupport_SettingsHint".Translate());
            listing.Gap();

            listing.CheckboxLabeled("AlienStatueSupport_ShowHeadgear".Translate(), ref Settings.showHeadgear);
            listing.CheckboxLabeled("AlienStatueSupport_ShowApparel".Translate(), ref Settings.showApparel);
            listing.CheckboxLabeled("AlienStatueSupport_MaterialTint".Translate(), ref Settings.materialTint);
            listing.CheckboxLabeled("AlienStatueSupport_DebugLogging".Translate(), ref Settings.debugLogging);

            Settings.Normalize();
            listing.End();
        }
    }
}
