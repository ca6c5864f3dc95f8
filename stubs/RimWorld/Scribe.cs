/*
 * Stands in for RimWorld's saving and loading. Objects expose their values through Look calls;
 * while saving those calls write XML elements under the current node, while loading they read
 * them back. Every object saved whole carries its class in a Class attribute, so it loads back as
 * the same type. After loading, each loaded object runs ExposeData once more in PostLoadInit
 * mode, innermost first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    public interface IExposable
    {
        void ExposeData();
    }

    /// <summary>
    /// RimWorld's LoadSaveMode also has ResolvingCrossRefs between LoadingVars and PostLoadInit;
    /// this stub has no such mode, so ExposeData never runs for cross-references here.
    /// </summary>
    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars,
        PostLoadInit
    }

    /// <summary>
    /// RimWorld's LookMode also has Reference, Def and target modes, among others; this stub knows
    /// only Value and Deep, and anything not Deep is saved as plain text.
    /// </summary>
    public enum LookMode
    {
        Undefined,
        Value,
        Deep
    }

    public static class Scribe
    {
        public static LoadSaveMode mode = LoadSaveMode.Inactive;

        /// <summary>
        /// The element that the Look calls of the object being exposed write to or read from.
        /// </summary>
        internal static XElement curParent;

        private static readonly List<IExposable> loadedObjects = new List<IExposable>();

        public static void SaveToFile(IExposable obj, string filePath)
        {
            XElement root = new XElement("saved");
            mode = LoadSaveMode.Saving;
            try
            {
                WriteDeep(root, obj);
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
            }

            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath)));
            root.Save(filePath);
        }

        public static T LoadFromFile<T>(string filePath) where T : IExposable
        {
            XElement root = XElement.Load(filePath);
            loadedObjects.Clear();
            try
            {
                mode = LoadSaveMode.LoadingVars;
                T obj = (T)ReadDeep(root, typeof(T));
                mode = LoadSaveMode.PostLoadInit;
                for (int i = loadedObjects.Count - 1; i >= 0; i--)
                {
                    loadedObjects[i].ExposeData();
                }

                return obj;
            }
            finally
            {
                mode = LoadSaveMode.Inactive;
                loadedObjects.Clear();
            }
        }

        internal static XElement WriteItem(string name, object item, LookMode lookMode)
        {
            XElement node = new XElement(name);
            if (lookMode == LookMode.Deep)
            {
                WriteDeep(node, (IExposable)item);
            }
            else
            {
                node.Value = Format(item);
            }

            return node;
        }

        internal static object ReadItem(XElement node, LookMode lookMode, Type type)
        {
            return lookMode == LookMode.Deep ? ReadDeep(node, type) : Parse(node.Value, type);
        }

        private static void WriteDeep(XElement node, IExposable obj)
        {
            // This stub writes Class with the full type name on every deep-saved object; RimWorld
            // writes Class only when the object's type differs from the declared one, and drops
            // its own namespaces from the name.
            node.SetAttributeValue("Class", obj.GetType().FullName);
            Expose(node, obj);
        }

        private static IExposable ReadDeep(XElement node, Type declaredType)
        {
            string className = (string)node.Attribute("Class");
            Type type = className == null ? declaredType : AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(className)).First(t => t != null);
            IExposable obj = (IExposable)Activator.CreateInstance(type);
            loadedObjects.Add(obj);
            Expose(node, obj);
            return obj;
        }

        private static void Expose(XElement node, IExposable obj)
        {
            XElement parent = curParent;
            curParent = node;
            try
            {
                obj.ExposeData();
            }
            finally
            {
                curParent = parent;
            }
        }

        private static string Format(object value)
        {
            if (value is float number)
            {
                return number.ToString("R", CultureInfo.InvariantCulture);
            }

            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        private static object Parse(string text, Type type)
        {
            if (type == typeof(Color))
            {
                float[] parts = text.Substring(5).TrimEnd(')').Split(',').Select(p => float.Parse(p, CultureInfo.InvariantCulture)).ToArray();
                return new Color(parts[0], parts[1], parts[2], parts[3]);
            }

            if (type == typeof(TaggedString))
            {
                return new TaggedString(text);
            }

            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }
    }

    public static class Scribe_Values
    {
        /// <summary>
        /// A value equal to its default is not written, and a value missing on load takes the
        /// default.
        /// </summary>
        public static void Look<T>(ref T value, string label, T defaultValue = default(T))
        {
            if (Scribe.mode == LoadSaveMode.Saving && !Equals(value, defaultValue))
            {
                Scribe.curParent.Add(Scribe.WriteItem(label, value, LookMode.Value));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                value = node == null ? defaultValue : (T)Scribe.ReadItem(node, LookMode.Value, typeof(T));
            }
        }
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// A null list is not written, and a list missing on load comes back null.
        /// </summary>
        public static void Look<T>(ref List<T> list, string label, LookMode lookMode = LookMode.Undefined)
        {
            if (Scribe.mode == LoadSaveMode.Saving && list != null)
            {
                Scribe.curParent.Add(new XElement(label, list.Select(item => Scribe.WriteItem("li", item, lookMode))));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                list = node?.Elements("li").Select(li => (T)Scribe.ReadItem(li, lookMode, typeof(T))).ToList();
            }
        }

        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.mode == LoadSaveMode.Saving && dict != null)
            {
                Scribe.curParent.Add(new XElement(label, dict.Select(pair => new XElement("li", Scribe.WriteItem("key", pair.Key, keyLookMode), Scribe.WriteItem("value", pair.Value, valueLookMode)))));
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                XElement node = Scribe.curParent.Element(label);
                dict = node?.Elements("li").ToDictionary(li => (K)Scribe.ReadItem(li.Element("key"), keyLookMode, typeof(K)), li => (V)Scribe.ReadItem(li.Element("value"), valueLookMode, typeof(V)));
            }
        }
    }
}
