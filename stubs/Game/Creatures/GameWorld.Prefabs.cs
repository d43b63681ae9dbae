// Stand-in for the game's prefab loading and spawning: placeholder prefabs from prefabs.txt, ObjectDB, ZNetScene, the player.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

public static partial class GameWorld
{
    /// <summary>Inactive holder of the prefabs, so that only their clones wake up.</summary>
    public static GameObject PrefabRoot;
    /// <summary>The game's own items, as the world's ObjectDB holds them before it copies the main menu's.</summary>
    static List<GameObject> VanillaItems;

    /// <summary>
    /// Builds one placeholder prefab per line of prefabs.txt (plus the player and its unarmed weapon), then the main
    /// menu's ObjectDB (its Awake runs; the plug-ins register their items into it) and the ZNetScene.
    /// </summary>
    public static void LoadPrefabs()
    {
        PrefabRoot = new GameObject("_prefabs");
        PrefabRoot.SetActive(false);
        var all = new Dictionary<string, GameObject>();
        var items = new List<GameObject>();
        var keys = new List<(GameObject go, string kind, string key, string value)>();
        foreach (var raw in ReadPrefabList().Split('\n'))
        {
            var line = raw.Split('#')[0].Trim();
            if (line == "") continue;
            var parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length < 2 || all.ContainsKey(parts[0])) continue;
            var go = Make(parts[0], parts[1], Array.Exists(parts, p => p == "station=true"));
            if (go == null) { Debug.LogWarning("prefabs.txt: unknown kind " + parts[1]); continue; }
            all[parts[0]] = go;
            if (parts[1] == "item") items.Add(go);
            for (int i = 2; i < parts.Length; i++)
            {
                int eq = parts[i].IndexOf('=');
                if (eq > 0) keys.Add((go, parts[1], parts[i].Substring(0, eq), parts[i].Substring(eq + 1)));
            }
        }
        if (!all.ContainsKey("PlayerUnarmed"))
        {
            var u = Make("PlayerUnarmed", "item", false);
            var s = u.GetComponent<ItemDrop>().m_itemData.m_shared;
            s.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon; s.m_skillType = Skills.SkillType.Unarmed; s.m_damages.m_blunt = 5f;
            s.m_attack.m_attackStamina = 5f;
            all[u.name] = u; items.Add(u);
        }
        if (!all.ContainsKey("Player")) all["Player"] = Make("Player", "creature", false);
        foreach (var (go, kind, key, value) in keys) Apply(go, kind, key, value, all);
        foreach (var go in all.Values)
        {
            var c = go.GetComponent<Humanoid>();
            if (c != null) c.m_unarmedWeapon = all["PlayerUnarmed"].GetComponent<ItemDrop>();
            var d = go.GetComponent<ItemDrop>();
            if (d != null && d.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Bow) d.m_itemData.m_shared.m_attack.m_bowDraw = true;
        }

