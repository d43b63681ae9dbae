/*
 * Builds a snapshot of a character's derived stats from saved progression data and, when a player
 * is given, from what that player has equipped. Compute gathers effects from equipment, runes,
 * enchantments, cards, card combos, item sets, the album, the relic, synergy and skills. Apply
 * sends each effect either into one of the six-element stat bonus arrays or into a private
 * accumulator of percentage totals. After every source has been applied, Total is summed, and each
 * multiplier, chance and bonus is derived from the totals and the accumulator. Each call returns a
 * new instance.
 */
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    public class RoStats
    {
        /// <summary>
        /// All four arrays share the index order Str, Agi, Vit, Int, Dex, Luk, which is the order
        /// the properties below read from Total.
        /// </summary>
        public int[] Total = new int[6];
        public int[] JobBonus = new int[6];
        /// <summary>
        /// CardBonus collects stat effects from every source that is not a skill, including
        /// equipment, runes, combos, sets, the album, the relic and synergy.
        /// </summary>
        public int[] CardBonus = new int[6];
        public int[] SkillBonus = new int[6];
        public int Str => Total[0];
        public int Agi => Total[1];
        public int Vit => Total[2];
        public int Int => Total[3];
        public int Dex => Total[4];
        public int Luk => Total[5];
        public float BonusHp, BonusSp, BonusStamina, BonusCarry;
        /// <summary>
        /// Keyed by weapon skill type, each entry holds a summed raw percentage, which
        /// WeaponMastery converts to a fraction.
        /// </summary>
        public readonly Dictionary<Skills.SkillType, float> WeaponBonus = new Dictionary<Skills.SkillType, float>();
        public float SkillDamageBonus;
        public float MarkedDamageBonus;
        /// <summary>
        /// Multipliers start at 1, so a RoStats that was never filled by Compute has neutral
        /// values.
        /// </summary>
        public float CooldownMult = 1f, PotionMult = 1f, AttackSpeedMult = 1f, DrawSpeedMult = 1f;
        public float MeleeMult = 1f, RangedMult = 1f, MagicMult = 1f, HealMult = 1f, SongMult = 1f;
        public float HpRegenMult = 1f, SpRegenMult = 1f, MoveSpeedMult = 1f;
        public float StaminaCostMult = 1f, SpCostMult = 1f, ExpMult = 1f, ZenyMult = 1f;
        /// <summary>
        /// RefineBonus stays a raw percentage sum, while Compute stores Discount and Overcharge as
        /// fractions.
        /// </summary>
        public float RefineBonus, Discount, Overcharge;
        public RagnarokValheim.Data.RelicDef Relic;
        public float DoubleAttackChance, TripleAttackChance, SnatchChance;
        public Dictionary<string, int> EquippedSets = new Dictionary<string, int>();
        public List<Cards.ComboDef> ActiveCombos = new List<Cards.ComboDef>();
        public readonly Dictionary<Character.Faction, float> VsFaction = new Dictionary<Character.Faction, float>();
        public readonly Dictionary<Character.Faction, float> ResistFaction = new Dictionary<Character.Faction, float>();
        public float CritChance, Flee, PerfectDodge, DamageReduction, CritDamageBonus;
        /// <summary>
        /// These element add and resist values are fractions because Apply divides each value by
        /// 100 as it adds it, so an effect of 15 becomes 0.15.
        /// </summary>
        public float AddFire, AddFrost, AddPoison, AddLightning, AddSpirit;
        public float ResistFire, ResistFrost, ResistPoison, ResistLightning;
        /// <summary>
        /// Set from each equipped item that carries a parsable ro_ward entry, so a later item
        /// overrides an earlier one.
        /// </summary>
        public Element Ward;
        public float BlockChance;
        /// <summary>
        /// Running totals for a single Compute call, kept in percent points until the final
        /// derivation step divides them by 100 or clamps them.
        /// </summary>
        private class Acc
        {
            public float hpPct, spPct, hpFlat, spFlat, stamFlat;
            public float dmg, melee, ranged, magic, crit, flee;
            public float hpRegen, spRegen, move, carry;
            public float exp, zeny, stamCost, spCost, dred;
            public float block, cooldown, potion, refine, discount, overcharge;
            public float dbl, triple, critDmg, snatch;
            public float aspd, draw, heal, song, skillDmg, marked;
        }
        /// <summary>
        /// Multiplies the effect value by k, which is 1 for gear and the skill level for
        /// level-scaled skills, and adds the result to its target. Stat points are rounded on each
        /// call, so Value 1.5 with k 3 gives v 4.5, which Mathf.RoundToInt turns into 4. statTarget
        /// lets the caller choose whether stat points count as card or skill bonus. Effect types
        /// without a case here are ignored.
        /// </summary>
        private static void Apply(RoStats s, Acc a, CardEffect e, float k, int[] statTarget)
        {
            float v = e.Value * k;
            switch (e.Type)
            {
                case Fx.Str: statTarget[0] += Mathf.RoundToInt(v); break;
                case Fx.Agi: statTarget[1] += Mathf.RoundToInt(v); break;
                case Fx.Vit: statTarget[2] += Mathf.RoundToInt(v); break;
                case Fx.Int: statTarget[3] += Mathf.RoundToInt(v); break;
                case Fx.Dex: statTarget[4] += Mathf.RoundToInt(v); break;
                case Fx.Luk: statTarget[5] += Mathf.RoundToInt(v); break;
                // AllStats adds the same rounded amount to all six indices.
                case Fx.AllStats: for (int i = 0; i < 6; i++) statTarget[i] += Mathf.RoundToInt(v); break;
                case Fx.MaxHpPct: a.hpPct += v; break;
                case Fx.MaxSpPct: a.spPct += v; break;
                case Fx.MaxHpFlat: a.hpFlat += v; break;
                case Fx.MaxSpFlat: a.spFlat += v; break;
                case Fx.StaminaFlat: a.stamFlat += v; break;
                case Fx.DamagePct: a.dmg += v; break;
                case Fx.MeleePct: a.melee += v; break;
                case Fx.RangedPct: a.ranged += v; break;
                case Fx.MagicPct: a.magic += v; break;
                // Faction effects bypass the accumulator and are summed per faction, as
                // percentages, directly on s.
                case Fx.VsFactionPct: Add(s.VsFaction, e.Faction, v); break;
                case Fx.ResistFactionPct: Add(s.ResistFaction, e.Faction, v); break;
                case Fx.CritPct: a.crit += v; break;
                case Fx.FleePct: a.flee += v; break;
                // Element effects also bypass the accumulator and are added to s already converted
                // to fractions.
                case Fx.AddFirePct: s.AddFire += v / 100f; break;
                case Fx.AddFrostPct: s.AddFrost += v / 100f; break;
                case Fx.AddPoisonPct: s.AddPoison += v / 100f; break;
                case Fx.AddLightningPct: s.AddLightning += v / 100f; break;
                case Fx.AddSpiritPct: s.AddSpirit += v / 100f; break;
                case Fx.ResistFirePct: s.ResistFire += v / 100f; break;
                case Fx.ResistFrostPct: s.ResistFrost += v / 100f; break;
                case Fx.ResistPoisonPct: s.ResistPoison += v / 100f; break;
                case Fx.ResistLightningPct: s.ResistLightning += v / 100f; break;
                case Fx.HpRegenPct: a.hpRegen += v; break;
                case Fx.SpRegenPct: a.spRegen += v; break;
                case Fx.MoveSpeedPct: a.move += v; break;
                case Fx.CarryWeight: a.carry += v; break;
                case Fx.ExpPct: a.exp += v; break;
                case Fx.ZenyPct: a.zeny += v; break;
                case Fx.StaminaCostPct: a.stamCost += v; break;
                case Fx.SpCostPct: a.spCost += v; break;
                case Fx.DamageReductionPct: a.dred += v; break;
                // Weapon effects are summed per skill type on s.WeaponBonus.
                case Fx.WeaponPct: AddW(s, e.Weapon, v); break;
                case Fx.BlockPct: a.block += v; break;
                case Fx.CooldownPct: a.cooldown += v; break;
                case Fx.PotionPct: a.potion += v; break;
                case Fx.RefinePct: a.refine += v; break;
                case Fx.DiscountPct: a.discount += v; break;
                case Fx.OverchargePct: a.overcharge += v; break;
                case Fx.DoubleAttackPct: a.dbl += v; break;
                case Fx.TripleAttackPct: a.triple += v; break;
                case Fx.CritDamagePct: a.critDmg += v; break;
                case Fx.SnatchPct: a.snatch += v; break;
                case Fx.AttackSpeedPct: a.aspd += v; break;
                case Fx.DrawSpeedPct: a.draw += v; break;
                case Fx.HealPct: a.heal += v; break;
                case Fx.SongDurationPct: a.song += v; break;
                case Fx.SkillDamagePct: a.skillDmg += v; break;
                case Fx.MarkedDamagePct: a.marked += v; break;
            }
        }
        /// <summary>
        /// A missing key returns 0, and a stored percent sum becomes a fraction, so 25 becomes
        /// 0.25.
        /// </summary>
        public float WeaponMastery(Skills.SkillType t) => WeaponBonus.TryGetValue(t, out var v) ? v / 100f : 0f;
        public float FactionBonus(Character.Faction f) => VsFaction.TryGetValue(f, out var v) ? v / 100f : 0f;
        public float FactionResist(Character.Faction f) => ResistFaction.TryGetValue(f, out var v) ? v / 100f : 0f;

        /// <summary>
        /// All sources must be applied before Total and the derived values are calculated, because
        /// that final step reads both the bonus arrays and the accumulator.
        /// </summary>
        public static RoStats Compute(RoData d, Player player)
        {
            RoStats s = new RoStats();
            Acc a = new Acc();
            var job = d.Job;
            // Job bonus grows linearly with job level using integer division: with MaxJobBonus 10,
            // a tier maximum of 50 and JobLevel 25 the bonus is 250 / 50 = 5, and JobLevel 7 gives
            // 70 / 50 = 1. A tier maximum of 0 gives 0.
            int jMax = Progression.MaxJobLevelByTier[job.Tier];
            for (int i = 0; i < 6; i++)
                s.JobBonus[i] = jMax > 0 ? job.MaxJobBonus[i] * d.JobLevel / jMax : 0;

            // Uses Unity's object truth test, so a missing or destroyed player skips every
            // gear-based source.
            if (player)
            {
                var sets = new Dictionary<string, int>();
                var inv = player.GetInventory();
                foreach (var item in inv.GetEquippedItems())
                {
                    if (item.m_customData != null && item.m_customData.TryGetValue("ro_ward", out string ward))
                    {
                        // If Enum.Parse rejects the stored ward text, the exception is swallowed
                        // and Ward keeps its previous value.
                        try { s.Ward = (Element)System.Enum.Parse(typeof(Element), ward); } catch (System.Exception) { }
                    }
                    if (item.m_customData != null)
                    {
                        // Runes and enchantments are read from the item's custom data, and both
                        // count toward CardBonus.
                        if (item.m_customData.TryGetValue("ro_rune", out string rid) &&
                            ClassGear.RuneByItem.TryGetValue(rid, out var r))
                            foreach (var fx in r.Effects) Apply(s, a, fx, 1f, s.CardBonus);
                        if (item.m_customData.TryGetValue("ro_ench", out string ench))
                            foreach (var fx in ClassGear.Parse(ench)) Apply(s, a, fx, 1f, s.CardBonus);
                    }
                    foreach (var cid in EquipData.GetCards(item))
                        if (Cards.ByItem.TryGetValue(cid, out var cd))
                            foreach (var fx in cd.Effects) Apply(s, a, fx, 1f, s.CardBonus);
                    // Equipment definitions are found by the drop prefab's name, and ClassEffects
                    // apply only when the item's family matches the job's synergy family.
                    if (item.m_dropPrefab != null && Equipment.ById.TryGetValue(item.m_dropPrefab.name, out var ed))
                    {
                        foreach (var fx in ed.Effects) Apply(s, a, fx, 1f, s.CardBonus);
                        if (ed.ClassEffects != null && ed.Family == Synergy.FamilyOf(d.JobId))
                            foreach (var fx in ed.ClassEffects) Apply(s, a, fx, 1f, s.CardBonus);
                        // Counts equipped pieces per set id for the set pass further down.
                        if (ed.SetId != null)
                        {
                            sets.TryGetValue(ed.SetId, out int c);
                            sets[ed.SetId] = c + 1;
                        }
                    }
                }
                // A second pass gathers every equipped card id into a set, so the combo check is a
                // membership test and duplicate cards count once.
                var equippedCardIds = new HashSet<string>();
                foreach (var item in inv.GetEquippedItems())
                {
                    foreach (var cid in EquipData.GetCards(item))
                        equippedCardIds.Add(cid);
                }
                s.ActiveCombos.Clear();
                // A combo becomes active only when a card with id "RO_Card_" plus the monster name
                // is equipped for each listed monster, so a combo with an empty monster list is
                // always active.
                foreach (var combo in Cards.Combos)
                {
                    bool ok = true;
                    foreach (var m in combo.Monsters)
                        if (!equippedCardIds.Contains("RO_Card_" + m)) { ok = false; break; }
                    if (ok)
                    {
                        s.ActiveCombos.Add(combo);
                        foreach (var fx in combo.Effects) Apply(s, a, fx, 1f, s.CardBonus);
                    }
                }

                foreach (var kv in sets)
                {
                    var def = Equipment.Sets[kv.Key];
                    // A set with a family applies only to jobs of that family, and a null family
                    // applies to every job. Two pieces grant Bonus2, and four pieces grant both
                    // Bonus2 and Bonus4.
                    if (def.Family != null && def.Family != Synergy.FamilyOf(d.JobId)) continue;
                    if (kv.Value >= 2) foreach (var fx in def.Bonus2) Apply(s, a, fx, 1f, s.CardBonus);
                    if (kv.Value >= 4) foreach (var fx in def.Bonus4) Apply(s, a, fx, 1f, s.CardBonus);
                }
                // EquippedSets keeps the raw piece counts, including those of sets skipped by the
                // family check.
                s.EquippedSets = sets;
            }
            // Album bonuses apply even when no player is given.
            foreach (var fx in Journal.AlbumBonus())
                Apply(s, a, fx, 1f, s.CardBonus);
            s.Relic = player ? Relics.ActiveFor(player, d) : null;
            if (s.Relic != null)
                foreach (var fx in s.Relic.Effects) Apply(s, a, fx, 1f, s.CardBonus);
            if (player)
                foreach (var fx in Synergy.For(player))
                    Apply(s, a, fx, 1f, s.CardBonus);
            // Passive effects scale with the learned level, and BuffFx scales with the buff level,
            // while BuffFlatFx is applied once at any level above 0. A level 3 buff with Value 10
            // therefore gives 30 through BuffFx but 10 through BuffFlatFx.
            foreach (var c in SkillDefs.All)
            {
                if (c.PassiveFx != null)
                {
                    int l = SkillSystem.Level(c.Id);
                    if (l > 0) foreach (var fx in c.PassiveFx) Apply(s, a, fx, l, s.SkillBonus);
                }
                if (c.BuffFx != null || c.BuffFlatFx != null)
                {
                    int l = SkillSystem.BuffLevel(c.Id);
                    if (l > 0)
                    {
                        if (c.BuffFx != null) foreach (var fx in c.BuffFx) Apply(s, a, fx, l, s.SkillBonus);
                        if (c.BuffFlatFx != null) foreach (var fx in c.BuffFlatFx) Apply(s, a, fx, 1, s.SkillBonus);
                    }
                }
            }
            // Each sphere adds 3 percent melee damage.
            a.melee += 3f * SkillSystem.Spheres;
            // Every derived value below reads the stats through Total, which is why it is summed
            // only after all sources.
            for (int i = 0; i < 6; i++) s.Total[i] = d.Stats[i] + s.JobBonus[i] + s.CardBonus[i] + s.SkillBonus[i];
            float offenseScale = RoConfig.OffenseStatScale.Value, defenseScale = RoConfig.DefenseStatScale.Value;
            int lv = d.BaseLevel;
            // Level times job factor times the configured amount per level, raised by 1 percent
            // per Vit. Level 10, factor 1, 5 per level and Vit 20 give 50 * 1.2 = 60, and with
            // hpPct 10 and hpFlat 5 the next line gives 66 + 5 = 71.
            s.BonusHp = lv * job.HpFactor * RoConfig.HpPerLevel.Value * (1f + s.Vit / 100f);
            s.BonusHp = s.BonusHp * (1f + a.hpPct / 100f) + a.hpFlat;
            // SP follows the same order as HP: base plus level part, Int scaling, then a flat
            // amount per Int, then percentage, then flat bonuses.
            s.BonusSp = (RoConfig.SpBase.Value + lv * job.SpFactor * RoConfig.SpPerLevel.Value) * (1f + s.Int / 100f) + s.Int * RoConfig.SpPerInt.Value;
            s.BonusSp = s.BonusSp * (1f + a.spPct / 100f) + a.spFlat;
            s.BonusStamina = s.Agi * 0.3f + a.stamFlat;
            s.BonusCarry = s.Str * 2f + job.ExtraCarry + a.carry;
            float generalDamage = a.dmg / 100f;
            // A primary stat plus a smaller share of a secondary stat forms a percentage scaled by
            // OffenseStatScale, and general and type-specific percentages are added unscaled.
            s.MeleeMult = 1f + (StatDamage(s.Str) + s.Dex * 0.2f) / 100f * offenseScale + generalDamage + a.melee / 100f;
            s.RangedMult = 1f + (StatDamage(s.Dex) + s.Str * 0.1f) / 100f * offenseScale + generalDamage + a.ranged / 100f;
            s.MagicMult = 1f + (StatDamage(s.Int) + s.Dex * 0.1f) / 100f * offenseScale + generalDamage + a.magic / 100f;
            // Crit starts at 1 percent and adds 0.3 per Luk plus gear, clamped to 0..1, so Luk 30
            // with crit 5 gives (1 + 9 + 5) / 100 = 0.15.
            s.CritChance = Mathf.Clamp01((1f + s.Luk * 0.3f + a.crit) / 100f);
            s.CritDamageBonus = s.Luk * 0.004f + a.critDmg / 100f;
            // Flee and the Vit part of damage reduction are capped by config values, and perfect
            // dodge is capped at 0.15.
            s.Flee = Mathf.Min(RoConfig.MaxFlee.Value, (s.Agi * 0.2f + a.flee) / 100f * defenseScale);
            s.PerfectDodge = Mathf.Min(0.15f, s.Luk * 0.1f / 100f * defenseScale);
            s.DamageReduction = Mathf.Min(RoConfig.MaxVitReduction.Value, s.Vit * 0.25f / 100f * defenseScale) + a.dred / 100f;
            // The total after adding gear reduction is clamped to 0..0.6.
            s.DamageReduction = Mathf.Clamp(s.DamageReduction, 0f, 0.6f);
            s.BlockChance = Mathf.Clamp(a.block / 100f, 0f, 0.5f);
            s.HpRegenMult = 1f + (s.Vit * 0.25f + a.hpRegen) / 100f;
            s.SpRegenMult = 1f + (s.Int * 0.25f + a.spRegen) / 100f;
            // Move speed never drops below half, and attack and draw speed stay between 0.5 and
            // their configured maxima.
            s.MoveSpeedMult = Mathf.Max(0.5f, 1f + a.move / 100f);
            s.AttackSpeedMult = Mathf.Clamp(1f + (s.Agi * RoConfig.AspdPerAgi.Value + a.aspd) / 100f, 0.5f, RoConfig.MaxAttackSpeed.Value);
            s.DrawSpeedMult = Mathf.Clamp(1f + (s.Agi * RoConfig.DrawPerAgi.Value + a.draw) / 100f, 0.5f, RoConfig.MaxDrawSpeed.Value);
            // Agi cuts stamina cost by 0.3 percent per point and Dex cuts SP cost by 0.2 percent
            // per point, gear percentages are added, and both have a floor of 0.3, so Agi 100
            // alone gives 0.7.
            s.StaminaCostMult = Mathf.Max(0.3f, 1f - s.Agi * 0.003f + a.stamCost / 100f);
            s.SpCostMult = Mathf.Max(0.3f, 1f - s.Dex * 0.002f + a.spCost / 100f);
            // Clamped to 0.4..2, so any cooldown total of -60 or lower gives 0.4.
            s.CooldownMult = Mathf.Clamp(1f + a.cooldown / 100f, 0.4f, 2f);
            s.PotionMult = 1f + a.potion / 100f;
            s.RefineBonus = a.refine;
            s.Discount = Mathf.Clamp(a.discount / 100f, 0f, 0.5f);
            s.Overcharge = a.overcharge / 100f;
            s.DoubleAttackChance = a.dbl / 100f;
            s.HealMult = 1f + a.heal / 100f;
            s.SongMult = 1f + a.song / 100f;
            s.SkillDamageBonus = a.skillDmg / 100f;
            s.MarkedDamageBonus = a.marked / 100f;
            s.TripleAttackChance = a.triple / 100f;
            s.SnatchChance = a.snatch / 100f;
            s.ExpMult = 1f + a.exp / 100f;
            s.ZenyMult = 1f + a.zeny / 100f;
            return s;
        }
        /// <summary>
        /// Half a point per stat plus a quadratic term: stat 50 gives 25 + 5 * 5 * 0.3 = 32.5.
        /// </summary>
        private static float StatDamage(int stat) => stat * 0.5f + (stat / 10f) * (stat / 10f) * 0.3f;

        /// <summary>
        /// Adds to the existing entry and treats a missing faction as 0.
        /// </summary>
        private static void Add(Dictionary<Character.Faction, float> dict, Character.Faction f, float v)
        {
            dict.TryGetValue(f, out float c);
            dict[f] = c + v;
        }
        /// <summary>
        /// Uses the same summing rule per weapon skill type.
        /// </summary>
        private static void AddW(RoStats s, Skills.SkillType t, float v)
        {
            s.WeaponBonus.TryGetValue(t, out float c);
            s.WeaponBonus[t] = c + v;
        }
    }
}
