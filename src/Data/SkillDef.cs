/*
 * Holds one skill's definition as plain fields and per-level delegates, defaulting to no
 * prerequisites, zero SP cost and a cooldown of 1 at every level.
 */
using System;
using Jotunn.Managers;
using RagnarokValheim.UI;
using UnityEngine;
using Object = UnityEngine.Object;

namespace RagnarokValheim.Data
{
    public class SkillDef
    {
        public string Id;
        public string Name;
        public string Job;
        public int MaxLevel;
        public SkillKind Kind;
        public bool Innate;
        public string Icon;
        public string Summary;
        public string[] Prereq = Array.Empty<string>();
        public Func<int, string> PerLevel;
        public Func<int, int> SpCost = _ => 0;
        public Func<int, bool> Use;
        public Func<int, float> Cooldown = _ => 1f;
        public Func<int, float> BuffSeconds;

        public CardEffect[] PassiveFx;
        public CardEffect[] BuffFx;
        public CardEffect[] BuffFlatFx;
        public bool InstantHeal;
        public bool SelfOnly;

        /// <summary>
        /// Returns 0 when no BuffSeconds delegate is set, so callers need no null check before
        /// asking for a duration.
        /// </summary>
        public float BuffDuration(int lvl) => BuffSeconds?.Invoke(lvl) ?? 0f;
        /// <summary>
        /// Any kind other than Passive counts as active.
        /// </summary>
        public bool IsActive => Kind != SkillKind.Passive;
    }
}
