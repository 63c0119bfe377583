/*
 * Stand-in for the game: the host's loading of mods, in the game's order. Each folder's About, then
 * its assemblies, then every Mod class, then the Defs by reflection, then the Keyed text, and last
 * the [StaticConstructorOnStartup] classes. Also the log, the translated text and the settings page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartup : Attribute { }

    public static class Log
    {
        public static void Message(string text) => Console.WriteLine(text);

        public static void Warning(string text) => Console.WriteLine("Warning: " + text);
    }

    public static class Translator
    {
        public static readonly Dictionary<string, string> keyed = new Dictionary<string, string>();

        /// <summary>The key itself stands where no mod has text for it.</summary>
        public static string Translate(this string key) => keyed.TryGetValue(key, out var text) ? text : key;

        public static string Translate(this string key, object arg) => key.Translate().Replace("{0}", arg.ToString());
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string str) => string.IsNullOrEmpty(str);

        public static string CapitalizeFirst(this string str) => str.NullOrEmpty() ? str : char.ToUpper(str[0]) + str.Substring(1);
    }

    public class ModContentPack
    {
        public readonly string RootDir;
        public readonly string PackageId;
        public readonly List<Assembly> assemblies = new List<Assembly>();

        public ModContentPack(string rootDir, string packageId)
        {
            RootDir = rootDir;
            PackageId = packageId;
        }
    }

    public abstract class Mod
    {
        public readonly ModContentPack Content;

        protected Mod(ModContentPack content)
        {
            Content = content;
        }

        public virtual void DoSettingsWindowContents(Rect inRect) { }

        public virtual string SettingsCategory() => "";
    }

    /// <summary>
    /// Lays out a settings page; with no screen here, each label is printed as a line.
    /// </summary>
    public class Listing_Standard
    {
        public void Begin(Rect rect) { }

        public void Label(string label) => Console.WriteLine(label);

        public void GapLine() => Console.WriteLine();

        public void Gap(float gapHeight = 12f) { }

        public void End() { }
    }

    public static class LoadedModManager
    {
        public static readonly List<ModContentPack> RunningMods = new List<ModContentPack>();
        public static readonly List<Mod> ModHandles = new List<Mod>();

        public static IEnumerable<Type> AllTypes =>
            RunningMods.SelectMany(pack => pack.assemblies).Prepend(typeof(Def).Assembly).SelectMany(assembly => assembly.GetTypes());

        public static void LoadMods(params string[] folders)
        {
            var packs = folders.Select(folder => new ModContentPack(folder,
                (string)XElement.Load(Path.Combine(folder, "About", "About.xml")).Element("packageId"))).ToList();
            RunningMods.AddRange(packs);
            foreach (var pack in packs)
                foreach (var file in Files(pack, "Assemblies", "*.dll"))
                    pack.assemblies.Add(Assembly.LoadFrom(file));
            foreach (var pack in packs)
                foreach (var type in pack.assemblies.SelectMany(assembly => assembly.GetTypes()).Where(type => type.IsSubclassOf(typeof(Mod))))
                    ModHandles.Add((Mod)Activator.CreateInstance(type, pack));
            var defTypes = AllTypes.Where(type => type.IsSubclassOf(typeof(Def))).ToList();
            foreach (var pack in packs)
                foreach (var element in Files(pack, "Defs", "*.xml").SelectMany(file => XElement.Load(file).Elements()))
                {
                    // The element's name picks the Def class; one the game does not know is skipped.
                    var defType = defTypes.FirstOrDefault(type => type.Name == element.Name.LocalName);
                    if (defType != null)
                        typeof(DefDatabase<>).MakeGenericType(defType).GetMethod("Add").Invoke(null, new[] { Fill(Activator.CreateInstance(defType), element) });
                }
            foreach (var pack in packs)
                foreach (var element in Files(pack, Path.Combine("Languages", "English", "Keyed"), "*.xml").SelectMany(file => XElement.Load(file).Elements()))
                    Translator.keyed[element.Name.LocalName] = element.Value;
            foreach (var type in packs.SelectMany(pack => pack.assemblies).SelectMany(assembly => assembly.GetTypes()))
                if (type.IsDefined(typeof(StaticConstructorOnStartup), false))
                    RuntimeHelpers.RunClassConstructor(type.TypeHandle);
        }

        private static IEnumerable<string> Files(ModContentPack pack, string folder, string pattern)
        {
            var path = Path.Combine(pack.RootDir, folder);
            return Directory.Exists(path) ? Directory.GetFiles(path, pattern, SearchOption.AllDirectories).OrderBy(file => file) : Enumerable.Empty<string>();
        }

        /// <summary>
        /// Sets each field named by a child element: text and numbers as they are, a Type by its full
        /// name, any other class as a nested object. Elements with no field are skipped.
        /// </summary>
        private static object Fill(object obj, XElement element)
        {
            foreach (var child in element.Elements())
            {
                var field = obj.GetType().GetField(child.Name.LocalName);
                if (field == null) continue;
                var type = field.FieldType;
                field.SetValue(obj, type == typeof(Type) ? AllTypes.First(t => t.FullName == child.Value)
                    : type == typeof(string) || type.IsPrimitive ? Convert.ChangeType(child.Value, type, CultureInfo.InvariantCulture)
                    : Fill(Activator.CreateInstance(type), child));
            }
            return obj;
        }
    }
}

namespace UnityEngine
{
    public struct Rect { }
}
