using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

// Monster state kept on the ZDO: an Elite affix rolled once on spawn, health, damage and XP
// multipliers, a title under the name and a size. Eligible monsters that don't become Elite
// may roll a world Variant instead.
namespace RagnarokValheim.Core;

/// <summary>Monster-state keys and the helpers that read and apply them.</summary>
public static class MonsterMods
{
    /// <summary>
    /// Unset reads as -1 in AwakePatch, which marks a monster not rolled yet. Roll always writes a
    /// value, 0 included, so a monster is rolled only once.
    /// </summary>
    public const string KElite = "ro_elite"; // int: 0 — normal, 1-4 — Elite flavors
    public const string KHp = "ro_hpm";
    public const string KDmg = "ro_dmm";
    public const string KTaken = "ro_dtm"; // damage taken multiplier, e.g. 0.5×
    public const string KExp = "ro_xpm"; // XP you get when this monster dies
    public const string KTitle = "ro_title"; // title shown under its name
    public const string KKind = "ro_kind"; // descriptive kind (Elite ...)
    public const string KScale = "ro_scale"; // size multiplier
    public const string KCard = "ro_mvpcard"; // MVP card prefab this monster can give

    private static readonly FieldInfo NviewField = AccessTools.Field(typeof(Character), "m_nview");
    private static readonly MethodInfo SetupMaxHealthMethod = AccessTools.Method(typeof(Character), "SetupMaxHealth");

    /// <summary>
    /// Null when the character is null, the field lookup failed or the net view is invalid. Every
    /// getter below then falls back to a neutral value: 1 for factors, "" for text.
    /// </summary>
    public static ZDO Zdo(Character c)
    {
        if (c == null || NviewField == null) return null;

        return NviewField.GetValue(c) is not ZNetView nview || !nview.IsValid() ? null : nview.GetZDO();
    }

    public static EliteAffix Affix(Character c)
    {
        var z = Zdo(c);
        if (z == null) return EliteAffix.None;

        var value = z.GetInt(KElite);
        // Values outside 1-4 read as None, so a stray stored int never casts to an undefined
        // affix.
        return value is < 1 or > 4 ? EliteAffix.None : (EliteAffix)value;
    }

    public static float HpMult(Character c)
    {
        var z = Zdo(c);
        return z == null ? 1f : z.GetFloat(KHp, 1f);
    }

    public static float DmgMult(Character c)
    {
        var z = Zdo(c);
        return z == null ? 1f : z.GetFloat(KDmg, 1f);
    }

    public static float ExpMult(Character c)
    {
        var z = Zdo(c);
        return z == null ? 1f : z.GetFloat(KExp, 1f);
    }

    public static string Kind(Character c)
    {
        var z = Zdo(c);
        return z == null ? "" : z.GetString(KKind);
    }

    public static string Title(Character c)
    {
        var z = Zdo(c);
        return z == null ? "" : z.GetString(KTitle);
    }

    public static string MvpCard(Character c)
    {
        var z = Zdo(c);
        return z == null ? "" : z.GetString(KCard);
    }

    /// <summary>
    /// The Magic cut is applied on read and never stored, so SetTaken does not include it. Stored
    /// 0.5 on a Magic Elite gives 0.35.
    /// </summary>
    public static float Taken(Character c)
    {
        var z = Zdo(c);
        var t = z == null ? 1f : z.GetFloat(KTaken, 1f);
        if (z != null && z.GetInt(KElite) == (int)EliteAffix.Magic) t *= 0.7f; // resistant
        return t;
    }

    /// <summary>Sets the damage-taken multiplier.</summary>
    public static void SetTaken(Character c, float v)
    {
        var z = Zdo(c);
        z?.Set(KTaken, v);
    }

    /// <summary>
    /// Factors multiply into what is already stored, so they stack: two calls with hp 2 give 4×.
    /// Title and kind change only when non-empty. Scale only grows, and a value of 0 or less leaves
    /// it alone.
    /// </summary>
    public static void Tag(Character c, float hp, float dmg, float exp, string title = null, string kind = null,
        float scale = 0f)
    {
        var z = Zdo(c);
        if (z == null) return;

        z.Set(KHp, z.GetFloat(KHp, 1f) * hp);
        z.Set(KDmg, z.GetFloat(KDmg, 1f) * dmg);
        z.Set(KExp, z.GetFloat(KExp, 1f) * exp);
        if (!string.IsNullOrEmpty(title)) z.Set(KTitle, title);
        if (!string.IsNullOrEmpty(kind)) z.Set(KKind, kind);
        if (scale > 0f) z.Set(KScale, Mathf.Max(z.GetFloat(KScale, 1f), scale));
        RefreshHealth(c);
        ApplyVisuals(c);
    }

    /// <summary>Multiplies the monster's damage again, stacking.</summary>
    public static void MultiplyDamage(Character c, float f)
    {
        var z = Zdo(c);
        z?.Set(KDmg, z.GetFloat(KDmg, 1f) * f);
    }

    /// <summary>Recalculates the max health from the current factors (Elite, event...) and fills it.</summary>
    public static void RefreshHealth(Character c)
    {
        // Calls the private SetupMaxHealth, then fills health to the new max, so any damage
        // already taken is healed. Failures are only logged.
        if (c == null || SetupMaxHealthMethod == null) return;

        try
        {
            SetupMaxHealthMethod.Invoke(c, null);
            c.SetHealth(c.GetMaxHealth());
        }
        catch (System.Exception ex)
        {
            Plugin.Log.LogWarning("Falha ao recalcular HP: " + ex.Message);
        }
    }

