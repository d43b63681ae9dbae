// Stand-in for the Jotunn modding library: managers that keep what a plug-in registers and hand it to the game.
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Logging;
using Jotunn.Entities;
using UnityEngine;
using UnityEngine.UI;

namespace Jotunn
{
    internal static class Log
    {
        private static readonly ManualLogSource Source = BepInEx.Logging.Logger.CreateLogSource("Jotunn");
        public static void Warning(string s) => Source.LogWarning(s);
    }
}

namespace Jotunn.Managers
{
    public class CommandManager
    {
        public static CommandManager Instance { get; } = new CommandManager();
        public List<ConsoleCommand> CustomCommands { get; } = new List<ConsoleCommand>();

        /// <summary>Hands the command to the game console; the console passes the command name as args[0].</summary>
        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            if (CustomCommands.Any(c => c.Name == cmd.Name)) { Log.Warning($"Console command {cmd.Name} already exists"); return; }
            CustomCommands.Add(cmd);
            global::Console.AddCommand(cmd.Name, cmd.Help, args => cmd.Run(args.Skip(1).ToArray()));
        }
    }

    public class PrefabManager
    {
        public static PrefabManager Instance { get; } = new PrefabManager();
        /// <summary>Raised when the game's prefabs are loaded.</summary>
        public static event Action OnVanillaPrefabsAvailable;

        private static GameObject _container;
        /// <summary>Inactive holder of the clones, so they never wake or update as prefabs.</summary>
        private static Transform Container
        {
            get
            {
                if (_container == null) { _container = new GameObject("PrefabContainer"); _container.SetActive(false); }
                return _container.transform;
            }
        }

        /// <summary>For the host, after the game loaded its prefabs: re-registers what the managers hold, then raises the event.</summary>
        public static void FireVanillaPrefabsAvailable()
        {
            ItemManager.Instance.RegisterAll();
            PieceManager.Instance.RegisterAll();
            OnVanillaPrefabsAvailable?.Invoke();
        }

        public GameObject CreateClonedPrefab(string name, string baseName)
        {
            GameObject source = Cache.GetPrefab<GameObject>(baseName);
            if (source == null) { Log.Warning($"Could not find base prefab {baseName} to clone {name}"); return null; }
            GameObject clone = UnityEngine.Object.Instantiate(source, Container);
            clone.name = name;
            return clone;
        }

        /// <summary>Adds the prefab to ZNetScene (list, name and hash lookups), once.</summary>
        internal static void RegisterToZNetScene(GameObject prefab)
        {
            ZNetScene scene = ZNetScene.instance;
            if (scene == null || scene.m_prefabs.Contains(prefab)) return;
            scene.m_prefabs.Add(prefab);
            scene.m_namedPrefabs[prefab.name.GetStableHashCode()] = prefab;
        }

        public static class Cache
        {
            /// <summary>A loaded game prefab (ZNetScene, ObjectDB or a custom clone) by name, as T.</summary>
            public static T GetPrefab<T>(string name) where T : UnityEngine.Object
            {
                // In this stub, lookup covers only ZNetScene, ObjectDB and the items and pieces
                // these managers hold. Jotunn's own cache searches all loaded objects of the asked
                // type, so assets that are not prefabs (sprites, materials, status effects) return
                // null here but would be found by Jotunn.
                if (string.IsNullOrEmpty(name)) return null;
                GameObject go = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(name) : null;
                if (go == null && ObjectDB.instance != null) go = ObjectDB.instance.GetItemPrefab(name);
                if (go == null) go = ItemManager.Instance.GetItem(name)?.ItemPrefab ?? PieceManager.Instance.GetPiece(name)?.PiecePrefab;
                if (go == null) return null;
                if (go is T t) return t;
                return typeof(Component).IsAssignableFrom(typeof(T)) ? go.GetComponent(typeof(T)) as T : null;
            }
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; } = new ItemManager();
        public List<CustomItem> Items { get; } = new List<CustomItem>();
        public List<CustomStatusEffect> StatusEffects { get; } = new List<CustomStatusEffect>();

        /// <summary>Registers the item into ObjectDB.m_items and ZNetScene (now, and again on each prefab load).</summary>
        public bool AddItem(CustomItem item)
        {
            if (item == null || !item.IsValid()) { Log.Warning($"Custom item {item} is not valid"); return false; }
            if (GetItem(item.ItemPrefab.name) != null) { Log.Warning($"Custom item {item} already added"); return false; }
            Items.Add(item);
            Register(item);
            return true;
        }

        public CustomItem GetItem(string name) => Items.FirstOrDefault(i => i.ItemPrefab.name == name);

        public bool AddStatusEffect(CustomStatusEffect se)
        {
            if (se == null || !se.IsValid()) { Log.Warning($"Custom status effect {se} is not valid"); return false; }
            if (StatusEffects.Any(s => s.StatusEffect.name == se.StatusEffect.name)) { Log.Warning($"Custom status effect {se} already added"); return false; }
            StatusEffects.Add(se);
            Register(se);
            return true;
        }

        internal void RegisterAll()
        {
            foreach (CustomStatusEffect se in StatusEffects) Register(se);
            foreach (CustomItem item in Items) Register(item);
        }

        private static void Register(CustomStatusEffect se)
        {
            ObjectDB db = ObjectDB.instance;
            if (db != null && !db.m_StatusEffects.Contains(se.StatusEffect)) db.m_StatusEffects.Add(se.StatusEffect);
        }

        private static void Register(CustomItem item)
        {
            ObjectDB db = ObjectDB.instance;
            if (db != null && !db.m_items.Contains(item.ItemPrefab))
            {
                db.m_items.Add(item.ItemPrefab);
                db.m_itemByHash[item.ItemPrefab.name.GetStableHashCode()] = item.ItemPrefab;
            }
            PrefabManager.RegisterToZNetScene(item.ItemPrefab);
        }
    }

    public class PieceManager
    {
        public static PieceManager Instance { get; } = new PieceManager();
        public List<CustomPiece> Pieces { get; } = new List<CustomPiece>();

        /// <summary>Registers the piece into ZNetScene (now, and again on each prefab load).</summary>
        public bool AddPiece(CustomPiece piece)
        {
            if (piece == null || !piece.IsValid()) { Log.Warning($"Custom piece {piece} is not valid"); return false; }
            if (GetPiece(piece.PiecePrefab.name) != null) { Log.Warning($"Custom piece {piece} already added"); return false; }
            Pieces.Add(piece);
            PrefabManager.RegisterToZNetScene(piece.PiecePrefab);
            return true;
        }

        public CustomPiece GetPiece(string name) => Pieces.FirstOrDefault(p => p.PiecePrefab.name == name);

        internal void RegisterAll() { foreach (CustomPiece p in Pieces) PrefabManager.RegisterToZNetScene(p.PiecePrefab); }
    }

    public class GUIManager
    {
        public static GUIManager Instance { get; } = new GUIManager();
        public Font AveriaSerif { get; } = new Font("AveriaSerifLibre-Regular");
        public Font AveriaSerifBold { get; } = new Font("AveriaSerifLibre-Bold");

        private static GameObject _front;
        /// <summary>The canvas root for custom HUD elements (made when first asked for, or again after it was destroyed).</summary>
        public static GameObject CustomGUIFront
        {
            get
            {
                if (_front == null) _front = new GameObject("CustomGUIFront", typeof(RectTransform), typeof(Canvas));
                return _front;
            }
        }

        /// <summary>A wood-textured panel: RectTransform + Image under parent, anchored and sized as asked.</summary>
        public GameObject CreateWoodpanel(Transform parent, Vector2 anchorMin, Vector2 anchorMax, Vector2 position, float width = 0f, float height = 0f, bool draggable = true)
        {
            // The draggable argument is ignored in this stub: the panel is a plain Image with no
            // wood sprite and no drag handling. Jotunn's CreateWoodpanel applies the game's wood
            // panel sprite and, when draggable is true, lets the player move the panel with the
            // mouse.
            var panel = new GameObject("Woodpanel", typeof(RectTransform), typeof(Image));
            panel.transform.SetParent(parent, false);
            var rect = (RectTransform)panel.transform;
            rect.anchorMin = anchorMin;
            rect.anchorMax = anchorMax;
            rect.anchoredPosition = position;
            rect.sizeDelta = new Vector2(width, height);
            return panel;
        }
    }
}
