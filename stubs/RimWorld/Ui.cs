/*
 * Stands in for RimWorld's commands, float menus, window stack and messages. Nothing is shown:
 * each keeps what it is given, so the game's part can read and click it.
 */
using System;
using System.Collections.Generic;
using RimWorld.Planet;
using UnityEngine;
using Verse;

namespace Verse
{
    public abstract class Gizmo
    {
        public bool Disabled;

        public string disabledReason;

        public void Disable(string reason = null)
        {
            Disabled = true;
            disabledReason = reason;
        }
    }

    public abstract class Command : Gizmo
    {
        public string defaultLabel;

        public string defaultDesc;

        public Texture2D icon;
    }

    public class Command_Action : Command
    {
        public Action action;
    }

    public class FloatMenuOption
    {
        public string Label;

        public Action action;

        /// <summary>
        /// iconThing and iconColor are ignored here, so options carry no icon; RimWorld's
        /// FloatMenuOption draws the given thing as the option's icon.
        /// </summary>
        public FloatMenuOption(string label, Action action, Thing iconThing, Color iconColor)
        {
            Label = label;
            this.action = action;
        }
    }

    public abstract class Window
    {
    }

    public class FloatMenu : Window
    {
        public readonly List<FloatMenuOption> options;

        public readonly string title;

        public FloatMenu(List<FloatMenuOption> options, string title)
        {
            this.options = options;
            this.title = title;
        }
    }

    public class WindowStack
    {
        public readonly List<Window> Windows = new List<Window>();

        public void Add(Window window)
        {
            Windows.Add(window);
        }
    }

    public static class Find
    {
        public static WindowStack WindowStack { get; } = new WindowStack();
    }

    public class MessageTypeDef : Def
    {
    }

    /// <summary>
    /// Keeps each message as its type's defName, a colon and the text.
    /// </summary>
    public static class Messages
    {
        public static readonly List<string> received = new List<string>();

        /// <summary>
        /// lookTargets and historical are ignored here, so the message neither points anywhere nor
        /// goes to the message history as it does in RimWorld.
        /// </summary>
        public static void Message(string text, GlobalTargetInfo lookTargets, MessageTypeDef def, bool historical = true)
        {
            received.Add(def.defName + ": " + text);
        }
    }
}

namespace RimWorld.Planet
{
    /// <summary>
    /// What a message points the player at.
    /// </summary>
    public struct GlobalTargetInfo
    {
        public Thing Thing;

        public static implicit operator GlobalTargetInfo(Thing thing)
        {
            return new GlobalTargetInfo { Thing = thing };
        }
    }
}

namespace RimWorld
{
    public static class MessageTypeDefOf
    {
        public static readonly MessageTypeDef RejectInput = new MessageTypeDef { defName = "RejectInput" };

        public static readonly MessageTypeDef PositiveEvent = new MessageTypeDef { defName = "PositiveEvent" };
    }

    public static class TexButton
    {
        public static readonly Texture2D Rename = new Texture2D();
    }

    public static class ThingDefOf
    {
        public static ThingDef Human => DefDatabase<ThingDef>.GetNamedSilentFail("Human");
    }

    public static class PawnKindDefOf
    {
        public static PawnKindDef Colonist => DefDatabase<PawnKindDef>.GetNamedSilentFail("Colonist");
    }
}
