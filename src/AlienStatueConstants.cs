/*
 * Defines the dictionary key that stores and finds statue snapshots.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueConstants
    {
        public const string SnapshotKey = "codex.alienstatuesupport.snapshot";
    }
}
