/*
 * Each second, the local player publishes the refine level of the weapon in hand on its own ZDO,
 * and every client reads that key for each player to build, swap or remove a point light on that
 * player's right hand. Lights exist only from +7 up, and each is stored with the level it was
 * built for, so it is rebuilt only when the level changes or the light is gone.
 */
using System.Collections.Generic;
using UnityEngine;
using static RagnarokValheim.Core.MonsterMods;

// A right-hand weapon refined to +7 or more glows on every client; the colour changes at +9 and +10.
namespace RagnarokValheim.Core;

/// <summary>Shows the refine level through a light on the right hand.</summary>
public class RefineGlow : MonoBehaviour
{
    public const string ZdoKey = "ro_rfg";

    private readonly Dictionary<Player, KeyValuePair<int, GameObject>> _glows = [];
    private float _tick;

    private void Update()
    {
        _tick -= Time.deltaTime;
        if (_tick > 0f) return;

        // Runs once per second, so a refine change shows up to a second late.
        _tick = 1f;
        var local = Player.m_localPlayer;
        if (local == null)
        {
            foreach (var g in _glows.Values)
                if (g.Value != null) Destroy(g.Value);

            _glows.Clear();
            return;
        }

        var z = Zdo(local);
        if (z != null)
        {
            var current = local.GetCurrentWeapon();
            // An empty or unarmed hand counts as 0 and never glows.
            var lvl = current != null && current != local.m_unarmedWeapon.m_itemData
                ? EquipData.GetRefine(current)
                : 0;
            // Writing only on change avoids a ZDO update every tick.
            if (z.GetInt(ZdoKey) != lvl) z.Set(ZdoKey, lvl);
        }

        var players = Player.GetAllPlayers();
        foreach (var p in players)
        {
            if (p == null) continue;

            var pz = Zdo(p);
            var level = pz != null && !p.IsDead() ? pz.GetInt(ZdoKey) : 0;

            // Rebuilds the light only when the level changed or the light is gone
            var had = _glows.TryGetValue(p, out var glow);
            // A light destroyed with its player compares equal to null in Unity, so it is rebuilt.
            if (had && glow.Key == level && glow.Value != null) continue;
            if (had && glow.Value != null) Destroy(glow.Value);
            _glows.Remove(p);
            if (level < 7) continue;

            var vis = p.GetComponent<VisEquipment>();
            var hand = vis != null && vis.m_rightHand != null ? vis.m_rightHand : p.transform;
            var obj = new GameObject("RO_RefineGlow");
            obj.transform.SetParent(hand, false);
            obj.transform.localPosition = Vector3.zero;
            var l = obj.AddComponent<Light>();
            l.type = LightType.Point;
            l.shadows = LightShadows.None;
            // For example, level 9 gets the second colour with range 2.4 and intensity 1.5.
            l.color = level >= 10 ? new Color(1f, 0.8f, 0.3f) :
                level >= 9 ? new Color(0.75f, 0.35f, 1f) : new Color(0.35f, 0.7f, 1f);
            l.range = level >= 10 ? 3.2f : 2.4f;
            l.intensity = level >= 10 ? 2.2f : 1.5f;
            _glows[p] = new KeyValuePair<int, GameObject>(level, obj);
        }

        // Stale keys are collected first because the dictionary can't change during enumeration.
        List<Player> gone = [];
        foreach (var kv in _glows)
            if (kv.Key == null || !players.Contains(kv.Key)) gone.Add(kv.Key);

        foreach (var p in gone)
        {
            var g = _glows[p];
            if (g.Value != null) Destroy(g.Value);
            _glows.Remove(p);
        }
    }
}
