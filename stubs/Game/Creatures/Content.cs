// Stand-in for the game's content registries and world pieces: ObjectDB, ZNetScene, Piece, EffectArea, Utils.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>Items and status effects by name.</summary>
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();
    public Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CopyOtherDB(ObjectDB other)
    {
        m_items = new List<GameObject>(other.m_items);
        m_StatusEffects = new List<StatusEffect>(other.m_StatusEffects);
        UpdateRegisters();
    }

    public void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (var go in m_items) if (go != null) m_itemByHash[go.name.GetStableHashCode()] = go;
    }

    public GameObject GetItemPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => m_itemByHash.TryGetValue(hash, out var go) && go != null ? go : null;

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (var se in m_StatusEffects) if (se != null && se.NameHash() == nameHash) return se;
        return null;
    }
}

/// <summary>The networked prefabs by name and hash, and the live objects of the world by their ZDO.</summary>
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();
    internal Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    void Awake()
    {
        instance = this;
        foreach (var go in m_prefabs) if (go != null) m_namedPrefabs[go.name.GetStableHashCode()] = go;
    }

    void Update() => RemoveObjects();

    public GameObject GetPrefab(string name) => string.IsNullOrEmpty(name) ? null : GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash) => m_namedPrefabs.TryGetValue(hash, out var go) && go != null ? go : null;

    public void AddInstance(ZDO zdo, ZNetView nview) => m_instances[zdo] = nview;

    public GameObject FindInstance(ZDOID id)
    {
        foreach (var kv in m_instances) if (kv.Key.m_uid.Equals(id) && kv.Value != null) return kv.Value.gameObject;
        return null;
    }

    /// <summary>Destroys a networked object with its ZDO.</summary>
    public void Destroy(GameObject go)
    {
        var nview = go != null ? go.GetComponent<ZNetView>() : null;
        var zdo = nview != null ? nview.GetZDO() : null;
        if (zdo != null)
        {
            m_instances.Remove(zdo);
            if (ZDOMan.instance != null) ZDOMan.instance.DestroyZDO(zdo);
        }
        UnityEngine.Object.Destroy(go);
    }

    internal static void Remove(GameObject go)
    {
        if (instance != null) instance.Destroy(go);
        else UnityEngine.Object.Destroy(go);
    }

    // Objects whose ZDO was destroyed go; a view destroyed behind the scene's back breaks the pass, as in the engine.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemoveObjects()
    {
        var gone = new List<ZDO>();
        foreach (var kv in m_instances)
        {
            if (kv.Value == null) throw new NullReferenceException("ZNetView of " + kv.Key + " was destroyed outside ZNetScene");
            if (!kv.Key.IsValid()) gone.Add(kv.Key);
        }
        foreach (var zdo in gone)
        {
            var go = m_instances[zdo].gameObject;
            m_instances.Remove(zdo);
            UnityEngine.Object.Destroy(go);
        }
    }
}

public class Piece : MonoBehaviour
{
    public string m_name = "", m_description = "";
    public Sprite m_icon;
    public CraftingStation m_craftingStation;
    public Requirement[] m_resources = new Requirement[0];
    long m_creator;

    /// <summary>One resource the hammer takes to build the piece.</summary>
    public class Requirement { public ItemDrop m_resItem; public int m_amount = 1; public bool m_recover = true; }

    void SetCreator(long uid) => m_creator = uid;
    public long GetCreator() => m_creator;
}

/// <summary>A chest; the inventory screen shows one beside the player's (InventoryGui.Show).</summary>
public class Container : MonoBehaviour { }
public class CraftingStation : MonoBehaviour { public string m_name = ""; }
/// <summary>
/// WearNTear, Fireplace and TeleportWorld, like Container above, are empty here, so none of the
/// game's structural damage, fuel, portal or storage behaviour runs; only their presence as
/// components can be tested.
/// </summary>
public class WearNTear : MonoBehaviour { }

/// <summary>A bed: sleeping in it makes it the player's spawn point.</summary>
public class Bed : MonoBehaviour, Hoverable, Interactable
{
    public string GetHoverText() => "Bed\n[E] Sleep";
    public string GetHoverName() => "Bed";
    /// <summary>
    /// Unlike the game's bed, this one has no owner, sleeping, time-of-day, fire or enemy checks,
    /// and its hover text is fixed: any non-hold interaction by the local player sets the spawn
    /// point at once.
    /// </summary>
    public bool Interact(Humanoid user, bool hold, bool alt)
    {
        if (hold || user != Player.m_localPlayer || Game.instance == null) return false;
        Game.instance.GetPlayerProfile().SetCustomSpawnPoint(transform.position);
        Utils.Message(MessageHud.MessageType.Center, "Spawn point set");
        return true;
    }
    public bool UseItem(Humanoid user, ItemDrop.ItemData item) => false;
}
public class Fireplace : MonoBehaviour { }
public class TeleportWorld : MonoBehaviour { }

public class EffectArea : MonoBehaviour
{
    [Flags]
    public enum Type { None = 0, Heat = 1, Fire = 2, PlayerBase = 4, Burning = 8, Teleport = 16, NoMonsters = 32, WarmCozyArea = 64, PrivateProperty = 128 }

    static readonly List<EffectArea> s_all = new List<EffectArea>();
    public Type m_type;
    public float m_radius = 20f;

    void Awake() => s_all.Add(this);
    void OnDestroy() => s_all.Remove(this);

    public static EffectArea IsPointInsideArea(Vector3 p, Type type, float radius = 0f)
    {
        foreach (var a in s_all)
            if ((a.m_type & type) != 0 && Vector3.Distance(a.transform.position, p) <= a.m_radius + radius) return a;
        return null;
    }
}

public interface Hoverable
{
    string GetHoverText();
    string GetHoverName();
}

public interface Interactable
{
    bool Interact(Humanoid user, bool hold, bool alt);
    bool UseItem(Humanoid user, ItemDrop.ItemData item);
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject)
    {
        string n = gameObject.name;
        int i = n.IndexOf("(Clone)", StringComparison.Ordinal);
        return (i >= 0 ? n.Substring(0, i) : n).Trim();
    }

    internal static string Localize(string text) => Localization.instance != null ? Localization.instance.Localize(text) : text;
    internal static void Message(MessageHud.MessageType type, string text) { if (MessageHud.instance != null) MessageHud.instance.ShowMessage(type, text); }
}

public static class StringExtensionMethods
{
    /// <summary>A hash that is the same in every run (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // This FNV-1a hash is not the game's own stable hash, so hash values computed here
            // differ from those the game produces or saves for the same names.
            uint h = 2166136261;
            foreach (char c in str) h = (h ^ c) * 16777619;
            return (int)h;
        }
    }
}
