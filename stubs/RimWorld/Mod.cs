/*
 * Stands in for RimWorld's mod loading: a mod's folder, its Mod class with settings read from and
 * written to a file in the config folder, the keyed translations read from the mod's
 * Languages/English/Keyed folder, the settings listing, the log and the random numbers. The config
 * folder is the RIMWORLD_CONFIG_DIR environment variable, else RimWorld/Config in the user's local
 * application data.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public class ModContentPack
    {
        public readonly string RootDir;

        /// <summary>
        /// Loading a mod's folder also loads its English keyed strings.
        /// </summary>
        public ModContentPack(string rootDir)
        {
            RootDir = Path.GetFullPath(rootDir);
            Translator.LoadKeyedFolder(Path.Combine(RootDir, "Languages", "English", "Keyed"));
        }

        public string FolderName => Path.GetFileName(RootDir.TrimEnd(Path.DirectorySeparatorChar));
    }

    public abstract class ModSettings : IExposable
    {
        public virtual void ExposeData()
        {
        }
    }

    public abstract class Mod
    {
        private readonly ModContentPack intContent;

        private ModSettings modSettings;

        public Mod(ModContentPack content)
        {
            intContent = content;
        }

        public ModContentPack Content => intContent;

        public T GetSettings<T>() where T : ModSettings, new()
        {
            if (modSettings == null)
            {
                modSettings = LoadedModManager.ReadModSettings<T>(intContent.FolderName, GetType().Name);
            }

            return (T)modSettings;
        }

        public virtual void WriteSettings()
        {
            if (modSettings != null)
            {
                LoadedModManager.WriteModSettings(intContent.FolderName, GetType().Name, modSettings);
            }
        }

        public virtual string SettingsCategory()
        {
            return "";
        }

        public virtual void DoSettingsWindowContents(Rect inRect)
        {
        }
    }

    public static class LoadedModManager
    {
        public static string GetSettingsFilename(string modIdentifier, string modHandleName)
        {
            string folder = Environment.GetEnvironmentVariable("RIMWORLD_CONFIG_DIR");
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RimWorld", "Config");
            }

            return Path.Combine(folder, "Mod_" + modIdentifier + "_" + modHandleName + ".xml");
        }

        public static T ReadModSettings<T>(string modIdentifier, string modHandleName) where T : ModSettings, new()
        {
            string path = GetSettingsFilename(modIdentifier, modHandleName);
            return File.Exists(path) ? Scribe.LoadFromFile<T>(path) : new T();
        }

        public static void WriteModSettings(string modIdentifier, string modHandleName, ModSettings settings)
        {
            Scribe.SaveToFile(settings, GetSettingsFilename(modIdentifier, modHandleName));
        }
    }

    /// <summary>
    /// Text that RimWorld may tag for colouring; here it is plain text.
    /// </summary>
    public struct TaggedString
    {
        private readonly string rawText;

        public TaggedString(string rawText)
        {
            this.rawText = rawText;
        }

        public static implicit operator string(TaggedString taggedString)
        {
            return taggedString.rawText;
        }

        public static implicit operator TaggedString(string text)
        {
            return new TaggedString(text);
        }

        public override string ToString()
        {
            return rawText ?? "";
        }
    }

    public static class Translator
    {
        private static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        internal static void LoadKeyedFolder(string folder)
        {
            if (!Directory.Exists(folder))
            {
                return;
            }

            foreach (string file in Directory.GetFiles(folder, "*.xml"))
            {
                foreach (XElement element in XElement.Load(file).Elements())
                {
                    keyed[element.Name.LocalName] = element.Value;
                }
            }
        }

        /// <summary>
        /// A key that no loaded mod defines comes back as itself; arguments fill {0}, {1} and on.
        /// </summary>
        public static TaggedString Translate(this string key, params object[] args)
        {
            string text;
            if (!keyed.TryGetValue(key, out text))
            {
                return key;
            }

            return string.Format(CultureInfo.InvariantCulture, text, args);
        }
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str)
        {
            return string.IsNullOrEmpty(str);
        }

        public static string CapitalizeFirst(this string str)
        {
            return str.NullOrEmpty() ? str : char.ToUpperInvariant(str[0]) + str.Substring(1);
        }
    }

    /// <summary>
    /// Lays out a settings panel. It keeps the lines the last panel showed, as a player reads them,
    /// and a click that a player makes on a checkbox's label during the next draw.
    /// </summary>
    public class Listing_Standard
    {
        public static readonly List<string> shownLines = new List<string>();

        public static string clickedLabel;

        public void Begin(Rect rect)
        {
            shownLines.Clear();
        }

        public void End()
        {
        }

        public void Label(string label)
        {
            shownLines.Add(label);
        }

        public void Gap(float gapHeight = 12f)
        {
            shownLines.Add("");
        }

        public void CheckboxLabeled(string label, ref bool checkOn)
        {
            if (label == clickedLabel)
            {
                checkOn = !checkOn;
                clickedLabel = null;
            }

            shownLines.Add((checkOn ? "[x] " : "[ ] ") + label);
        }
    }

    /// <summary>
    /// Prints each line and keeps it, warnings marked as such.
    /// </summary>
    public static class Log
    {
        public static readonly List<string> lines = new List<string>();

        public static void Message(string text)
        {
            Write(text);
        }

        public static void Warning(string text)
        {
            Write("Warning: " + text);
        }

        private static void Write(string line)
        {
            lines.Add(line);
            Console.WriteLine(line);
        }
    }

    public static class Rand
    {
        private static readonly System.Random random = new System.Random();

        public static int Int => random.Next(int.MinValue, int.MaxValue);
    }
}
