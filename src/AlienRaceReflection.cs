/*
 * Reads and writes the alien-race comp only through reflection, resolving the comp type once by
 * its full name. If that type is not loaded, every cached member is null and each entry point
 * returns without effect. Capture copies four variant ints, the addon variant list and the
 * colour-channel dictionary into the snapshot and sets hasHarData. Restore needs hasHarData and a
 * comp on the display pawn. It writes the values back, then calls four comp methods in a fixed
 * order: relink colour channels, update colours, regenerate addons, re-resolve graphics, so
 * derived data is rebuilt from the restored values. Any member that is missing is skipped on its
 * own.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienRaceReflection
    {
        /// <summary>
        /// The plus sign is reflection's notation for a nested type; the lookup gives null when the
        /// defining assembly is absent.
        /// </summary>
        private static readonly Type AlienCompType = AccessTools.TypeByName("AlienRace.AlienPartGenerator+AlienComp");
        private static readonly FieldInfo BodyVariantField = Field("bodyVariant");
        private static readonly FieldInfo HeadVariantField = Field("headVariant");
        private static readonly FieldInfo HeadMaskVariantField = Field("headMaskVariant");
        private static readonly FieldInfo BodyMaskVariantField = Field("bodyMaskVariant");
        private static readonly FieldInfo AddonVariantsField = Field("addonVariants");
        /// <summary>
        /// Only public instance members are matched here, unlike the Field helper, which also
        /// accepts non-public fields.
        /// </summary>
        private static readonly PropertyInfo ColorChannelsProperty = AlienCompType != null ? AlienCompType.GetProperty("ColorChannels", BindingFlags.Instance | BindingFlags.Public) : null;
        private static readonly MethodInfo OverwriteColorChannelMethod = AlienCompType != null ? AlienCompType.GetMethod("OverwriteColorChannel", BindingFlags.Instance | BindingFlags.Public) : null;
        private static readonly MethodInfo RegenerateColorChannelLinksMethod = AlienCompType != null ? AlienCompType.GetMethod("RegenerateColorChannelLinks", BindingFlags.Instance | BindingFlags.Public) : null;
        private static readonly MethodInfo UpdateColorsMethod = AlienCompType != null ? AlienCompType.GetMethod("UpdateColors", BindingFlags.Instance | BindingFlags.Public) : null;
        /// <summary>
        /// Type.EmptyTypes selects the parameterless overload, matching the null argument list
        /// InvokeNoArgs passes.
        /// </summary>
        private static readonly MethodInfo RegenerateAddonsForcedMethod = AlienCompType != null ? AlienCompType.GetMethod("RegenerateAddonsForced", BindingFlags.Instance | BindingFlags.Public, null, Type.EmptyTypes, null) : null;
        private static readonly MethodInfo ReresolveGraphicMethod = AlienCompType != null ? AlienCompType.GetMethod("ReresolveGraphic", BindingFlags.Instance | BindingFlags.Public) : null;

        /// <summary>
        /// Returns the first comp whose type is the alien comp type or derives from it, or null
        /// when that type is not loaded.
        /// </summary>
        public static ThingComp FindAlienComp(Pawn pawn)
        {
            if (pawn == null || AlienCompType == null)
            {
                return null;
            }

            var comps = pawn.AllComps;
            if (comps == null)
            {
                return null;
            }

            for (int i = 0; i < comps.Count; i++)
            {
                ThingComp comp = comps[i];
                if (comp != null && AlienCompType.IsAssignableFrom(comp.GetType()))
                {
                    return comp;
                }
            }

            return null;
        }

        public static void Capture(Pawn pawn, AlienStatueSnapshot snapshot)
        {
            ThingComp comp = FindAlienComp(pawn);
            if (comp == null || snapshot == null)
            {
                return;
            }

            // Set even if some fields are missing; the fields that are missing keep the -1
            // default.
            snapshot.hasHarData = true;
            snapshot.harBodyVariant = GetInt(BodyVariantField, comp, -1);
            snapshot.harHeadVariant = GetInt(HeadVariantField, comp, -1);
            snapshot.harHeadMaskVariant = GetInt(HeadMaskVariantField, comp, -1);
            snapshot.harBodyMaskVariant = GetInt(BodyMaskVariantField, comp, -1);
            CaptureAddonVariants(comp, snapshot);
            CaptureColorChannels(comp, snapshot);
        }

        /// <summary>
        /// Channels are written through OverwriteColorChannel before the relink and colour-update
        /// calls, so those calls work from the restored values.
        /// </summary>
        public static void Restore(Pawn fakePawn, AlienStatueSnapshot snapshot)
        {
            if (snapshot == null || !snapshot.hasHarData)
            {
                return;
            }

            ThingComp comp = FindAlienComp(fakePawn);
            if (comp == null)
            {
                AlienStatueLog.Debug("HAR data was captured, but no AlienComp exists on fake pawn.");
                return;
            }

            SetInt(BodyVariantField, comp, snapshot.harBodyVariant);
            SetInt(HeadVariantField, comp, snapshot.harHeadVariant);
            SetInt(HeadMaskVariantField, comp, snapshot.harHeadMaskVariant);
            SetInt(BodyMaskVariantField, comp, snapshot.harBodyMaskVariant);
            RestoreAddonVariants(comp, snapshot);
            RestoreColorChannels(comp, snapshot);

            // Exceptions thrown inside these methods arrive wrapped by reflection; when this is
            // reached from AlienStatueRestorer.Apply, its catch logs them.
            InvokeNoArgs(RegenerateColorChannelLinksMethod, comp);
            InvokeNoArgs(UpdateColorsMethod, comp);
            InvokeNoArgs(RegenerateAddonsForcedMethod, comp);
            InvokePawnArg(ReresolveGraphicMethod, comp, fakePawn);
        }

        private static FieldInfo Field(string name)
        {
            if (AlienCompType == null)
            {
                return null;
            }

            return AlienCompType.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        }

        /// <summary>
        /// Returns the fallback when the field is missing or its value is not an int; for example,
        /// a missing bodyVariant field yields -1.
        /// </summary>
        private static int GetInt(FieldInfo field, object target, int fallback)
        {
            if (field == null || target == null)
            {
                return fallback;
            }

            return field.GetValue(target) is int intValue ? intValue : fallback;
        }

        /// <summary>
        /// Negative values are ignored, so a -1 that means "not captured" never overwrites the
        /// display pawn's own index.
        /// </summary>
        private static void SetInt(FieldInfo field, object target, int value)
        {
            if (field != null && target != null && value >= 0)
            {
                field.SetValue(target, value);
            }
        }

        /// <summary>
        /// Appends to the snapshot's list and skips any element that is not an int, so a new
        /// snapshot gets exactly the comp's int entries.
        /// </summary>
        private static void CaptureAddonVariants(object comp, AlienStatueSnapshot snapshot)
        {
            if (AddonVariantsField == null)
            {
                return;
            }

            IList list = AddonVariantsField.GetValue(comp) as IList;
            if (list == null)
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is int intValue)
                {
                    snapshot.harAddonVariants.Add(intValue);
                }
            }
        }

        /// <summary>
        /// Refills the comp's existing list object in place; an empty snapshot list leaves it
        /// empty.
        /// </summary>
        private static void RestoreAddonVariants(object comp, AlienStatueSnapshot snapshot)
        {
            if (AddonVariantsField == null || snapshot.harAddonVariants == null)
            {
                return;
            }

            IList list = AddonVariantsField.GetValue(comp) as IList;
            if (list == null)
            {
                return;
            }

            list.Clear();
            for (int i = 0; i < snapshot.harAddonVariants.Count; i++)
            {
                list.Add(snapshot.harAddonVariants[i]);
            }
        }

        /// <summary>
        /// Walks the dictionary through the non-generic interface, skipping entries whose key is
        /// not a non-empty string or whose value is null.
        /// </summary>
        private static void CaptureColorChannels(object comp, AlienStatueSnapshot snapshot)
        {
            if (ColorChannelsProperty == null)
            {
                return;
            }

            IDictionary dictionary = ColorChannelsProperty.GetValue(comp, null) as IDictionary;
            if (dictionary == null)
            {
                return;
            }

            foreach (DictionaryEntry entry in dictionary)
            {
                string name = entry.Key as string;
                if (name.NullOrEmpty() || entry.Value == null)
                {
                    continue;
                }

                bool hasFirst = false;
                bool hasSecond = false;
                Color first = Color.white;
                Color second = Color.white;

                TryReadTupleColor(entry.Value, "first", ref hasFirst, ref first);
                TryReadTupleColor(entry.Value, "second", ref hasSecond, ref second);

                snapshot.harColorChannels.Add(new AlienStatueColorChannelSnapshot(name, hasFirst, first, hasSecond, second));
            }
        }

        private static void RestoreColorChannels(object comp, AlienStatueSnapshot snapshot)
        {
            if (OverwriteColorChannelMethod == null || snapshot.harColorChannels == null)
            {
                return;
            }

            for (int i = 0; i < snapshot.harColorChannels.Count; i++)
            {
                AlienStatueColorChannelSnapshot channel = snapshot.harColorChannels[i];
                if (channel == null || channel.name.NullOrEmpty())
                {
                    continue;
                }

                // Maps each flag back to a nullable, so a slot that was never read is passed as
                // null.
                Color? first = channel.hasFirst ? channel.first : (Color?)null;
                Color? second = channel.hasSecond ? channel.second : (Color?)null;
                // The argument order must match the method's parameters: name, then first, then
                // second.
                OverwriteColorChannelMethod.Invoke(comp, new object[] { channel.name, first, second });
            }
        }

        /// <summary>
        /// Same unwrapping as the capture helper in the snapshot factory, but without a try block,
        /// so reflection errors reach the caller.
        /// </summary>
        private static void TryReadTupleColor(object tuple, string fieldName, ref bool hasValue, ref Color color)
        {
            FieldInfo field = tuple.GetType().GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (field == null)
            {
                return;
            }

            object value = field.GetValue(tuple);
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

        private static void InvokeNoArgs(MethodInfo method, object target)
        {
            if (method != null && target != null)
            {
                method.Invoke(target, null);
            }
        }

        /// <summary>
        /// Used for ReresolveGraphic, which takes the pawn whose graphics it rebuilds.
        /// </summary>
        private static void InvokePawnArg(MethodInfo method, object target, Pawn pawn)
        {
            if (method != null && target != null)
            {
                method.Invoke(target, new object[] { pawn });
            }
        }
    }
}
