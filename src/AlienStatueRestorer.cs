/*
 * Turns a display pawn into the captured race. It looks up the race def by name; if that def
 * differs from the pawn's, it swaps the def and kind, rebuilds the thing comps from the new def
 * and re-adds the dynamic pawn components. If the def already matches, it only replaces a kind
 * whose race does not match. It then writes the skin colours into private story fields, restores
 * comp data through AlienRaceReflection, marks the graphics dirty and registers the pawn with its
 * snapshot. It returns false on invalid input, on an unknown race, or on any exception, which it
 * logs as a warning.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueRestorer
    {
        private static readonly FieldInfo SkinColorBaseField = AccessTools.Field(typeof(Pawn_StoryTracker), "skinColorBase");
        private static readonly FieldInfo SkinColorOverrideField = AccessTools.Field(typeof(Pawn_StoryTracker), "skinColorOverride");
        /// <summary>
        /// Besides the comps list, ThingWithComps caches comps by type and in single-comp fields;
        /// all are cleared so none still points at a comp of the old def.
        /// </summary>
        private static readonly FieldInfo CompsField = AccessTools.Field(typeof(ThingWithComps), "comps");
        private static readonly FieldInfo CompsByTypeField = AccessTools.Field(typeof(ThingWithComps), "compsByType");
        private static readonly FieldInfo CompStyleableField = AccessTools.Field(typeof(ThingWithComps), "compStyleable");
        private static readonly FieldInfo CompForbiddableField = AccessTools.Field(typeof(ThingWithComps), "compForbiddable");
        private static readonly FieldInfo CompQualityField = AccessTools.Field(typeof(ThingWithComps), "compQuality");

        public static bool Apply(Pawn fakePawn, AlienStatueSnapshot snapshot)
        {
            if (fakePawn == null || snapshot == null || !snapshot.IsValid)
            {
                return false;
            }

            ThingDef raceDef = DefDatabase<ThingDef>.GetNamedSilentFail(snapshot.raceDefName);
            if (raceDef == null)
            {
                AlienStatueLog.Debug("Race def not found for statue snapshot: " + snapshot.raceDefName);
                return false;
            }

            try
            {
                // Order matters: the def must be swapped before InitializeComps, which builds
                // comps from the current def, and before the dynamic components, which depend on
                // the race.
                if (fakePawn.def != raceDef)
                {
                    fakePawn.def = raceDef;
                    fakePawn.kindDef = ResolveKindDef(snapshot.pawnKindDefName, raceDef);
                    ReinitializeThingComps(fakePawn);
                    PawnComponentsUtility.AddAndRemoveDynamicComponents(fakePawn);
                }
                else if (fakePawn.kindDef == null || fakePawn.kindDef.race != raceDef)
                {
                    fakePawn.kindDef = ResolveKindDef(snapshot.pawnKindDefName, raceDef);
                }

                // Runs after comp reinitialisation, so FindAlienComp finds the comp that belongs
                // to the new race.
                RestoreSkinColors(fakePawn, snapshot);
                AlienRaceReflection.Restore(fakePawn, snapshot);

                if (fakePawn.Drawer != null && fakePawn.Drawer.renderer != null)
                {
                    // Forces the renderer to rebuild its graphics from the new def, colours and
                    // variants.
                    fakePawn.Drawer.renderer.SetAllGraphicsDirty();
                }

                AlienStatueRegistry.Register(fakePawn, snapshot);
                AlienStatueLog.Debug("Applied alien statue snapshot for race " + snapshot.raceDefName);
                return true;
            }
            catch (System.Exception ex)
            {
                AlienStatueLog.Warning("Failed to apply alien statue snapshot for " + snapshot.raceDefName + ": " + ex);
                return false;
            }
        }

        /// <summary>
        /// Prefers the named kind if its race matches, then the first kind in the database for that
        /// race. Example: if a name resolves to a kind of another race and no kind of this race
        /// exists, that mismatched kind is returned; Colonist is returned only when the name was
        /// empty or unknown.
        /// </summary>
        private static PawnKindDef ResolveKindDef(string pawnKindDefName, ThingDef raceDef)
        {
            PawnKindDef pawnKindDef = null;
            if (!pawnKindDefName.NullOrEmpty())
            {
                pawnKindDef = DefDatabase<PawnKindDef>.GetNamedSilentFail(pawnKindDefName);
                if (pawnKindDef != null && pawnKindDef.race == raceDef)
                {
                    return pawnKindDef;
                }
            }

            var allKinds = DefDatabase<PawnKindDef>.AllDefsListForReading;
            for (int i = 0; i < allKinds.Count; i++)
            {
                PawnKindDef candidate = allKinds[i];
                if (candidate != null && candidate.race == raceDef)
                {
                    return candidate;
                }
            }

            return pawnKindDef ?? PawnKindDefOf.Colonist;
        }

        /// <summary>
        /// The base colour is written only if it was captured. The override takes the captured
        /// override, or else the resolved SkinColor, so the figure shows the original's final
        /// colour even when its override was null.
        /// </summary>
        private static void RestoreSkinColors(Pawn fakePawn, AlienStatueSnapshot snapshot)
        {
            if (fakePawn.story == null)
            {
                return;
            }

            if (snapshot.hasSkinColorBase && SkinColorBaseField != null)
            {
                SkinColorBaseField.SetValue(fakePawn.story, snapshot.skinColorBase);
            }

            if (snapshot.hasSkinColorOverride && SkinColorOverrideField != null)
            {
                SkinColorOverrideField.SetValue(fakePawn.story, snapshot.skinColorOverride);
            }
            else if (snapshot.hasSkinColor && SkinColorOverrideField != null)
            {
                SkinColorOverrideField.SetValue(fakePawn.story, snapshot.skinColor);
            }
        }

        /// <summary>
        /// InitializeComps fills the comps again from fakePawn.def, so the def must already be the
        /// target race when this runs.
        /// </summary>
        private static void ReinitializeThingComps(Pawn fakePawn)
        {
            CompsField.SetValue(fakePawn, null);

            if (CompsByTypeField != null)
            {
                CompsByTypeField.SetValue(fakePawn, null);
            }

            if (CompStyleableField != null)
            {
                CompStyleableField.SetValue(fakePawn, null);
            }

            if (CompForbiddableField != null)
            {
                CompForbiddableField.SetValue(fakePawn, null);
            }

            if (CompQualityField != null)
            {
                CompQualityField.SetValue(fakePawn, null);
            }

            fakePawn.InitializeComps();
        }
    }
}
