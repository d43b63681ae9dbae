using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Data;
using Splatform;
using UnityEngine;

// QoL toggles: harvesting straight into the inventory, enemy pins on the minimap, and a light
// above the player toggled by a key.
namespace RagnarokValheim.Core;

public class QualityOfLife : MonoBehaviour
{
    // Harvesting straight into the inventory

    /// <summary>Sender of the pick RPC being handled, 0 outside of it.</summary>
    private static long _pickSender;

    /// <summary>A harvest just started — the drops belong to the Player who did it, nearby.</summary>
    private struct RecentPick
    {
        public Vector3 Pos;
        public float Time;
    }

    /// <summary>Remembers where the local player just harvested.</summary>
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.Interact))]
    private static class PickableInteractPatch
    {
        /// <summary>
        /// Only the local player's harvests are recorded. ItemDropAwakePatch matches spawned drops
        /// against these within 3 s.
        /// </summary>
        private static void Prefix(Pickable __instance, Humanoid character)
        {
            if (character != Player.m_localPlayer || !RoConfig.HarvestToInventory.Value) return;

            Picks.Add(new RecentPick { Pos = __instance.transform.position, Time = Time.time });
        }
    }

    /// <summary>Remembers who sent the pick RPC while it is handled.</summary>
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.RPC_Pick))]
    private static class PickableRpcPatch
    {
        private static void Prefix(long sender) => _pickSender = sender;

        private static void Postfix() => _pickSender = 0;
    }

    /// <summary>Puts the local player's own harvest straight into the inventory when it fits.</summary>
    [HarmonyPatch(typeof(Pickable), nameof(Pickable.Drop))]
    private static class PickableDropPatch
    {
        /// <summary>
        /// Returning false skips the original Drop, so nothing spawns in the world. Any failed
        /// check returns true and keeps the normal drop.
        /// </summary>
        private static bool Prefix(Pickable __instance, GameObject prefab, int stack)
        {
            var player = Player.m_localPlayer;
            if (player == null || prefab == null || !RoConfig.HarvestToInventory.Value) return true;
            // Drop runs where the RPC is handled. When that pick was sent by another session, this
            // client must not take the items.
            if (_pickSender == 0 || _pickSender != ZDOMan.GetSessionID()) return true; // another player's

            if (Vector3.Distance(player.transform.position, __instance.transform.position) > 10f) return true;

            var inv = player.GetInventory();

            // Falls back to the normal drop when it doesn't fit
            if (!inv.CanAddItem(prefab, stack)) return true;

            if (!inv.AddItem(prefab, stack)) return true;

            // Same pickup pop-up as the regular way
            var item = prefab.GetComponent<ItemDrop>();
            if (item != null) player.ShowPickupMessage(item.m_itemData, stack);

            return false;
        }
    }

    /// <summary>Recent harvests and the drops they spawned, waiting to be picked up.</summary>
    private static readonly List<RecentPick> Picks = [];
    private static readonly List<PendingItem> Pending = [];

    /// <summary>A spawned drop waiting to be picked up.</summary>
    private class PendingItem
    {
        public ItemDrop Item;
        public float Until;
    }

    /// <summary>
    /// Picks last 3 s and pending drops 2 s. The loop runs backwards so RemoveAt does not skip
    /// entries. A drop whose net view is not valid yet stays until its deadline.
    /// </summary>
    private static void ProcessPending(Player player)
    {
        Picks.RemoveAll(p => Time.time - p.Time > 3f);
        for (var i = Pending.Count - 1; i >= 0; i--)
        {
            var p = Pending[i];
            if (p.Item == null || Time.time > p.Until) { Pending.RemoveAt(i); continue; }

            var nview = p.Item.GetComponent<ZNetView>();
            if (nview == null || !nview.IsValid()) continue;

            if (Vector3.Distance(player.transform.position, p.Item.transform.position) > 10f)
            {
                Pending.RemoveAt(i);
                continue;
            }

            if (!player.GetInventory().CanAddItem(p.Item.m_itemData, p.Item.m_itemData.m_stack)) { Pending.RemoveAt(i); continue; }

            // Kept on failure and retried each frame until Until.
            if (player.Pickup(p.Item.gameObject, false, false)) Pending.RemoveAt(i);
        }
    }

    [HarmonyPatch(typeof(ItemDrop), nameof(ItemDrop.Awake))]
    private static class ItemDropAwakePatch
    {
        private static void Postfix(ItemDrop __instance)
        {
            // Quick exit, so an item spawning with no recent harvest costs nothing.
            if (Picks.Count == 0) return;

            var pos = __instance.transform.position;
            foreach (var p in Picks)
            {
                // A drop within 3.5 m of a harvest from the last 3 s is queued once, on the first
                // match.
                if (Time.time - p.Time > 3f || Vector3.Distance(pos, p.Pos) > 3.5f) continue;

                Pending.Add(new PendingItem { Item = __instance, Until = Time.time + 2f });
                return;
            }
        }
    }

    // Minimap pins to see the enemies

    /// <summary>Pins of the enemies in memory, updated on a timer.</summary>
    private readonly Dictionary<Character, Minimap.PinData> _enemyPins = [];

    /// <summary>Forces the minimap to rebuild its pin elements.</summary>
    private static readonly FieldInfo PinUpdateField = AccessTools.Field(typeof(Minimap), "m_pinUpdateRequired");

    /// <summary>Creature icon per prefab — its own trophy drop, else its card's trophy.</summary>
    private static readonly Dictionary<string, Sprite> IconCache = [];
    private static readonly FieldInfo NviewField = AccessTools.Field(typeof(Character), "m_nview");
    private float _pinTimer;

    private void UpdateEnemyPins(Player player)
    {
        _pinTimer -= Time.deltaTime;
        // Pins are refreshed every 0.5 s, not every frame.
        if (_pinTimer > 0f) return;

        _pinTimer = 0.5f;
        var map = Minimap.instance;
        if (map == null) { _enemyPins.Clear(); return; }

        var show = RoConfig.ShowEnemiesOnMap.Value;
        var range = RoConfig.EnemyMapRange.Value;

        // When the option is off this set stays empty, so the stale pass below removes every pin.
        HashSet<Character> alive = [];
        if (show)
        {
            foreach (var c in Character.GetAllCharacters())
            {
                if (c == null || c.IsPlayer() || c.IsDead() || c.IsTamed()) continue;

                // Enemy = hostile to this player
                if (!BaseAI.IsEnemy(player, c)) continue;

                if (Vector3.Distance(c.transform.position, player.transform.position) > range) continue;

                alive.Add(c);
                if (_enemyPins.TryGetValue(c, out var pin) && pin != null)
                {
                    pin.m_pos = c.transform.position;
                }
                else
                {
                    pin = map.AddPin(c.transform.position, Minimap.PinType.Icon3,
                        c.IsBoss() ? Localization.instance.Localize(c.m_name) : "", false, false);

                    // Custom icon over the default one — bosses also show a name
                    var icon = MonsterIcon(c);
                    if (icon != null)
                    {
                        pin.m_icon = icon;
                        // The element may already exist, so its sprite is set too and not only the
                        // pin data.
                        if (pin.m_iconElement != null) pin.m_iconElement.sprite = icon;
                    }

                    _enemyPins[c] = pin;
                }
            }
        }

        // Removes dead, faraway or no longer enemy ones
        List<Character> stale = [];
        foreach (var kv in _enemyPins)
        {
            if (kv.Key == null || !alive.Contains(kv.Key)) stale.Add(kv.Key);
        }

        foreach (var c in stale)
        {
            var pin = _enemyPins[c];
            if (pin != null) map.RemovePin(pin);
            _enemyPins.Remove(c);
        }

        // Rebuilds the pin elements
        if (PinUpdateField != null) PinUpdateField.SetValue(map, true);
    }

    /// <summary>The trophy the enemy itself drops — its own portrait; else its card's trophy, else none.</summary>
    private static Sprite MonsterIcon(Character c)
    {
        // Results are cached per prefab name, null included, so a failed lookup is not repeated.
        var key = Utils.GetPrefabName(c.gameObject);
        if (IconCache.TryGetValue(key, out var cached)) return cached;

        Sprite icon = null;

        if (c.GetComponent<CharacterDrop>() is { m_drops: not null } drop)
        {
            foreach (var d in drop.m_drops)
            {
                // Takes the first drop named Trophy... that has at least one icon.
                if (d.m_prefab != null && d.m_prefab.name.StartsWith("Trophy")
                    && d.m_prefab.GetComponent<ItemDrop>() is
                    {
                        m_itemData.m_shared.m_icons: { Length: > 0 } icons
                    })
                {
                    icon = icons[0];
                    break;
                }
            }
        }

        if (icon == null && Cards.ByMonster.TryGetValue(key, out var card))
            icon = Content.Icons.ForItem(card.Trophy);

        IconCache[key] = icon;
        return icon;
    }

    // Night light (toggled by a key)

    private readonly Dictionary<Player, GameObject> _lights = [];
    private bool _lightPressedThisFrame;
    private bool _prevAutoRun;

    private const string LightZdoKey = "ro_light";

    private static ZDO PlayerZdo(Player p)
    {
        var nview = NviewField != null ? NviewField.GetValue(p) as ZNetView : null;
        return nview == null || !nview.IsValid() ? null : nview.GetZDO();
    }

    private void HandleLightKey(Player player)
    {
        _lightPressedThisFrame = false;
        // The key is ignored while typing in chat, console or text input, or with a menu or the
        // inventory open.
        if (!RoConfig.KeyDown(RoConfig.LightKey.Value)) return;

        if (Chat.instance != null && Chat.instance.HasFocus()) return;
        if (Console.IsVisible() || Menu.IsVisible() || TextInput.IsVisible() || InventoryGui.IsVisible()) return;

        var zdo = PlayerZdo(player);
        if (zdo == null) return;

        // The state lives on the player ZDO, so every client sees each player's light. Unset reads
        // false, so the first press turns it on.
        var on = !zdo.GetBool(LightZdoKey);
        zdo.Set(LightZdoKey, on);
        _lightPressedThisFrame = true;

        RoPlayer.Notify(on ? "Luz ligada" : "Luz desligada");
        Plugin.Log.LogInfo("Luz " + (on ? "ligada" : "desligada") + " (tecla " + RoConfig.LightKey.Value + ")");
        // Zeroing the timer lets UpdateLights, called right after in Update, apply the toggle this
        // frame.
        _lightTimer = 0f;
    }

    private float _lightTimer;

    private void UpdateLights()
    {
        _lightTimer -= Time.deltaTime;
        if (_lightTimer > 0f) return;

        _lightTimer = 0.5f;
        var players = Player.GetAllPlayers();

        foreach (var p in players)
        {
            if (p == null) continue;

            var zdo = PlayerZdo(p);
            bool on = zdo != null && zdo.GetBool(LightZdoKey) && !p.IsDead();

            _lights.TryGetValue(p, out var light);
            if (on && light == null)
            {
                light = new GameObject("RO_PlayerLight");
                light.transform.SetParent(p.transform, false);
                light.transform.localPosition = new Vector3(0f, 2.2f, 0.3f); // a bit above and in front

                var l = light.AddComponent<Light>();
                l.type = LightType.Point;
                l.color = new Color(1f, 0.85f, 0.65f);
                l.shadows = LightShadows.None;
                _lights[p] = light;
            }
            else if (!on && light != null)
            {
                Destroy(light);
                _lights.Remove(p);
            }

            // Range and intensity are applied on every tick, so config changes show without
            // rebuilding the light.
            if (light == null) continue;
            var l2 = light.GetComponent<Light>();
            l2.range = RoConfig.LightRange.Value;
            l2.intensity = RoConfig.LightIntensity.Value;
        }

        List<Player> gone = [];
        foreach (var kv in _lights)
        {
            // Lights of players no longer listed are destroyed.
            if (kv.Key == null || !players.Contains(kv.Key)) gone.Add(kv.Key);
        }

        foreach (var p in gone)
        {
            if (_lights[p] != null) Destroy(_lights[p]);
            _lights.Remove(p);
        }
    }

    private void Update()
    {
        var player = Player.m_localPlayer;
        // With no local player, harvest and pin state is dropped, and the pins leave the map.
        if (player == null)
        {
            if (Minimap.instance != null) foreach (var pin in _enemyPins.Values) if (pin != null) Minimap.instance.RemovePin(pin);
            Pending.Clear(); Picks.Clear(); _enemyPins.Clear(); return;
        }

        ProcessPending(player);
        HandleLightKey(player);
        UpdateLights();
        UpdateEnemyPins(player);
    }

    private void LateUpdate()
    {
        var player = Player.m_localPlayer;
        if (player == null) return;

        // Undoes an auto run toggle caused by the light key this frame
        if (_lightPressedThisFrame) player.m_autoRun = _prevAutoRun;

        _prevAutoRun = player.m_autoRun;
    }
}
