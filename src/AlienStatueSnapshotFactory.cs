/*
 * Decides whether a pawn needs a snapshot and builds one. A humanlike pawn qualifies when its def
 * is not the vanilla Human def, or when it is Human but carries an alien comp. Capture copies the
 * race and kind names, the resolved skin colour, the two private skin fields read by reflection,
 * every worn apparel item and the hediffs that have graphics. It then passes the snapshot to
 * AlienRaceReflection.Capture for the comp data. Capture reads pawn.def without a check, so it
 * needs a non-null pawn.
 */
using System.Reflection;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueSnapshotFactory
    {
        /// <summary>
        /// Looked up once; AccessTools.Field yields null for a missing field, and
        /// TryCaptureNullableColor then returns without setting anything.
        /// </summary>
        private static readonly FieldInfo SkinColorBaseField = AccessTools.Field(typeof(Pawn_StoryTracker), "skinColorBase");
        private static readonly FieldInfo SkinColorOverrideField = AccessTools.Field(typeof(Pawn_StoryTracker), "skinColorOverride");

        public static bool ShouldCapture(Pawn pawn)
        {
            if (pawn == null || pawn.def == null || pawn.RaceProps == null || !pawn.RaceProps.Humanlike)
            {
                return false;
            }

            // For example, a humanlike alien-race def returns true here, while a Human pawn falls
            // through to the comp lookup.
            if (pawn.def != ThingDefOf.Human)
            {
                return true;
            }

            return AlienRaceReflection.FindAlienComp(pawn) != null;
        }

        public static AlienStatueSnapshot Capture(Pawn pawn)
        {
            AlienStatueSnapshot snapshot = new AlienStatueSnapshot();
            snapshot.raceDefName = pawn.def.defName;
            snapshot.pawnKindDefName = pawn.kindDef?.defName;

            if (pawn.story != null)
            {
                // Set whenever a story exists, because SkinColor always gives a resolved colour
                // even when both private fields are null.
                snapshot.hasSkinColor = true;
                snapshot.skinColor = pawn.story.SkinColor;
                TryCaptureNullableColor(SkinColorBaseField, pawn.story, ref snapshot.hasSkinColorBase, ref snapshot.skinColorBase);
                TryCaptureNullableColor(SkinColorOverrideField, pawn.story, ref snapshot.hasSkinColorOverride, ref snapshot.skinColorOverride);
            }

            if (pawn.apparel != null && pawn.apparel.WornApparel != null)
            {
                for (int i = 0; i < pawn.apparel.WornApparel.Count; i++)
                {
                    snapshot.apparel.Add(new AlienStatueApparelSnapshot(pawn.apparel.WornApparel[i]));
                }
            }

            if (pawn.health != null && pawn.health.hediffSet != null && pawn.health.hediffSet.hediffs != null)
            {
                for (int i = 0; i < pawn.health.hediffSet.hediffs.Count; i++)
                {
                    Hediff hediff = pawn.health.hediffSet.hediffs[i];
                    if (hediff != null && hediff.def != null && hediff.def.HasDefinedGraphicProperties)
                    {
                        snapshot.hediffs.Add(new AlienStatueHediffSnapshot(hediff));
                    }
                }
            }

            AlienRaceReflection.Capture(pawn, snapshot);
            return snapshot;
        }

        /// <summary>
        /// Accepts a boxed Color or a Color?, since boxing a Color? that has a value yields a plain
        /// boxed Color and a null one yields null, which leaves hasValue false. Any reflection
        /// exception is swallowed, so the outputs keep their earlier values.
        /// </summary>
        private static void TryCaptureNullableColor(FieldInfo field, object target, ref bool hasValue, ref Color color)
        {
            if (field == null || target == null)
            {
                return;
            }

            try
            {
                object value = field.GetValue(target);
                if (value is Color directColor)
                {
                    hasValue = true;
                    color = directColor;
                    return;
                }

                Color? nullableColor = value as Color?;
                if (nullableColor.HasValue)
                {
                    hasValue = true;
                    color = nullableColor.Value;
                }
            }
            catch
            {
            }
        }
    }
}
