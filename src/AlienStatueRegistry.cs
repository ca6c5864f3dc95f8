/*
 * Keeps a static map from each display pawn to the snapshot applied to it; registering a pawn
 * again replaces its snapshot, and IsTracked reports whether a pawn has been registered.
 */
using System.Collections.Generic;
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueRegistry
    {
        private static readonly Dictionary<Pawn, AlienStatueSnapshot> SnapshotsByFakePawn = new Dictionary<Pawn, AlienStatueSnapshot>();

        public static void Register(Pawn pawn, AlienStatueSnapshot snapshot)
        {
            if (pawn != null && snapshot != null)
            {
                SnapshotsByFakePawn[pawn] = snapshot;
            }
        }

        public static bool IsTracked(Pawn pawn)
        {
            return pawn != null && SnapshotsByFakePawn.ContainsKey(pawn);
        }
    }
}
