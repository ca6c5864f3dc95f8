/*
 * Stands in for Humanoid Alien Races' comp, which the mod reads and writes only by reflection. It
 * holds the variant indices, addon variants and named colour channels of one pawn. The four
 * rebuild methods only note that they ran, in a list, since nothing here draws.
 */
using System.Collections.Generic;
using UnityEngine;
using Verse;

namespace AlienRace
{
    public class AlienPartGenerator
    {
        public class ColorPair
        {
            public Color first;

            public Color second;
        }

        public class AlienComp : ThingComp
        {
            public int bodyVariant;

            public int headVariant;

            public int headMaskVariant;

            public int bodyMaskVariant;

            public List<int> addonVariants = new List<int>();

            public readonly List<string> rebuildCalls = new List<string>();

            private readonly Dictionary<string, ColorPair> colorChannels = new Dictionary<string, ColorPair>();

            public Dictionary<string, ColorPair> ColorChannels => colorChannels;

            /// <summary>
            /// Creates the channel if needed; a null colour leaves that slot as it was.
            /// </summary>
            public void OverwriteColorChannel(string channel, Color? first = null, Color? second = null)
            {
                ColorPair pair;
                if (!colorChannels.TryGetValue(channel, out pair))
                {
                    pair = new ColorPair();
                    colorChannels[channel] = pair;
                }

                pair.first = first ?? pair.first;
                pair.second = second ?? pair.second;
            }

            public void RegenerateColorChannelLinks()
            {
                rebuildCalls.Add("RegenerateColorChannelLinks");
            }

            public void UpdateColors()
            {
                rebuildCalls.Add("UpdateColors");
            }

            public void RegenerateAddonsForced()
            {
                rebuildCalls.Add("RegenerateAddonsForced");
            }

            public void ReresolveGraphic(Pawn pawn)
            {
                rebuildCalls.Add("ReresolveGraphic " + pawn.LabelShortCap);
            }
        }
    }
}
