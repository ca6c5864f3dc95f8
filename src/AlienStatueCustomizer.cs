/*
 * Adds a command to active statues that lets the player pick a new subject from the humanlike free
 * colonists, slaves and prisoners spawned on the statue's map. ExtraGizmos passes the existing
 * gizmos through and then appends the command, which is disabled when there are no candidates.
 * Clicking it builds a float menu from a fresh candidate list. Choosing a pawn re-snapshots the
 * statue through private CompStatue and CompArt members reached by reflection, picks a new
 * description seed, reinitialises the fake pawn, regenerates the title and refreshes the parent's
 * colour.
 */
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RimWorld;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueCustomizer
    {
        private static readonly MethodInfo CreateSnapshotOfPawnMethod = AccessTools.Method(typeof(CompStatue), "CreateSnapshotOfPawn");
        private static readonly MethodInfo InitFakePawnMethod = AccessTools.Method(typeof(CompStatue), "InitFakePawn");
        private static readonly MethodInfo GenerateTitleMethod = AccessTools.Method(typeof(CompArt), "GenerateTitle");
        private static readonly FieldInfo TitleField = AccessTools.Field(typeof(CompArt), "titleInt");
        private static readonly FieldInfo DescriptionSeedField = AccessTools.Field(typeof(CompStatue), "descriptionSeed");

        public static IEnumerable<Gizmo> ExtraGizmos(IEnumerable<Gizmo> original, ThingComp comp)
        {
            // A null original is treated as empty, and every existing gizmo is yielded before the
            // new command.
            if (original != null)
            {
                foreach (Gizmo gizmo in original)
                {
                    yield return gizmo;
                }
            }

            // Every ThingComp's gizmos pass through here, so comps that are not statues, have no
            // parent or are inactive get only their original gizmos.
            CompStatue statue = comp as CompStatue;
            if (statue?.parent == null || !statue.Active)
            {
                yield break;
            }

            Command_Action command = new Command_Action
            {
                defaultLabel = "AlienStatueSupport_CustomizeStatue".Translate(),
                defaultDesc = "AlienStatueSupport_CustomizeStatueDesc".Translate(),
                icon = TexButton.Rename,
                action = delegate { OpenSubjectMenu(statue); }
            };

            // The candidate list is rebuilt each time gizmos are requested, and the disabled
            // command shows the reason as its tooltip.
            if (GetCandidatePawns(statue.parent).Count == 0)
            {
                command.Disable("AlienStatueSupport_NoSubjects".Translate());
            }

            yield return command;
        }

        private static void OpenSubjectMenu(CompStatue statue)
        {
            // The list is queried again at click time, so the menu reflects the map at that
            // moment. An empty result posts a reject message instead of opening an empty menu.
            List<Pawn> subjects = GetCandidatePawns(statue.parent);
            if (subjects.Count == 0)
            {
                Messages.Message("AlienStatueSupport_NoSubjects".Translate(), statue.parent, MessageTypeDefOf.RejectInput, false);
                return;
            }

            List<FloatMenuOption> options = new List<FloatMenuOption>();
            for (int i = 0; i < subjects.Count; i++)
            {
                // Copying into a loop-local variable gives each delegate its own pawn.
                Pawn pawn = subjects[i];
                options.Add(new FloatMenuOption(
                    SubjectLabel(pawn),
                    delegate { ApplySubject(statue, pawn); },
                    pawn,
                    Color.white));
            }

            Find.WindowStack.Add(new FloatMenu(options, "AlienStatueSupport_SelectSubject".Translate()));
        }

        private static List<Pawn> GetCandidatePawns(Thing parent)
        {
            List<Pawn> result = new List<Pawn>();
            // MapHeld also resolves a map for a statue held inside another thing. With no map, the
            // list comes back empty.
            Map map = parent?.MapHeld;
            if (map == null || map.mapPawns == null)
            {
                return result;
            }

            // The three lists are merged. AddPawns drops pawns already added, and the later sort
            // makes the merge order irrelevant.
            AddPawns(result, map.mapPawns.FreeColonistsSpawned);
            AddPawns(result, map.mapPawns.SlavesOfColonySpawned);
            AddPawns(result, map.mapPawns.PrisonersOfColonySpawned);

            // Sorts by short name, case-insensitively in the current culture, so "bob" comes
            // before "Carl".
            result.Sort(delegate(Pawn a, Pawn b)
            {
                return string.Compare(a.LabelShortCap, b.LabelShortCap, System.StringComparison.CurrentCultureIgnoreCase);
            });
            return result;
        }

        private static void AddPawns(List<Pawn> result, List<Pawn> pawns)
        {
            if (pawns == null)
            {
                return;
            }

            for (int i = 0; i < pawns.Count; i++)
            {
                Pawn pawn = pawns[i];
                // Skips invalid pawns and pawns already taken from an earlier list, so each pawn
                // appears once.
                if (!IsValidSubject(pawn) || result.Contains(pawn))
                {
                    continue;
                }
                result.Add(pawn);
            }
        }

        private static bool IsValidSubject(Pawn pawn)
        {
            // Requiring a humanlike race keeps animals and other non-humanlike pawns out of the
            // menu.
            return pawn != null && !pawn.Destroyed && pawn.RaceProps != null && pawn.RaceProps.Humanlike;
        }

        private static string SubjectLabel(Pawn pawn)
        {
            // Produces labels such as "Ava (Human)". When the race has no label, only the name is
            // shown.
            string raceLabel = pawn.def != null ? pawn.def.LabelCap.ToString() : "";
            if (raceLabel.NullOrEmpty())
            {
                return pawn.LabelShortCap;
            }
            return pawn.LabelShortCap + " (" + raceLabel + ")";
        }

        private static void ApplySubject(CompStatue statue, Pawn subject)
        {
            if (statue == null || subject == null)
            {
                return;
            }

            try
            {
                // The steps run in this order: snapshot the subject, reseed the description, run
                // InitFakePawn, rebuild the title, then notify the parent so it redraws with the
                // new likeness.
                CreateSnapshotOfPawnMethod.Invoke(statue, new object[] { subject });
                DescriptionSeedField.SetValue(statue, Rand.Int);
                InitFakePawnMethod.Invoke(statue, null);
                RegenerateTitle(statue);
                statue.parent.Notify_ColorChanged();
                Messages.Message("AlienStatueSupport_SubjectChanged".Translate(subject.LabelShortCap), statue.parent, MessageTypeDefOf.PositiveEvent, false);
            }
            catch (System.Exception e)
            {
                // Any exception thrown by these steps is logged and shown as a reject message.
                // Steps that completed before the failure are not rolled back.
                AlienStatueLog.Warning("Failed to customize statue subject: " + e);
                Messages.Message("AlienStatueSupport_SubjectChangeFailed".Translate(), statue.parent, MessageTypeDefOf.RejectInput, false);
            }
        }

        private static void RegenerateTitle(CompStatue statue)
        {
            // If either reflection lookup failed, the current title is left unchanged.
            if (GenerateTitleMethod == null || TitleField == null)
            {
                return;
            }

            // The `as` cast turns a non-string result into null. A null or empty title leaves the
            // stored title untouched, and a usable one is wrapped as a TaggedString to match the
            // field's type.
            string title = GenerateTitleMethod.Invoke(statue, new object[] { ArtGenerationContext.Colony }) as string;
            if (!title.NullOrEmpty())
            {
                TitleField.SetValue(statue, (TaggedString)title);
            }
        }
    }
}
