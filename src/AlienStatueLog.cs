/*
 * Writes prefixed log lines: debug messages only once settings exist and debug logging is on,
 * warnings always.
 */
using Verse;

namespace AlienStatueSupport
{
    public static class AlienStatueLog
    {
        public static void Debug(string message)
        {
            if (AlienStatueSupportMod.Settings != null && AlienStatueSupportMod.Settings.debugLogging)
            {
                Log.Message("[Alien Statue Support] " + message);
            }
        }

        public static void Warning(string message)
        {
            Log.Warning("[Alien Statue Support] " + message);
        }
    }
}