        VanillaItems = items;
        var menu = Inactive<ObjectDB>("ObjectDB (main menu)");
        menu.m_items = new List<GameObject>(items);
        menu.gameObject.SetActive(true);
        var scene = Inactive<ZNetScene>("ZNetScene");
        scene.m_prefabs = new List<GameObject>(all.Values);
        scene.gameObject.SetActive(true);
    }

    /// <summary>The world's ObjectDB: its Awake runs, then CopyOtherDB from the main menu's (the plug-ins' items with it).</summary>
    static void LoadWorldObjectDB()
    {
        var menu = ObjectDB.instance;
        var db = Inactive<ObjectDB>("ObjectDB");
        db.m_items = new List<GameObject>(VanillaItems);
        db.gameObject.SetActive(true);
        db.CopyOtherDB(menu);
    }

    /// <summary>Makes the local player at the world centre: Awake runs (→ SetupMaxHealth), then it becomes the local player.</summary>
    public static Player SpawnPlayer(string name = "Jogador")
    {
        var pos = Vector3.zero;
        if (ZoneSystem.instance != null && ZoneSystem.instance.GetGroundHeight(pos, out float h)) pos.y = h;
        var player = Spawn("Player", pos).GetComponent<Player>();
        player.m_playerName = name;
        player.SetLocalPlayer();
        return player;
    }

    /// <summary>Instantiates a registered prefab (its ZNetView gets a ZDO, Awake runs); null for an unknown name.</summary>
    public static GameObject Spawn(string prefab, Vector3 pos)
    {
        var p = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
        return p != null ? UnityEngine.Object.Instantiate(p, pos, Quaternion.identity) : null;
    }

    static T Inactive<T>(string name) where T : Component
    {
        var go = new GameObject(name);
        go.SetActive(false);
        return go.AddComponent<T>();
    }

    static string ReadPrefabList()
    {
        var asm = typeof(GameWorld).Assembly;
        foreach (var r in asm.GetManifestResourceNames())
            if (r.EndsWith("prefabs.txt"))
                using (var s = new StreamReader(asm.GetManifestResourceStream(r))) return s.ReadToEnd();
        for (var d = new DirectoryInfo(AppContext.BaseDirectory); d != null; d = d.Parent)
            foreach (var p in new[] { Path.Combine(d.FullName, "prefabs.txt"), Path.Combine(d.FullName, "stubs", "Game", "prefabs.txt") })
                if (File.Exists(p)) return File.ReadAllText(p);
        Debug.LogWarning("prefabs.txt not found: no game prefabs");
        return "";
    }

    static Transform Child(GameObject go, string name, Vector3 pos)
    {
        var t = new GameObject(name).transform;
        t.SetParent(go.transform, false);
        t.localPosition = pos;
        return t;
    }

    /// <summary>
    /// The prefabs made here are bare placeholders with only the components added below, at default
    /// values unless prefabs.txt sets them, unlike the game's prefabs, which come from its assets
    /// with models, colliders and tuned settings.
    /// </summary>
    static GameObject Make(string name, string kind, bool station)
    {
        var go = new GameObject(name);
        go.transform.SetParent(PrefabRoot.transform, false);
        go.AddComponent<ZNetView>();
        switch (kind)
        {
            case "creature":
                go.AddComponent<ZSyncAnimation>();
                var vis = go.AddComponent<VisEquipment>();
                bool player = name == "Player";
                if (player) go.AddComponent<Skills>();
                var c = player ? go.AddComponent<Player>() : go.AddComponent<Humanoid>();
                c.m_name = name;
                if (player) c.m_faction = Character.Faction.Players;
                else { go.AddComponent<MonsterAI>(); go.AddComponent<CharacterDrop>(); go.AddComponent<Collider>(); }
                var visual = Child(go, "Visual", Vector3.zero);
                visual.gameObject.AddComponent<Animator>();
                visual.gameObject.AddComponent<CharacterAnimEvent>();
                vis.m_rightHand = Child(visual.gameObject, "RightHand", new Vector3(0.4f, 1.2f, 0.2f));
                vis.m_leftHand = Child(visual.gameObject, "LeftHand", new Vector3(-0.4f, 1.2f, 0.2f));
                c.m_eye = Child(go, "EyePos", Vector3.up * 1.6f);
                return go;
            case "item":
                var d = go.AddComponent<ItemDrop>();
                d.m_itemData.m_dropPrefab = go;
                d.m_itemData.m_shared.m_name = name;
                d.m_itemData.m_shared.m_icons = new[] { Sprite.Create(new Texture2D(4, 4), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f)) };
                d.m_itemData.m_shared.m_icons[0].name = name;
                return go;
            case "piece":
                go.AddComponent<Piece>().m_name = name;
                go.AddComponent<WearNTear>();
                if (station)
                {
                    go.AddComponent<CraftingStation>();
                    var area = Child(go, "PlayerBase", Vector3.zero).gameObject.AddComponent<EffectArea>();
                    area.m_type = EffectArea.Type.PlayerBase;
                }
                return go;
            case "object":
                return go;
        }
        UnityEngine.Object.DestroyImmediate(go);
        return null;
    }

    // key=value on the first component (or item data part) that has the field m_<key>.
    static void Apply(GameObject go, string kind, string key, string value, Dictionary<string, GameObject> all)
    {
        if (key == "station") return;
        if (key == "bed") { go.AddComponent<Bed>(); return; }
        if (key == "itemPrefab" && go.GetComponent<Pickable>() == null) go.AddComponent<Pickable>();
        if (key == "damage") key = "damages";
        var targets = new List<object>();
        var drop = go.GetComponent<ItemDrop>();
        if (drop != null) targets.AddRange(new object[] { drop.m_itemData.m_shared, drop.m_itemData, drop.m_itemData.m_shared.m_attack });
        targets.AddRange(go.GetComponents<Component>());
        foreach (var t in targets)
        {
            var f = t.GetType().GetField("m_" + key, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
            if (f == null) continue;
            try
            {
                var v = Parse(f.FieldType, value, all);
                f.SetValue(t, v);
                if (v is GameObject g && key == "attackProjectile" && g.GetComponent<Projectile>() == null) g.AddComponent<Projectile>();
                if (f.FieldType == typeof(string) && go.GetComponent<CraftingStation>() is CraftingStation cs && key == "name") cs.m_name = value;
            }
            catch (Exception e) { Debug.LogWarning("prefabs.txt: " + go.name + " " + key + "=" + value + ": " + e.Message); }
            return;
        }
        Debug.LogWarning("prefabs.txt: " + go.name + " (" + kind + ") has no field m_" + key);
    }

    static object Parse(Type t, string v, Dictionary<string, GameObject> all)
    {
        var inv = CultureInfo.InvariantCulture;
        if (t == typeof(string)) return v;
        if (t == typeof(bool)) return bool.Parse(v);
        if (t == typeof(int)) return int.Parse(v, inv);
        if (t == typeof(float)) return float.Parse(v, inv);
        if (t.IsEnum) return Enum.Parse(t, v, true);
        if (t == typeof(GameObject)) return all.TryGetValue(v, out var g) ? g : throw new KeyNotFoundException("no prefab " + v);
        var list = v.Split(',');
        if (t == typeof(HitData.DamageTypes))
        {
            object d = new HitData.DamageTypes();
            foreach (var p in list)
            {
                var kv = p.Split(':');
                typeof(HitData.DamageTypes).GetField("m_" + kv[0]).SetValue(d, float.Parse(kv[1], inv));
            }
            return d;
        }
        if (t == typeof(List<CharacterDrop.Drop>))
        {
            var drops = new List<CharacterDrop.Drop>();
            foreach (var p in list)
            {
                var kv = p.Split(':');
                if (all.TryGetValue(kv[0], out var g)) drops.Add(new CharacterDrop.Drop { m_prefab = g, m_chance = kv.Length > 1 ? float.Parse(kv[1], inv) : 1f });
                else Debug.LogWarning("prefabs.txt: no drop prefab " + kv[0]);
            }
            return drops;
        }
        if (t == typeof(EffectList))
        {
            var e = new List<EffectList.EffectData>();
            foreach (var p in list) if (all.TryGetValue(p, out var g)) e.Add(new EffectList.EffectData { m_prefab = g });
            return new EffectList { m_effectPrefabs = e.ToArray() };
        }
        throw new FormatException("no reader for " + t.Name);
    }
}