    /// <summary>Applies the Elite look, on every client: larger, and faster for Veloz.</summary>
    public static void ApplyVisuals(Character c)
    {
        var z = Zdo(c);
        if (z == null) return;

        var scale = z.GetFloat(KScale, 1f);
        var affix = (EliteAffix)Mathf.Clamp(z.GetInt(KElite), 0, 4);
        // An Elite is at least 1.15× even with no stored scale. The 1.001 threshold skips float
        // noise around 1.
        if (affix != EliteAffix.None) scale = Mathf.Max(scale, 1.15f);
        if (scale > 1.001f)
        {
            // Original is captured once, on the first growth, so later calls scale from it and do
            // not compound: applying 1.15 twice stays 1.15×, not 1.32×.
            var tag = c.gameObject.GetComponent<RoBaseScale>();
            if (tag == null)
            {
                tag = c.gameObject.AddComponent<RoBaseScale>();
                tag.Original = c.transform.localScale;
            }

            c.transform.localScale = tag.Original * scale;
        }

        // Veloz: motion
        if (affix == EliteAffix.Veloz && c.gameObject.GetComponent<RoFastMarker>() == null)
        {
            c.gameObject.AddComponent<RoFastMarker>();
            c.m_speed *= 1.4f;
            c.m_runSpeed *= 1.4f;
            c.m_walkSpeed *= 1.4f;
        }
    }

    /// <summary>True when the monster is an Elite or carries a title.</summary>
    public static bool IsSpecial(Character c) => Affix(c) != EliteAffix.None || Title(c) != "";

    /// <summary>
    /// Only the owner calls this, and only while KElite is unset. Chance is config × difficulty,
    /// tripled in a Blood Moon: 0.05 × 1 × 3 = 0.15. The int Random.Range excludes 5, giving 1-4.
    /// </summary>
    private static void Roll(Character c, ZDO z)
    {
        var affix = EliteAffix.None;
        var eligible = !c.IsBoss() && !c.IsTamed() && c.m_faction != Character.Faction.Players &&
                       c.m_faction != Character.Faction.AnimalsVeg &&
                       c.GetComponent<BaseAI>() != null;
        var chance = RoConfig.EliteChance.Value * WorldContent.Difficulty.Elite * (WorldEvents.BloodMoon ? 3f : 1f);
        if (eligible && Random.value < chance) affix = (EliteAffix)Random.Range(1, 5);

        z.Set(KElite, (int)affix);
        // Ineligible monsters get neither an affix nor a Variant.
        if (affix == EliteAffix.None) { if (eligible) Variants.RollWorld(c); return; } // a rare Variant

        // These stack on any factors already stored, like those written by Tag.
        z.Set(KHp, z.GetFloat(KHp, 1f) * 2.5f);
        z.Set(KDmg, z.GetFloat(KDmg, 1f) * 1.3f);
        z.Set(KExp, z.GetFloat(KExp, 1f) * 3f);
        RefreshHealth(c);
    }

    /// <summary>Turns a given normal monster into an elite of the chosen kind.</summary>
    public static void MakeElite(Character c, EliteAffix a)
    {
        var z = Zdo(c);
        if (z == null || a == EliteAffix.None) return;

        z.Set(KElite, (int)a);
        z.Set(KHp, z.GetFloat(KHp, 1f) * 2.5f);
        z.Set(KDmg, z.GetFloat(KDmg, 1f) * 1.3f);
        z.Set(KExp, z.GetFloat(KExp, 1f) * 3f);
        RefreshHealth(c);
        ApplyVisuals(c);
    }

    [HarmonyPatch(typeof(Character), nameof(Character.Awake))]
    private static class AwakePatch
    {
        private static void Postfix(Character __instance)
        {
            try
            {
                if (__instance == null || __instance.IsPlayer()) return;

                var z = Zdo(__instance);
                if (z == null) return;

                // Rolled once per monster, by whoever owns it.
                if (NviewField.GetValue(__instance) is ZNetView nview && nview.IsOwner() && z.GetInt(KElite, -1) == -1)
                    Roll(__instance, z);

                // Runs on every client, owner or not, so each one applies the size and speed.
                ApplyVisuals(__instance);
            }
            catch (System.Exception ex)
            {
                Plugin.Log.LogWarning("Elite: " + ex.Message);
            }
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.GetHoverName))]
    private static class HoverNamePatch
    {
        private static void Postfix(Character __instance, ref string __result)
        {
            if (__instance == null || __instance.IsPlayer()) return;

            var z = Zdo(__instance);
            var title = z != null ? z.GetString(KTitle) : "";
            var affix = (EliteAffix)(z != null ? Mathf.Clamp(z.GetInt(KElite), 0, 4) : 0);

            // A title replaces the name entirely, and the Elite prefix goes in front of either.
            var text = title != "" ? "<color=#ff6040>" + title + "</color>" : __result;
            if (affix != EliteAffix.None)
                text = "<color=#ffcc33>Elite " + WorldContent.AffixName(affix) + "</color> " + text;
            var element = Elements.Of(Utils.GetPrefabName(__instance.gameObject));
            if (element != Element.Neutral) text += " <size=80%>" + Elements.Tag(element) + "</size>";
            __result = text;
        }
    }
}

// ---------- Elite appearance ----------

/// <summary>Remembers the normal scale so the Elite growth doesn't compound.</summary>
public class RoBaseScale : MonoBehaviour
{
    public Vector3 Original = Vector3.one;
}

/// <summary>Marks a monster as an Elite Veloz, only for its speed to be raised once.</summary>
public class RoFastMarker : MonoBehaviour
{
}
