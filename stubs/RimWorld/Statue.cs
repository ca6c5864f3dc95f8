/*
 * Stands in for RimWorld's art and statue comps. A statue keeps a likeness of its subject: its
 * name and skin colour, and a dictionary in which mods store what they need. Its figure is a
 * Human colonist built from that likeness. The two hook methods are empty and called where
 * RimWorld calls them, so that mods patch them.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;

namespace RimWorld
{
    public enum ArtGenerationContext
    {
        Outsider,
        Colony
    }

    public class CompArt : ThingComp
    {
        private TaggedString titleInt;

        public bool Active => !titleInt.ToString().NullOrEmpty();

        public TaggedString Title => titleInt;

        public void InitializeArt(ArtGenerationContext source)
        {
            titleInt = GenerateTitle(source);
        }

        public override void PostExposeData()
        {
            Scribe_Values.Look(ref titleInt, "title");
        }

        private string GenerateTitle(ArtGenerationContext context)
        {
            return context + " work " + Rand.Int.ToString("X8");
        }
    }

    public class CompStatue : CompArt
    {
        public Pawn fakePawn;

        public Dictionary<string, object> additionalSavedPawnDataForMods;

        private int descriptionSeed;

        private string subjectName;

        private Color subjectSkinColor;

        /// <summary>
        /// Makes the statue a likeness of the subject, as when a colonist sculpts it.
        /// </summary>
        public void InitFromSubject(Pawn subject, ArtGenerationContext source)
        {
            CreateSnapshotOfPawn(subject);
            descriptionSeed = Rand.Int;
            InitFakePawn();
            InitializeArt(source);
        }

        public override void PostExposeData()
        {
            base.PostExposeData();
            Scribe_Values.Look(ref descriptionSeed, "descriptionSeed");
            Scribe_Values.Look(ref subjectName, "subjectName");
            Scribe_Values.Look(ref subjectSkinColor, "subjectSkinColor");
            Scribe_Collections.Look(ref additionalSavedPawnDataForMods, "additionalSavedPawnDataForMods", LookMode.Value, LookMode.Deep);
            if (Scribe.mode == LoadSaveMode.PostLoadInit)
            {
                InitFakePawn();
            }
        }

        public override void PostDraw()
        {
            fakePawn?.Drawer.renderer.RenderPawnAt(parent.DrawColor);
        }

        private void CreateSnapshotOfPawn(Pawn p)
        {
            subjectName = p.LabelShortCap;
            subjectSkinColor = p.story.SkinColor;
            additionalSavedPawnDataForMods = new Dictionary<string, object>();
            CreateSnapshotOfPawn_HookForMods(p, additionalSavedPawnDataForMods);
        }

        private void InitFakePawn()
        {
            fakePawn = PawnGenerator.GeneratePawn(PawnKindDefOf.Colonist);
            fakePawn.name = subjectName;
            fakePawn.story.SkinColorBase = subjectSkinColor;
            InitFakePawn_HookForMods(fakePawn, additionalSavedPawnDataForMods);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CreateSnapshotOfPawn_HookForMods(Pawn p, Dictionary<string, object> dictToStoreDataIn)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitFakePawn_HookForMods(Pawn fakePawn, Dictionary<string, object> additionalSavedPawnDataForMods)
        {
        }
    }
}
