/*
 * Defines rare wild monster variants and applies them. A variant is recorded by writing its id to
 * the character's ZDO under "ro_var". Make also tags the stats and, for the shield ability, lowers
 * damage taken. Attach then adds a VariantBrain holding the def. The Character.Awake patch calls
 * Attach for non-player characters, so any peer that loads a marked character rebuilds its brain
 * from the ZDO id.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    // Rare wild variants with their own ability, each tied to a job family.
    public class VariantDef
    {
        /// <summary>
        /// Base is the prefab name that ForBase matches, Ability selects behaviour, and Family is
        /// what FamilyOf reports.
        /// </summary>
        public string Id, Base, Title, Family, Ability, Desc;
        /// <summary>
        /// Multipliers handed to MonsterMods.Tag, plus the model scale.
        /// </summary>
        public float Hp, Dmg, Scale;
    }

    public static class Variants
    {
        public const string Key = "ro_var";

        private static VariantDef V(string id, string bas, string title, string fam, string ab,
            float hp, float dmg, float scale, string desc) =>
            new VariantDef { Id = id, Base = bas, Title = title, Family = fam, Ability = ab,
                Hp = hp, Dmg = dmg, Scale = scale, Desc = desc };

        /// <summary>
        /// ForBase returns the first entry for a prefab, so listing a base twice would make the
        /// later entry unreachable.
        /// </summary>
        public static readonly List<VariantDef> All = new List<VariantDef>
        {
            V("runic_greydwarf", "Greydwarf", "Greydwarf Rúnico", "Mage", "heal", 1.6f, 1.1f, 1.15f, "cura os aliados próximos a cada 6 s"),
            V("shadow_greyling", "Greyling", "Greyling Ladino", "Thief", "swift", 1.4f, 1.2f, 1.1f, "muito rápido"),
            V("troll_raider", "Troll", "Troll Saqueador", "Merchant", "slam", 1.5f, 1.2f, 1.2f, "golpeia o chão ao redor a cada 10 s"),
            V("draugr_knight", "Draugr", "Draugr Cavaleiro", "Swordman", "shield", 1.8f, 1.2f, 1.15f, "escudo: recebe 40% menos dano"),
            V("fallen_priest", "Draugr_Elite", "Sacerdote Caído", "Acolyte", "heal", 1.6f, 1.1f, 1.15f, "cura os aliados próximos a cada 6 s"),
            V("skeleton_bard", "Skeleton", "Esqueleto Menestrel", "Archer", "howl", 1.5f, 1.1f, 1.1f, "canta e fortalece os aliados próximos"),
            V("fenring_alpha", "Fenring", "Fenring Alfa", "Archer", "howl", 1.8f, 1.2f, 1.25f, "uiva e fortalece a matilha"),
            V("fuling_mage", "GoblinShaman", "Mago Fuling", "Mage", "fireball", 1.5f, 1.2f, 1.15f, "lança fogo em áreas marcadas"),
        };

        public static VariantDef Get(string id)
        {
            // A linear scan; an empty or unknown id returns null.
            foreach (var v in All) if (v.Id == id) return v;
            return null;
        }

        public static VariantDef ForBase(string prefab)
        {
            foreach (var v in All) if (v.Base == prefab) return v;
            return null;
        }

        public static string FamilyOf(Character c)
        {
            var zdo = MonsterMods.Zdo(c);
            var v = zdo != null ? Get(zdo.GetString(Key, "")) : null;
            return v == null ? null : v.Family;
        }

        public static void Make(Character c, VariantDef v)
        {
            var zdo = MonsterMods.Zdo(c);
            if (zdo == null || v == null) return;
            zdo.Set(Key, v.Id);
            MonsterMods.Tag(c, v.Hp, v.Dmg, 2f, v.Title, "", v.Scale);
            // A taken factor of 0.6 matches the 40% reduction in the description.
            if (v.Ability == "shield") MonsterMods.SetTaken(c, 0.6f);
            Attach(c);
        }

        // World spawn: small chance to become the base's rare variant.
        public static void RollWorld(Character c)
        {
            var v = ForBase(Utils.GetPrefabName(c.gameObject));
            // 0.015 is about one spawn in 67 for prefabs that have a variant.
            if (v != null && Random.value < 0.015f) Make(c, v);
        }

        // Attached to every non-player character on Awake.
        public static void Attach(Character c)
        {
            var zdo = MonsterMods.Zdo(c);
            if (zdo == null || zdo.GetString(Key, "") == "") return;
            // Stops a second brain when Make runs after Awake has already attached one.
            if (c.GetComponent<VariantBrain>() != null) return;
            var b = c.gameObject.AddComponent<VariantBrain>();
            b.Def = Get(zdo.GetString(Key, ""));
            // RoFastMarker makes the 1.5× boost apply once; for example, a run speed of 6 becomes
            // 9 and is not raised again.
            if (b.Def != null && b.Def.Ability == "swift" && c.GetComponent<RoFastMarker>() == null)
            {
                c.gameObject.AddComponent<RoFastMarker>();
                c.m_speed *= 1.5f; c.m_runSpeed *= 1.5f; c.m_walkSpeed *= 1.5f;
            }
        }

        [HarmonyPatch(typeof(Character), "Awake")]
        private static class AwakePatch
        {
            private static void Postfix(Character __instance)
            {
                if (__instance == null || __instance.IsPlayer()) return;
                // Exceptions are swallowed, so a failure here does not propagate out of
                // Character.Awake.
                try { Attach(__instance); }
                catch (System.Exception) { }
            }
        }
    }
}
