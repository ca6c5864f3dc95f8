/*
 * Harmony patches that carry alien appearance through a statue's snapshot and adjust how tracked
 * statue pawns render. The snapshot postfix stores an AlienStatueSnapshot in the statue's mod data
 * dictionary under the shared key. The fake-pawn postfix reads it back and applies it. A gizmo
 * postfix hands every comp's gizmos to AlienStatueCustomizer. Two renderer patches hide headgear,
 * clothing or material tint for pawns the registry tracks, according to the mod settings.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    [HarmonyPatch(typeof(CompStatue), "CreateSnapshotOfPawn_HookForMods")]
    public static class CompStatue_CreateSnapshotOfPawn_HookForMods_Patch
    {
        public static void Postfix(Pawn p, Dictionary<string, object> dictToStoreDataIn)
        {
            // Nothing is stored when there is no dictionary or when the factory declines the pawn.
            if (dictToStoreDataIn == null || !AlienStatueSnapshotFactory.ShouldCapture(p))
            {
                return;
            }

            // A failed capture is only logged, so the key is simply absent and the restore postfix
            // applies nothing.
            try
            {
                AlienStatueSnapshot snapshot = AlienStatueSnapshotFactory.Capture(p);
                // Snapshots that are null or invalid are never stored, so the restore side only
                // sees valid ones.
                if (snapshot != null && snapshot.IsValid)
                {
                    dictToStoreDataIn[AlienStatueConstants.SnapshotKey] = snapshot;
                    AlienStatueLog.Debug("Captured statue snapshot for " + snapshot.raceDefName);
                }
            }
            catch (Exception e)
            {
                AlienStatueLog.Warning("Failed to capture alien statue snapshot: " + e);
            }
        }
    }

    [HarmonyPatch(typeof(CompStatue), "InitFakePawn_HookForMods")]
    public static class CompStatue_InitFakePawn_HookForMods_Patch
    {
        public static void Postfix(Pawn fakePawn, Dictionary<string, object> additionalSavedPawnDataForMods)
        {
            if (fakePawn == null || additionalSavedPawnDataForMods == null)
            {
                return;
            }

            // Without the key, the fake pawn is left exactly as the statue built it.
            if (!additionalSavedPawnDataForMods.TryGetValue(AlienStatueConstants.SnapshotKey, out object raw))
            {
                return;
            }

            // The type check guards against some other value stored under the same key.
            if (!(raw is AlienStatueSnapshot snapshot))
            {
                AlienStatueLog.Debug("Snapshot key exists but contains incompatible data.");
                return;
            }

            AlienStatueRestorer.Apply(fakePawn, snapshot);
        }
    }

    [HarmonyPatch(typeof(ThingComp), "CompGetGizmosExtra")]
    public static class ThingComp_CompGetGizmosExtra_Patch
    {
        public static void Postfix(ThingComp __instance, ref IEnumerable<Gizmo> __result)
        {
            // The original enumerable is wrapped lazily. ExtraGizmos itself decides which comps
            // get the extra command.
            __result = AlienStatueCustomizer.ExtraGizmos(__result, __instance);
        }
    }

    [HarmonyPatch(typeof(PawnRenderer), "GetDrawParms")]
    public static class PawnRenderer_GetDrawParms_Patch
    {
        private static readonly System.Reflection.FieldInfo PawnField = AccessTools.Field(typeof(PawnRenderer), "pawn");

        public static void Postfix(PawnRenderer __instance, ref PawnDrawParms __result)
        {
            Pawn pawn = PawnField != null ? PawnField.GetValue(__instance) as Pawn : null;
            if (!AlienStatueRegistry.IsTracked(pawn))
            {
                return;
            }

            AlienStatueSupportSettings settings = AlienStatueSupportMod.Settings;
            if (settings == null)
            {
                return;
            }

            if (!settings.showHeadgear)
            {
                // The AND with the complement clears only the Headgear bit and leaves the other
                // flags intact.
                __result.flags &= ~PawnRenderFlags.Headgear;
            }

            if (!settings.showApparel)
            {
                __result.flags &= ~PawnRenderFlags.Clothes;
            }

            if (!settings.materialTint)
            {
                // Clearing statueColor removes the material tint from the draw parameters.
                __result.statueColor = null;
            }
        }
    }

    [HarmonyPatch(typeof(PawnRenderer), "RenderCache")]
    public static class PawnRenderer_RenderCache_Patch
    {
        private static readonly System.Reflection.FieldInfo PawnField = AccessTools.Field(typeof(PawnRenderer), "pawn");

        /// <summary>
        /// As a prefix, this rewrites RenderCache's arguments before the method runs, matching the
        /// flags that the GetDrawParms postfix clears.
        /// </summary>
        public static void Prefix(PawnRenderer __instance, ref bool renderHeadgear, ref bool renderClothes)
        {
            Pawn pawn = PawnField != null ? PawnField.GetValue(__instance) as Pawn : null;
            if (!AlienStatueRegistry.IsTracked(pawn))
            {
                return;
            }

            AlienStatueSupportSettings settings = AlienStatueSupportMod.Settings;
            if (settings == null)
            {
                return;
            }

            if (!settings.showHeadgear)
            {
                renderHeadgear = false;
            }

            if (!settings.showApparel)
            {
                renderClothes = false;
            }
        }
    }
}
