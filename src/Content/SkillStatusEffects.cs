/*
 * Creates one status effect for each buff-type skill definition, registers it with the item
 * manager and keeps it in a map by skill id. Show later applies that effect to the local player
 * with a duration chosen by the caller. Show finds nothing until Register has run, and unknown ids
 * or a missing player make it return quietly.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using Jotunn.Configs;
using Jotunn.Entities;
using Jotunn.Managers;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Content
{
    public static class SkillStatusEffects
    {
        /// <summary>
        /// The map holds the same instances that were registered, so changes made through it reach
        /// the registered effects.
        /// </summary>
        private static readonly Dictionary<string, StatusEffect> Effects = new Dictionary<string, StatusEffect>();

        public static void Register()
        {
            foreach (SkillDef def in SkillDefs.All)
            {
                if (def.Kind != SkillKind.Buff) continue;

                SE_Stats se = ScriptableObject.CreateInstance<SE_Stats>();
                se.name = "SE_RO_Skill_" + def.Id;
                se.m_name = def.Name;
                se.m_tooltip = def.Summary;
                // The 60-second lifetime is only a starting value; Show overwrites it on each use.
                se.m_ttl = 60f;
                // The icon comes from the item prefab named by the skill definition, so it may be
                // null when that prefab has no icon or is not loaded yet.
                se.m_icon = Icons.ForItem(def.Icon);
                ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(se));
                Effects[def.Id] = se;
            }
        }

        public static void Show(string skillId, float duration)
        {
            Player p = Player.m_localPlayer;
            if (p == null || !Effects.TryGetValue(skillId, out StatusEffect se)) return;
            // The stored instance itself is changed before it is added, so the last duration given
            // stays on it.
            se.m_ttl = duration;
            p.GetSEMan().AddStatusEffect(se.NameHash(), true);
        }
    }
}
