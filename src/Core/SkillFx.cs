/*
 * Turns a skill use by the local player into a short visual effect that every nearby client draws.
 * OnUse looks up the skill's colour class and sends the position, class and look direction through
 * a routed RPC. That RPC is registered in a Game.Start postfix, and the local player also gets a
 * staff attack animation for classes 0 to 2. Each receiver's Play filters by distance and class,
 * then starts Anim, the staff's start effect and, for class 2, Orb on the plugin instance. The
 * ring material is built on first use and shared by all later rings.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core;

// Visible skill effects: the local caster maps the skill to a colour class
// and broadcasts (position, class, direction) over an RPC; every client in
// range draws the ring/light, and support/holy casts also play a staff's
// start effect and cast animation.
public static class SkillFx
{
    private const string Rpc = "RO_SkillFx";
    private static Material _mat;
    // 0 heal green, 1 buff gold, 2 holy white, 3 ranged blue, 4 melee red, 5 poison
    private static readonly Color[] Colors =
    {
        new Color(0.55f, 1f, 0.45f), new Color(1f, 0.9f, 0.55f), new Color(1f, 1f, 0.95f),
        new Color(0.45f, 0.75f, 1f), new Color(1f, 0.3f, 0.25f), new Color(0.6f, 1f, 0.3f)
    };
    /// <summary>
    /// A skill id missing from this map gets no effect at all. Each value indexes Colors, so it
    /// must stay below Colors.Length or Play drops the message.
    /// </summary>
    private static readonly Dictionary<string, int> Map = new()
    {
        {"Heal",0},{"Sanctuary",0},{"Epiclesis",0},{"AidPotion",0},{"Resurrection",0},
        {"Blessing",1},{"IncreaseAgi",1},{"Angelus",1},{"Kyrie",1},{"Magnificat",1},{"Gloria",1},
        {"Impositio",1},{"Aspersio",1},{"Assumptio",1},{"Clementia",1},{"LaudaRamus",1},{"Pneuma",1},
        {"HolyLight",2},{"Ruwach",2},{"MagnusExorcismus",2},{"Adoramus",2},{"Judex",2},{"Oratio",2},{"LexAeterna",2},
        {"DoubleStrafe",3},{"TripleArrow",3},{"ArrowShower",3},{"ArrowRepel",3},
        {"MelodyStrike",3},{"SevereRainstorm",3},{"MetallicSound",3},
        {"SonicBlow",4},{"CrossImpact",4},{"RollingCutter",4},{"CounterSlash",4},
        {"CrossRipperSlasher",4},{"LowStrike",4},{"Grimtooth",4},
        {"Envenom",5},{"EnchantPoison",5},{"VenomDust",5},{"DeadlyPoison",5}
    };

    [HarmonyPatch(typeof(Game), "Start")]
    private static class GameStartPatch
    {
        private static void Postfix()
        {
            // The handler ignores the sender id. Registering on each client's Game.Start lets
            // every client, the caster included, draw the broadcast.
            ZRoutedRpc.instance.Register<Vector3, int, Vector3>(Rpc,
                (_, pos, c, dir) => Play(pos, c, dir));
        }
    }

    /// <summary>
    /// This field is looked up once by reflection. If it resolves to null, the null-conditional
    /// read in CastAnimation simply skips the trigger.
    /// </summary>
    private static FieldInfo ZanimField = AccessTools.Field(typeof(Character), "m_zanim");

    // Broadcast the cast of the LOCAL player; support and holy skills also
    // play a staff's attack animation.
    public static void OnUse(SkillDef def)
    {
        var p = Player.m_localPlayer;
        if (def == null || p == null) return;
        if (!Map.TryGetValue(def.Id, out var c)) return;
        if (ZRoutedRpc.instance == null) return;
        // Target 0L addresses everybody, so the caster draws its own ring through Play like any
        // other receiver.
        ZRoutedRpc.instance.InvokeRoutedRPC(0L, Rpc, p.transform.position, c,
            p.GetLookDir());
        // Classes 0 and 1 try StaffShield, then StaffGreenRoots, and class 2 tries StaffLightning,
        // then StaffFireball. For example, Blessing maps to 1, so it uses StaffShield's animation
        // if that item has one.
        if (c <= 2)
            CastAnimation(c <= 1 ? "StaffShield" : "StaffLightning", c <= 1 ? "StaffGreenRoots" : "StaffFireball");
    }

    // First listed item whose attack has an animation.
    private static Attack AttackOf(params string[] items)
    {
        if (ObjectDB.instance == null) return null;
        foreach (var item in items)
        {
            var prefab = ObjectDB.instance.GetItemPrefab(item);
            // A missing prefab, ItemDrop or attack, or an empty animation name, skips to the next
            // item name. The method returns null when no item qualifies.
            if (prefab == null ||
                prefab.GetComponent<ItemDrop>() is not { } drop ||
                drop.m_itemData.m_shared.m_attack is not { } atk ||
                string.IsNullOrEmpty(atk.m_attackAnimation)) continue;
            return atk;
        }
        return null;
    }

    private static void CastAnimation(params string[] items)
    {
        var p = Player.m_localPlayer;
        if (p == null) return;
        var atk = AttackOf(items);
        // No animation is triggered while an attack is already running.
        if (atk == null || p.InAttack()) return;
        try
        {
            // StopEmote is resolved on every call and invoked only if it is found.
            var stopEmote = AccessTools.Method(typeof(Character), "StopEmote");
            stopEmote?.Invoke(p, null);

            // The extra z != null uses Unity's overloaded null check, which rejects a destroyed
            // component that the pattern match alone would accept.
            if (ZanimField?.GetValue(p) is ZSyncAnimation z && z != null)
                z.SetTrigger(atk.m_attackAnimation);
        }
        catch (System.Exception)
        {
            // ignore: cosmetic only, never affects gameplay
        }
    }

    private static void Play(Vector3 pos, int c, Vector3 dir)
    {
        var p = Player.m_localPlayer;
        // Receivers more than 80 m from the cast point, or given a class outside Colors, draw
        // nothing.
        if (p == null ||
            Vector3.Distance(p.transform.position, pos) > 80f ||
            c < 0 || c >= Colors.Length) return;
        // Support classes use the configured support range as the ring radius, holy uses 5 m, and
        // ranged, melee and poison use 3 m.
        var r = c <= 1 ? RoConfig.SupportRange.Value
              : c == 2 ? 5f : 3f;
        Plugin.Instance.StartCoroutine(Anim(pos, Colors[c], r));
        // the staff's start effect at the cast point
        if (c <= 2)
        {
            var atk = AttackOf(c <= 1 ? "StaffShield" : "StaffLightning", c <= 1 ? "StaffGreenRoots" : "StaffFireball");
            // A near-zero direction falls back to world forward, so LookRotation never gets a zero
            // vector.
            if (atk?.m_startEffect?.m_effectPrefabs is { Length: > 0 })
                atk.m_startEffect.Create(pos + Vector3.up * 1.2f,
                    Quaternion.LookRotation(dir.sqrMagnitude > 0.01f ? dir : Vector3.forward));
        }
        if (c == 2) // Holy Light: the orb leaving the cast point
            Plugin.Instance.StartCoroutine(Orb(pos + Vector3.up * 1.4f, dir));
    }

    // Light orb that travels from the caster along the cast direction for
    // 0.35 s and then disappears. Purely cosmetic.
    private static IEnumerator Orb(Vector3 from, Vector3 dir)
    {
        var go = new GameObject("RO_HolyOrb");
        go.transform.position = from;
        var l = go.AddComponent<Light>();
        l.type = LightType.Point;
        l.color = new Color(1f, 1f, 0.85f);
        l.range = 4f;
        l.intensity = 5f;
        l.shadows = LightShadows.None;
        if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
        dir.Normalize();
        float t = 0f;
        while (t < 0.35f)
        {
            t += Time.deltaTime;
            // The orb moves 14 m over 0.35 s, about 40 m/s. Its last frame can overshoot slightly,
            // because t may pass 0.35 before the loop check.
            go.transform.position = from + dir * (t / 0.35f * 14f);
            yield return null;
        }
        Object.Destroy(go);
    }

    // expanding ground ring + light fade, self-cleaning
    private static IEnumerator Anim(Vector3 pos, Color color, float radius)
    {
        var go = new GameObject(Rpc);
        go.transform.position = pos + Vector3.up * 1f;
        var light = go.AddComponent<Light>();
        light.type = LightType.Point;
        light.color = color;
        light.shadows = LightShadows.None;
        LineRenderer ring = null;
        // When the Sprites/Default shader is not found, _mat stays null and only the light is
        // shown.
        if (_mat == null)
        {
            var sh = Shader.Find("Sprites/Default");
            if (sh != null) _mat = new Material(sh);
        }
        if (_mat != null)
        {
            ring = go.AddComponent<LineRenderer>();
            ring.material = _mat;
            ring.loop = true;
            ring.useWorldSpace = true;
            ring.positionCount = 40;
            ring.startWidth = 0.18f;
            ring.endWidth = 0.18f;
            ring.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            ring.receiveShadows = false;
        }
        const float dur = 0.7f;
        float t = 0f;
        while (t < dur)
        {
            t += Time.deltaTime;
            // With radius 3 at t = 0.35 s, k is 0.5. That gives a light range of 3.5, an intensity
            // of 2, a ring radius of 1.75 and an alpha of 0.5.
            var k = Mathf.Clamp01(t / dur);
            light.range = Mathf.Lerp(2f, radius + 2f, k);
            light.intensity = Mathf.Lerp(4f, 0f, k);
            if (ring != null)
            {
                var rr = Mathf.Lerp(0.5f, radius, k);
                var col = new Color(color.r, color.g, color.b, 1f - k);
                ring.startColor = col;
                ring.endColor = col;
                for (var i = 0; i < ring.positionCount; i++)
                {
                    // The 40 points are spaced 9 degrees apart, and loop closes the circle. The
                    // ring sits 0.25 m above pos, while the light sits 1 m above it.
                    var a = i * Mathf.PI * 2f / ring.positionCount;
                    ring.SetPosition(i, pos + new Vector3(Mathf.Cos(a) * rr, 0.25f,
                        Mathf.Sin(a) * rr));
                }
            }
            yield return null;
        }
        // Destroying the object removes the light and the ring together.
        Object.Destroy(go);
    }
}
