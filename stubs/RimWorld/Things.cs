/*
 * Stands in for RimWorld's defs, things and pawns: a def database that the game's part fills,
 * things whose comps are built from their def, pawns with story, apparel, health and a renderer,
 * and a map that lists its colonists, slaves and prisoners. The renderer draws nothing: it keeps
 * what it was last asked to draw.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Verse
{
    public class Def
    {
        public string defName;

        public string label;

        public TaggedString LabelCap => label.CapitalizeFirst();
    }

    public class ThingDef : Def
    {
        public RaceProperties race;

        public List<CompProperties> comps = new List<CompProperties>();
    }

    public class RaceProperties
    {
        public bool humanlike;

        public bool Humanlike => humanlike;
    }

    public class CompProperties
    {
        public Type compClass;
    }

    public class PawnKindDef : Def
    {
        public ThingDef race;
    }

    public class HediffDef : Def
    {
        public GraphicData graphicData;

        public bool HasDefinedGraphicProperties => graphicData != null;
    }

    public class GraphicData
    {
        public string texPath;
    }

    public static class DefDatabase<T> where T : Def
    {
        private static readonly List<T> defsList = new List<T>();

        public static List<T> AllDefsListForReading => defsList;

        public static void Add(T def)
        {
            defsList.Add(def);
        }

        public static T GetNamedSilentFail(string defName)
        {
            return defsList.Find(def => def.defName == defName);
        }
    }

    public class Thing : IExposable
    {
        public ThingDef def;

        public Color DrawColor { get; set; } = Color.white;

        public Map MapHeld { get; private set; }

        public bool Destroyed { get; set; }

        /// <summary>
        /// Counts the calls, since nothing here draws the thing's graphic again.
        /// </summary>
        public int colorChangedCount;

        /// <summary>
        /// This only records the map; RimWorld's SpawnSetup also takes a respawningAfterLoad flag
        /// and registers the thing with the map.
        /// </summary>
        public void SpawnSetup(Map map)
        {
            MapHeld = map;
        }

        public void Notify_ColorChanged()
        {
            colorChangedCount++;
        }

        public virtual void ExposeData()
        {
            string defName = def?.defName;
            Scribe_Values.Look(ref defName, "def");
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                def = DefDatabase<ThingDef>.GetNamedSilentFail(defName);
            }
        }
    }

    public class ThingWithComps : Thing
    {
        private List<ThingComp> comps;

        public List<ThingComp> AllComps => comps;

        public void InitializeComps()
        {
            comps = new List<ThingComp>();
            foreach (CompProperties props in def.comps)
            {
                // Each comp gets only its parent here; RimWorld also calls the comp's Initialize
                // with its CompProperties, which this stub does not.
                ThingComp comp = (ThingComp)Activator.CreateInstance(props.compClass);
                comp.parent = this;
                comps.Add(comp);
            }
        }

        public T GetComp<T>() where T : ThingComp
        {
            return comps.Find(comp => comp is T) as T;
        }

        public IEnumerable<Gizmo> GetGizmos()
        {
            foreach (ThingComp comp in comps)
            {
                foreach (Gizmo gizmo in comp.CompGetGizmosExtra())
                {
                    yield return gizmo;
                }
            }
        }

        public void Draw()
        {
            foreach (ThingComp comp in comps)
            {
                comp.PostDraw();
            }
        }

        public override void ExposeData()
        {
            base.ExposeData();
            if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                InitializeComps();
            }

            foreach (ThingComp comp in comps)
            {
                comp.PostExposeData();
            }
        }
    }

    public static class ThingMaker
    {
        public static ThingWithComps MakeThing(ThingDef def)
        {
            ThingWithComps thing = new ThingWithComps { def = def };
            thing.InitializeComps();
            return thing;
        }
    }

    public class ThingComp
    {
        public ThingWithComps parent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public virtual IEnumerable<Gizmo> CompGetGizmosExtra()
        {
            return new Gizmo[0];
        }

        public virtual void PostExposeData()
        {
        }

        public virtual void PostDraw()
        {
        }
    }

    public class Pawn : ThingWithComps
    {
        public PawnKindDef kindDef;

        public string name;

        public Pawn_StoryTracker story;

        public Pawn_ApparelTracker apparel;

        public Pawn_HealthTracker health = new Pawn_HealthTracker();

        private Pawn_DrawTracker drawer;

        public RaceProperties RaceProps => def?.race;

        public Pawn_DrawTracker Drawer => drawer ?? (drawer = new Pawn_DrawTracker(this));

        public string LabelShortCap => (name ?? def.label).CapitalizeFirst();
    }

    public static class PawnGenerator
    {
        public static Pawn GeneratePawn(PawnKindDef kindDef)
        {
            Pawn pawn = new Pawn { def = kindDef.race, kindDef = kindDef };
            pawn.InitializeComps();
            PawnComponentsUtility.AddAndRemoveDynamicComponents(pawn);
            return pawn;
        }
    }

    public static class PawnComponentsUtility
    {
        /// <summary>
        /// Gives a humanlike pawn a story and apparel, and takes them from any other pawn.
        /// </summary>
        public static void AddAndRemoveDynamicComponents(Pawn pawn)
        {
            bool humanlike = pawn.RaceProps.Humanlike;
            pawn.story = humanlike ? pawn.story ?? new Pawn_StoryTracker() : null;
            pawn.apparel = humanlike ? pawn.apparel ?? new Pawn_ApparelTracker() : null;
        }
    }

    public class Pawn_StoryTracker
    {
        private Color? skinColorBase;

        private Color? skinColorOverride;

        public Color? SkinColorBase
        {
            get => skinColorBase;
            set => skinColorBase = value;
        }

        public Color? SkinColorOverride
        {
            get => skinColorOverride;
            set => skinColorOverride = value;
        }

        public Color SkinColor => skinColorOverride ?? skinColorBase ?? Color.white;
    }

    public class Apparel : ThingWithComps
    {
        public ThingStyleDef StyleDef { get; set; }
    }

    public class ThingStyleDef : Def
    {
    }

    public class Pawn_ApparelTracker
    {
        public List<Apparel> WornApparel { get; } = new List<Apparel>();
    }

    public class Pawn_HealthTracker
    {
        public HediffSet hediffSet = new HediffSet();
    }

    public class HediffSet
    {
        public List<Hediff> hediffs = new List<Hediff>();
    }

    public class Hediff
    {
        public HediffDef def;

        public float Severity { get; set; }
    }

    public class Pawn_DrawTracker
    {
        public PawnRenderer renderer;

        public Pawn_DrawTracker(Pawn pawn)
        {
            renderer = new PawnRenderer(pawn);
        }
    }

    [Flags]
    public enum PawnRenderFlags
    {
        None = 0,
        Headgear = 1,
        Clothes = 2
    }

    public struct PawnDrawParms
    {
        public PawnRenderFlags flags;

        public Color? statueColor;
    }

    public class PawnRenderer
    {
        private readonly Pawn pawn;

        public bool graphicsDirty;

        /// <summary>
        /// What the last RenderCache call drew: its parameters, and whether it drew headgear and
        /// clothes.
        /// </summary>
        public PawnDrawParms drawnParms;

        public bool drewHeadgear;

        public bool drewClothes;

        public PawnRenderer(Pawn pawn)
        {
            this.pawn = pawn;
        }

        public void SetAllGraphicsDirty()
        {
            graphicsDirty = true;
        }

        /// <summary>
        /// Draws the pawn whole; a statue passes its material colour to tint its figure.
        /// </summary>
        public void RenderPawnAt(Color? statueColor)
        {
            RenderCache(GetDrawParms(statueColor), true, true);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private PawnDrawParms GetDrawParms(Color? statueColor)
        {
            PawnDrawParms parms = new PawnDrawParms();
            parms.flags = PawnRenderFlags.Headgear | PawnRenderFlags.Clothes;
            parms.statueColor = statueColor;
            return parms;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RenderCache(PawnDrawParms parms, bool renderHeadgear, bool renderClothes)
        {
            drawnParms = parms;
            drewHeadgear = renderHeadgear;
            drewClothes = renderClothes;
        }
    }

    public class Map
    {
        public MapPawns mapPawns = new MapPawns();
    }

    public class MapPawns
    {
        public List<Pawn> FreeColonistsSpawned { get; } = new List<Pawn>();

        public List<Pawn> SlavesOfColonySpawned { get; } = new List<Pawn>();

        public List<Pawn> PrisonersOfColonySpawned { get; } = new List<Pawn>();
    }
}
