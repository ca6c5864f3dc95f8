/*
 * Defines the dictionary key that stores and finds statue snapshots.
 */
namespace AlienStatueSupport
{
    public static class AlienStatueConstants
    {
        public const string SnapshotKey = "codex.alienstatuesupport.snapshot";
    }
}
