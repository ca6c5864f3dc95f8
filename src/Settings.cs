/*
 * Defines the player settings and the serialisable records that describe a figure. A snapshot
 * holds the race and kind def names, three skin colours each with a presence flag, body variant
 * indices, addon variants, named colour channels, worn apparel and hediffs. Every reference is
 * kept as a defName string or a plain value, so Scribe can save it and the restorer resolves the
 * defs later. On load, lists missing from the save come back null, and PostLoadInit replaces them
 * with empty lists so that readers can iterate without null checks.
 */
using System.Collections.Generic;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public class AlienStatueSupportSettings : ModSettings
    {
        public bool showHeadgear = true;
        public bool showApparel = true;
        public bool materialTint = true;
        public bool debugLogging;

        /// <summary>
        /// Scribe_Values skips writing a value that equals its given default and returns that
        /// default when the key is missing on load, so each default here must match the field
        /// initialiser above (true, true, true, false).
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Values.Look(ref showHeadgear, "showHeadgear", true);
            Scribe_Values.Look(ref showApparel, "showApparel", true);
            Scribe_Values.Look(ref materialTint, "materialTint", true);
            Scribe_Values.Look(ref debugLogging, "debugLogging", false);
            Normalize();
        }

        /// <summary>
        /// Called after loading and around each settings-panel draw; with an empty body it leaves
        /// every value as it is.
        /// </summary>
        public void Normalize()
        {
        }
    }

    public class AlienStatueSnapshot : IExposable
    {
        /// <summary>
        /// A null or empty value makes IsValid false, and the restorer then rejects the whole
        /// snapshot.
        /// </summary>
        public string raceDefName;

        /// <summary>
        /// Null when the pawn had no kind; restore then picks a kind for the race by itself.
        /// </summary>
        public string pawnKindDefName;

        /// <summary>
        /// Each has flag records whether the paired colour was really read, because an absent
        /// colour loads as Color.white and so cannot mark absence on its own.
        /// </summary>
        public bool hasSkinColor;

        public Color skinColor;

        public bool hasSkinColorBase;

        public Color skinColorBase;

        public bool hasSkinColorOverride;

        public Color skinColorOverride;

        public bool hasHarData;

        /// <summary>
        /// -1 means the value was not read; SetInt skips negative values, so the display pawn keeps
        /// its own index in that case.
        /// </summary>
        public int harBodyVariant = -1;

        public int harHeadVariant = -1;

        public int harHeadMaskVariant = -1;

        public int harBodyMaskVariant = -1;

        /// <summary>
        /// Kept in the comp's own list order; restore clears the target list and re-adds these in
        /// the same order.
        /// </summary>
        public List<int> harAddonVariants = new List<int>();

        public List<AlienStatueColorChannelSnapshot> harColorChannels = new List<AlienStatueColorChannelSnapshot>();

        /// <summary>
        /// One entry per worn item, so an item whose def is null still adds an entry, with a null
        /// defName.
        /// </summary>
        public List<AlienStatueApparelSnapshot> apparel = new List<AlienStatueApparelSnapshot>();

        /// <summary>
        /// Only hediffs whose def has graphic properties are captured, so invisible conditions are
        /// not stored.
        /// </summary>
        public List<AlienStatueHediffSnapshot> hediffs = new List<AlienStatueHediffSnapshot>();

        public bool IsValid => !raceDefName.NullOrEmpty();

        public void ExposeData()
        {
            Scribe_Values.Look(ref raceDefName, "raceDefName");
            Scribe_Values.Look(ref pawnKindDefName, "pawnKindDefName");
            Scribe_Values.Look(ref hasSkinColor, "hasSkinColor", false);
            Scribe_Values.Look(ref skinColor, "skinColor", Color.white);
            Scribe_Values.Look(ref hasSkinColorBase, "hasSkinColorBase", false);
            Scribe_Values.Look(ref skinColorBase, "skinColorBase", Color.white);
            Scribe_Values.Look(ref hasSkinColorOverride, "hasSkinColorOverride", false);
            Scribe_Values.Look(ref skinColorOverride, "skinColorOverride", Color.white);
            Scribe_Values.Look(ref hasHarData, "hasHarData", false);
            Scribe_Values.Look(ref harBodyVariant, "harBodyVariant", -1);
            Scribe_Values.Look(ref harHeadVariant, "harHeadVariant", -1);
            Scribe_Values.Look(ref harHeadMaskVariant, "harHeadMaskVariant", -1);
            Scribe_Values.Look(ref harBodyMaskVariant, "harBodyMaskVariant", -1);
            // Value mode stores the ints directly, while Deep mode runs each element's own
            // ExposeData.
            Scribe_Collections.Look(ref harAddonVariants, "harAddonVariants", LookMode.Value);
            Scribe_Collections.Look(ref harColorChannels, "harColorChannels", LookMode.Deep);
            Scribe_Collections.Look(ref apparel, "apparel", LookMode.Deep);
            Scribe_Collections.Look(ref hediffs, "hediffs", LookMode.Deep);

            // Done only after loading has finished, when any list that was absent from the save
            // has been left null.
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                if (harAddonVariants == null)
                {
                    harAddonVariants = new List<int>();
                }

                if (harColorChannels == null)
                {
                    harColorChannels = new List<AlienStatueColorChannelSnapshot>();
                }

                if (apparel == null)
                {
                    apparel = new List<AlienStatueApparelSnapshot>();
                }

                if (hediffs == null)
                {
                    hediffs = new List<AlienStatueHediffSnapshot>();
                }
            }
        }
    }

    /// <summary>
    /// One named channel, with first and second read from the tuple fields of the same name; a
    /// field that could not be read leaves its flag false, and restore then passes null for that
    /// slot.
    /// </summary>
    public class AlienStatueColorChannelSnapshot : IExposable
    {
        public string name;

        public bool hasFirst;

        public Color first;

        public bool hasSecond;

        public Color second;

        /// <summary>
        /// Scribe's Deep loading creates elements through a parameterless constructor before
        /// calling ExposeData.
        /// </summary>
        public AlienStatueColorChannelSnapshot()
        {
        }

        public AlienStatueColorChannelSnapshot(string name, bool hasFirst, Color first, bool hasSecond, Color second)
        {
            this.name = name;
            this.hasFirst = hasFirst;
            this.first = first;
            this.hasSecond = hasSecond;
            this.second = second;
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref name, "name");
            Scribe_Values.Look(ref hasFirst, "hasFirst", false);
            Scribe_Values.Look(ref first, "first", Color.white);
            Scribe_Values.Look(ref hasSecond, "hasSecond", false);
            Scribe_Values.Look(ref second, "second", Color.white);
        }
    }

    public class AlienStatueApparelSnapshot : IExposable
    {
        public string defName;

        public string styleDefName;

        public AlienStatueApparelSnapshot()
        {
        }

        /// <summary>
        /// A null item leaves both names null; styleDefName is null for an item with no style.
        /// </summary>
        public AlienStatueApparelSnapshot(Apparel apparel)
        {
            if (apparel != null)
            {
                defName = apparel.def?.defName;
                styleDefName = apparel.StyleDef?.defName;
            }
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref defName, "defName");
            Scribe_Values.Look(ref styleDefName, "styleDefName");
        }
    }

    public class AlienStatueHediffSnapshot : IExposable
    {
        public string defName;

        public float severity;

        public AlienStatueHediffSnapshot()
        {
        }

        /// <summary>
        /// A null hediff leaves defName null and severity at 0.
        /// </summary>
        public AlienStatueHediffSnapshot(Hediff hediff)
        {
            if (hediff != null)
            {
                defName = hediff.def?.defName;
                severity = hediff.Severity;
            }
        }

        public void ExposeData()
        {
            Scribe_Values.Look(ref defName, "defName");
            Scribe_Values.Look(ref severity, "severity", 0f);
        }
    }
}
