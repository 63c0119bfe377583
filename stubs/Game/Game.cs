/*
 * Stand-in for the game: a running game with its ticks and the mods' game components, and the
 * saving of a game to a file and its loading back through each component's ExposeData.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace Verse
{
    public class TickManager
    {
        public int TicksGame { get; set; }
    }

    public abstract class GameComponent
    {
        public virtual void ExposeData() { }
    }

    public static class Current
    {
        public static Game Game { get; set; }
    }

    public static class Find
    {
        public static TickManager TickManager => Current.Game.tickManager;
    }

    public class Game
    {
        public readonly TickManager tickManager = new TickManager();
        public readonly List<GameComponent> components;

        /// <summary>Makes every GameComponent of the loaded mods and becomes the current game.</summary>
        public Game()
        {
            components = LoadedModManager.AllTypes.Where(type => type.IsSubclassOf(typeof(GameComponent)) && !type.IsAbstract)
                .Select(type => (GameComponent)Activator.CreateInstance(type, this)).ToList();
            Current.Game = this;
        }

        public T GetComponent<T>() where T : GameComponent => components.OfType<T>().FirstOrDefault();

        public void Save(string file)
        {
            var save = new XElement("savegame", new XElement("ticksGame", tickManager.TicksGame));
            foreach (var component in components)
                save.Add(Scribe.Expose(component, new XElement("li", new XAttribute("Class", component.GetType().FullName)), true));
            save.Save(file);
        }

        /// <summary>A component the save has nothing for reads an empty node.</summary>
        public void Load(string file)
        {
            var save = XElement.Load(file);
            tickManager.TicksGame = (int)save.Element("ticksGame");
            foreach (var component in components)
                Scribe.Expose(component, save.Elements("li").FirstOrDefault(li => (string)li.Attribute("Class") == component.GetType().FullName) ?? new XElement("li"), false);
        }
    }

    /// <summary>The node a component's ExposeData writes to or reads from, and which of the two.</summary>
    internal static class Scribe
    {
        public static XElement node;
        public static bool saving;

        public static XElement Expose(GameComponent component, XElement into, bool save)
        {
            node = into;
            saving = save;
            component.ExposeData();
            return into;
        }
    }

    public enum LookMode
    {
        Value
    }

    public static class Scribe_Collections
    {
        /// <summary>Saving writes the pairs; loading reads them, and null where the save lacks them.</summary>
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode)
        {
            if (Scribe.saving)
            {
                if (dict != null)
                    Scribe.node.Add(new XElement(label, dict.Select(pair => new XElement("li", new XElement("key", pair.Key), new XElement("value", pair.Value)))));
                return;
            }
            dict = Scribe.node.Element(label)?.Elements("li").ToDictionary(li => Parse<K>(li.Element("key")), li => Parse<V>(li.Element("value")));
        }

        private static T Parse<T>(XElement element) => (T)Convert.ChangeType(element.Value, typeof(T), CultureInfo.InvariantCulture);
    }
}
