/*
 * Harmony patches that reshape combat numbers from the local player's stats. For outgoing hits by
 * the local player, the Character.Damage prefix builds one multiplier from class, mastery,
 * faction, buffs, procs, crits and element matchups, then scales the whole hit once. For hits on
 * the local player, the RPC_Damage prefix runs nullify, counter, block, miss and dodge checks,
 * enemy scaling, reductions and a barrier, and can drop the hit. EnemyScaling supplies biome,
 * group-size and difficulty multipliers, used both for enemy damage there and for enemy max health
 * through a SetupMaxHealth patch. Item patches scale weapon damage, armor and shield block power
 * by refine level.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Patches
{
    /// <summary>
    /// Patches the sending side of a hit, so whatever is written into hit here is what RPC_Damage
    /// later receives.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    static class OutgoingDamagePatch
    {
        /// <summary>
        /// Earliest time the next weakness popup may show, which limits it to one every 1.5 seconds
        /// across all targets.
        /// </summary>
        private static float _nextElemText;
        /// <summary>
        /// Set when a hit crits and cleared before Prefix returns, so the crit text can show the
        /// final total once every modifier is in.
        /// </summary>
        private static bool _crit;

        // skills that trigger the Lex Aeterna combo on a marked target
        static readonly HashSet<string> Combos = new HashSet<string>
        {
            "Envenom", "SandAttack", "LowStrike", "SonicBlow", "Grimtooth",
            "CrossImpact", "RollingCutter", "CrossRipperSlasher", "CounterSlash", "BackStab", "Raid",
        };

        /// <summary>
        /// Only non-player targets hit by the local player are changed. Additive bonuses are summed
        /// first, then multiplicative procs stack on the running total, so order matters: a base of
        /// 1.2 plus a tier 2 own-weapon bonus of 0.1 gives 1.3, and a Double Attack then makes it
        /// 2.6.
        /// </summary>
        static void Prefix(Character __instance, HitData hit)
        {
            if (hit == null || __instance == null || __instance.IsPlayer()) return;

            Character attacker = hit.GetAttacker();
            if (!RoPlayer.IsLocal(attacker) || RoPlayer.Stats == null) return;

            RoStats s = RoPlayer.Stats;
            JobDef job = RoPlayer.Data.Job;

            // Base multiplier by attack kind. Magic uses MagicMult, or the better of magic and
            // ranged while the music boost lasts. Ranged flags and bow or crossbow skills use
            // RangedMult, and everything else uses MeleeMult.
            float mult;
            if (hit.m_skill == Skills.SkillType.ElementalMagic || hit.m_skill == Skills.SkillType.BloodMagic)
                mult = Time.time < SkillSystem.MusicBoostUntil ? Mathf.Max(s.MagicMult, s.RangedMult) : s.MagicMult;
            else if (hit.m_ranged || hit.m_skill == Skills.SkillType.Bows || hit.m_skill == Skills.SkillType.Crossbows)
                mult = s.RangedMult;
            else
                mult = s.MeleeMult;

            bool isMagic = hit.m_skill == Skills.SkillType.ElementalMagic || hit.m_skill == Skills.SkillType.BloodMagic;
            // Physical here means melee: not magic and not ranged. The remaining case, ranged and
            // not magic, is what counts as a ranged hit for the journal and for the Oratio combo.
            bool isPhysical = !isMagic && !hit.m_ranged
                              && hit.m_skill != Skills.SkillType.Bows
                              && hit.m_skill != Skills.SkillType.Crossbows;
            // journey: hits with a bow/crossbow count for the ranged quest
            if (!isMagic && !isPhysical)
                Journal.Add("rangedhit");

            // class identity: own-weapon tier bonus stacks on top of the global mult
            if (job.Tier > 0 && System.Array.IndexOf(job.Weapons, hit.m_skill) >= 0)
                mult += 0.05f * job.Tier;

            // weapon mastery: each skill levels with its own weapon
            mult += s.WeaponMastery(hit.m_skill);

            // dungeon faction: bonus damage vs the faction's own members
            mult += s.FactionBonus(__instance.GetFaction());

            // provoke / mark: makes the target take more
            mult += SkillSystem.ProvokeBonus(__instance);

            // next-attack skills (and empowered strikes) apply to physical only
            bool gemBoost = isMagic && Time.time < SkillSystem.GemBoostUntil;

            // A pending next-attack effect multiplies and adds flat damage only on melee hits. Any
            // physical part of the added damage also feeds physBase, and with it the elemental
            // shares computed below.
            if (isPhysical && SkillSystem.HasPending)
            {
                mult *= SkillSystem.PendingMult;
                hit.m_damage.Add(SkillSystem.PendingAdd);
            }

            // shadow skills: Hiding/Cloaking/Exceed grant a surprise
            // bonus on the next physical hit and break into it.
            bool shadowStrike = false;
            // Each stealth buff is consumed by the first melee hit, and all three stack if active
            // together: Cloaking 5 gives x2.0 and Hiding 5 gives x1.4, for x2.8 in total.
            int cloak = SkillSystem.BuffLevel("Cloaking");
            if (isPhysical && cloak > 0)
            {
                shadowStrike = true;
                mult *= 1.5f + 0.1f * cloak;
                SkillSystem.EndBuff("Cloaking");
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.8f, "Emboscada!", false);
            }
            int exceed = SkillSystem.BuffLevel("CloakingExceed");
            if (isPhysical && exceed > 0)
            {
                shadowStrike = true;
                mult *= 1.6f + 0.08f * exceed;
                SkillSystem.EndBuff("CloakingExceed");
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.8f, "Golpe das sombras!", false);
            }
            int hiding = SkillSystem.BuffLevel("Hiding");
            if (isPhysical && hiding > 0)
            {
                shadowStrike = true;
                mult *= 1.2f + 0.04f * hiding;
                SkillSystem.EndBuff("Hiding");
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.8f, "Das sombras!", false);
            }

            // Triple Blow: unarmed/club hits have a chance to land a triple strike.
            if (isPhysical && (hit.m_skill == Skills.SkillType.Unarmed || hit.m_skill == Skills.SkillType.Clubs)
                && UnityEngine.Random.value < s.TripleAttackChance)
            {
                // Triple Blow multiplies rather than adds, so it compounds with the stealth
                // multipliers above.
                mult *= 2.5f;
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.8f, "Ataque Triplo!", false);
            }

            // Steal-type auras snatch a small chance per physical hit.
            if (isPhysical && s.SnatchChance > 0f && UnityEngine.Random.value < s.SnatchChance)
                SkillEffects.StealFrom(__instance, 1f, true);

            // AutoBerserk skill — when low on HP, wrath adds damage.
            if (isPhysical && SkillSystem.Level("AutoBerserk") > 0 && attacker.GetHealthPercentage() < 0.25f)
                mult += 0.30f;

            // Double Attack passive: chance to deal extra damage on a knife hit
            if (isPhysical && hit.m_skill == Skills.SkillType.Knives
                && UnityEngine.Random.value < s.DoubleAttackChance)
            {
                mult *= 2f;
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 0.8f, "Ataque Duplo!", false);
            }

            // elemental add-ons: a share of the physical damage as extra elemental damage
            float physBase = hit.m_damage.m_blunt + hit.m_damage.m_slash + hit.m_damage.m_pierce;
            // Shares are taken from the physical damage before the multiplier is applied, and then
            // scaled along with every other type by the final Modify.
            hit.m_damage.m_fire += physBase * s.AddFire;
            hit.m_damage.m_frost += physBase * s.AddFrost;
            hit.m_damage.m_poison += physBase * s.AddPoison;
            hit.m_damage.m_lightning += physBase * s.AddLightning;
            // The spirit share is routed through SkillEffects.Holy and added as damage types
            // instead of being written into one field.
            hit.m_damage.Add(SkillEffects.Holy(physBase * s.AddSpirit));

            // combos: shadow strikes crit, and a marked target takes combo bursts
            bool combo = shadowStrike && s.Relic != null && s.Relic.ShadowCrit;
            // A combo skill used within the last 1.5 seconds on a Lex Aeterna target multiplies by
            // 1.5 and clears the mark, so each mark boosts only one hit.
            if (Combos.Contains(SkillSystem.LastSkillId)
                && Time.time - SkillSystem.LastSkillTime < 1.5f
                && SkillSystem.HasMarkKind(__instance, "Lex Aeterna"))
            {
                mult *= 1.5f;
                SkillSystem.ClearMarkKind(__instance, "Lex Aeterna");
                if (DamageText.instance != null)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 1.4f, "Combo: Sentença!", false);
            }
            // While an Oratio mark lasts, every ranged hit on that target becomes a guaranteed
            // crit, and the popup shows on roughly 30% of them.
            if (!isMagic && !isPhysical && SkillSystem.HasMarkKind(__instance, "Oratio"))
            {
                combo = true;
                if (DamageText.instance != null && UnityEngine.Random.value < 0.3f)
                    DamageText.instance.ShowText(DamageText.TextType.Bonus,
                        hit.m_point + Vector3.up * 1.4f, "Combo: Oração!", false);
            }

            // Guaranteed crits, from a shadow strike with a ShadowCrit relic or from Oratio, skip
            // the roll; otherwise CritChance is rolled. The factor is the configured multiplier
            // plus the bonus, so 1.5 + 0.2 multiplies by 1.7.
            if (combo || UnityEngine.Random.value < s.CritChance)
            {
                mult *= RoConfig.CritMultiplier.Value + s.CritDamageBonus;
                Journal.Add("crit");
                _crit = true;
            }

            // elements: weapon oil / dominant damage type vs resist table
            Element atk = AttackElement(hit, isMagic);
            // The resisting element comes from the target's prefab name, so every instance of a
            // prefab shares it.
            Element res = Elements.Of(Utils.GetPrefabName(__instance.gameObject));
            float factor = Elements.Factor(atk, res);

            // Only weaknesses, a factor above 1 with a small tolerance, get a popup. Resisted hits
            // still scale by the factor without any text.
            if (factor > 1.001f && DamageText.instance != null
                && UnityEngine.Time.time > _nextElemText)
            {
                _nextElemText = UnityEngine.Time.time + 1.5f;
                DamageText.instance.ShowText(DamageText.TextType.Bonus,
                    hit.m_point + UnityEngine.Vector3.up * 1.1f,
                    "FRAQUEZA! " + Elements.Name(atk) + " +" + Mathf.RoundToInt((factor - 1f) * 100f) + "%", false);
            }

            mult *= factor;

            // per-monster damage-taken modifier
            mult *= MonsterMods.Taken(__instance);

            // Applies to any hit within 1.5 seconds of the last skill use, not just the skill's
            // own hit.
            if (s.SkillDamageBonus > 0f && Time.time - SkillSystem.LastSkillTime < 1.5f)
                mult *= 1f + s.SkillDamageBonus;

            // ProvokeBonus is reused here as a marked-target test, so a provoked target gets both
            // the additive bonus above and this multiplier.
            if (s.MarkedDamageBonus > 0f
                && (SkillSystem.ProvokeBonus(__instance) > 0f
                    || SkillSystem.HasMarkKind(__instance, "Lex Aeterna")
                    || SkillSystem.HasMarkKind(__instance, "Oratio")))
                mult *= 1f + s.MarkedDamageBonus;

            // gems empower magic while the boost lasts
            if (gemBoost)
                mult *= 1.25f;

            // Scales every damage type at once, with the multiplier floored at 0.1 so no
            // combination of factors can push a hit below a tenth or to zero.
            hit.m_damage.Modify(Mathf.Max(0.1f, mult));

            // blade skills leave a bleed DoT behind
            if (!isMagic && s.Relic != null && s.Relic.Bleed > 0f
                && Time.time - SkillSystem.LastSkillTime < 1.5f
                && RagnarokValheim.Data.Relics.BladeSkills.Contains(SkillSystem.LastSkillId))
            {
                // Bleed is taken from the physical damage after multiplication and added as poison
                // without further scaling: 200 physical with Bleed 0.2 adds 40 poison. Ranged hits
                // qualify as well, since only magic is excluded.
                float bleed = (hit.m_damage.m_blunt + hit.m_damage.m_slash + hit.m_damage.m_pierce) * s.Relic.Bleed;
                if (bleed > 0f)
                {
                    hit.m_damage.m_poison += bleed; // vanilla poison tick = lasting DoT
                    if (DamageText.instance != null && UnityEngine.Random.value < 0.4f)
                        DamageText.instance.ShowText(DamageText.TextType.Bonus,
                            hit.m_point + Vector3.up * 1.2f, "Sangramento!", false);
                }
            }

            // The crit text shows the final total, bleed included, and the flag is then reset for
            // the next hit.
            if (_crit && DamageText.instance != null)
                DamageText.instance.ShowText(DamageText.TextType.Bonus,
                    hit.m_point + Vector3.up * 0.6f, "CRÍTICO! " + hit.GetTotalDamage().ToString("0"), false);
            _crit = false;

            // Measure records the total after every modifier from this prefix.
            Core.Measure.Dealt(__instance, hit.GetTotalDamage());

            // on-hit state effects
            Core.States.OnHit(__instance);
        }

        /// <summary>
        /// For non-magic hits, an oil on the local player's current weapon wins. Otherwise the
        /// largest elemental type wins only if it exceeds 10% of the total, and ties keep the
        /// earlier check in the order fire, frost, lightning, poison, spirit. A hit of 100 total
        /// with 8 fire stays Neutro.
        /// </summary>
        private static Element AttackElement(HitData hit, bool magic)
        {
            Player p = Player.m_localPlayer;
            if (!magic && p != null)
            {
                Element oil = Elements.OfWeapon(p.GetCurrentWeapon());
                if (oil != Element.Neutro) return oil;
            }

            // no oil: the element that actually dominates the hit
            HitData.DamageTypes d = hit.m_damage;
            float total = d.GetTotalDamage();
            if (total <= 0f) return Element.Neutro;

            Element best = Element.Neutro;
            float bestVal = total * 0.1f;
            if (d.m_fire > bestVal) { best = Element.Fogo; bestVal = d.m_fire; }
            if (d.m_frost > bestVal) { best = Element.Agua; bestVal = d.m_frost; }
            if (d.m_lightning > bestVal) { best = Element.Vento; bestVal = d.m_lightning; }
            if (d.m_poison > bestVal) { best = Element.Veneno; bestVal = d.m_poison; }
            if (d.m_spirit > bestVal) { best = Element.Sagrado; bestVal = d.m_spirit; }
            return best;
        }
    }

    /// <summary>
    /// Returning false skips the original RPC_Damage and drops the hit entirely. Returning true
    /// lets the possibly modified hit through.
    /// </summary>
    [HarmonyPatch(typeof(Character), "RPC_Damage")]
    static class IncomingDamagePatch
    {
        // RPC_Damage is the receiving end of Character.Damage — it runs
        // where the hit character is owned.
        static bool Prefix(Character __instance, HitData hit)
        {
            // Only the local player as victim is handled, and a dead player passes through
            // unmodified.
            if (hit == null || !RoPlayer.IsLocal(__instance) || RoPlayer.Stats == null) return true;
            if (__instance.IsDead()) return true;

            RoStats s = RoPlayer.Stats;
            Character attacker = hit.GetAttacker();

            // All avoidance, scaling, reduction and barrier steps apply only to non-player
            // attackers. Hits from players, or hits with no attacker, go straight to the elemental
            // resists below.
            if (attacker != null && !attacker.IsPlayer())
            {
                // Pneuma nullifies a ranged hit outright
                if (hit.m_ranged && SkillSystem.BuffLevel("Pneuma") > 0)
                {
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Immune,
                            hit.m_point, "Pneuma", true);
                    return false;
                }

                // CounterAttack: a counter that reflects a melee blow.
                int counterLvl = SkillSystem.BuffLevel("CounterAttack");
                // CounterAttack is consumed by the first melee hit, which it cancels, and it
                // retaliates using the buff level.
                if (counterLvl > 0 && !hit.m_ranged)
                {
                    SkillSystem.EndBuff("CounterAttack");
                    SkillEffects.Counter(attacker, counterLvl);
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Blocked,
                            hit.m_point, "Contra-Ataque!", true);
                    return false;
                }

                // chance to block the hit outright
                if (s.BlockChance > 0f && UnityEngine.Random.value < s.BlockChance)
                {
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Blocked,
                            hit.m_point, "Defesa!", true);
                    return false;
                }

                // enemy damage scaling (biome, group, difficulty) and weaken debuffs
                if (!attacker.IsTamed())
                {
                    // The y component of ForCharacter is the enemy damage multiplier, applied here
                    // before the miss and dodge rolls and before the player's reductions.
                    float dmgMult = EnemyScaling.ForCharacter(attacker).y * SkillSystem.WeakenFactor(attacker);
                    hit.ApplyModifier(dmgMult); // multiplies blunt and slash alike
                }

                // Blind: the attack can whiff outright — half the hits do nothing
                if (States.Has(attacker, "blind") && UnityEngine.Random.value < 0.5f)
                {
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Normal,
                            hit.m_point, "Errou!", true);
                    return false;
                }

                // Curse: strikes from cursed monsters hit softer
                if (States.Has(attacker, "curse"))
                    hit.ApplyModifier(0.75f);

                // recently hit → current cast is delayed
                SkillSystem.DelayCast();

                // dodge: flee/perfect-dodge chance, capped at 50%
                float dodge = Mathf.Min(0.5f, s.Flee + s.PerfectDodge);
                // Dodge is flee plus perfect dodge capped at 50%, so 0.3 + 0.3 gives 0.5.
                // DelayCast has already run above, so even a dodged hit delays casting, while the
                // idle-timer reset below only happens for hits that get past this roll.
                if (Random.value < dodge)
                {
                    if (DamageText.instance != null)
                        DamageText.instance.ShowText(DamageText.TextType.Normal,
                            hit.m_point, "Esquiva!", true);
                    return false;
                }

                // mob hits reset the out-of-combat idle timer
                RoTicker.LastDamageTime = Time.time;

                // damage reduction: flat % plus faction resist
                float reduce = s.DamageReduction + s.FactionResist(attacker.GetFaction());
                // The clamp keeps at least 10% of the hit and stops a negative reduction from
                // amplifying it. A reduction of 0.6 plus a faction resist of 0.4 leaves 0.1.
                hit.ApplyModifier(Mathf.Clamp(1f - reduce, 0.1f, 1f));

                // monster affix: vampiric members siphon back from their hits
                if (MonsterMods.Affix(attacker) == EliteAffix.Vampirico)
                {
                    // The drain uses the damage after reductions but before Kyrie and the
                    // elemental resists.
                    float drain = hit.GetTotalDamage() * 0.3f;
                    if (drain > 0f) attacker.Heal(drain, true);
                }

                // Kyrie pool: barrier absorbing the hit
                if (SkillSystem.KyriePool > 0f && SkillSystem.BuffLevel("Kyrie") > 0)
                {
                    float dmg = hit.GetTotalDamage();
                    if (dmg > 0f)
                    {
                        // Kyrie absorbs up to its pool and scales the hit by the unabsorbed share:
                        // a pool of 50 against 80 damage leaves 30 and ends the buff. A hit
                        // absorbed in full is cancelled.
                        float soaked = Mathf.Min(dmg, SkillSystem.KyriePool);
                        SkillSystem.KyriePool -= soaked;
                        hit.ApplyModifier((dmg - soaked) / dmg);
                        if (SkillSystem.KyriePool <= 0f)
                            SkillSystem.EndBuff("Kyrie");
                        if (soaked >= dmg)
                        {
                            if (DamageText.instance != null)
                                DamageText.instance.ShowText(DamageText.TextType.Blocked,
                                    hit.m_point, "Kyrie", true);
                            return false;
                        }
                    }
                }
            }

            // elemental protection: flat % off the element's damage
            hit.m_damage.m_fire *= Mathf.Clamp01(1f - s.ResistFire);
            // Each resist is clamped, so values above 1 negate that element and negative values
            // leave it unchanged.
            hit.m_damage.m_frost *= Mathf.Clamp01(1f - s.ResistFrost);
            hit.m_damage.m_poison *= Mathf.Clamp01(1f - s.ResistPoison);
            hit.m_damage.m_lightning *= Mathf.Clamp01(1f - s.ResistLightning);

            // innate ward from the prayed element (stacks with the flat ones)
            switch (s.Ward)
            {
                // Wards multiply after the flat resists, so 20% fire resist plus a fire ward
                // leaves 0.8 × 0.75 = 60% of the fire damage.
                case Element.Fogo:      hit.m_damage.m_fire *= 0.75f; break;
                case Element.Agua:      hit.m_damage.m_frost *= 0.75f; break;
                case Element.Vento:     hit.m_damage.m_lightning *= 0.75f; break;
                // The earth ward cuts poison by 25% and each physical type by 5%.
                case Element.Terra:     // stone skin: little of everything
                    hit.m_damage.m_poison *= 0.75f;
                    hit.m_damage.m_blunt *= 0.95f; hit.m_damage.m_slash *= 0.95f; hit.m_damage.m_pierce *= 0.95f;
                    break;
            }

            // Records the total after every change made in this prefix.
            Core.Measure.TakenDamage(hit.GetTotalDamage());

            return true;
        }
    }

    /// <summary>
    /// Combines a biome table parsed from config with group size, boss settings, difficulty and
    /// per-monster grade into an (hp, dmg) vector.
    /// </summary>
    public static class EnemyScaling
    {
        private static readonly Dictionary<Heightmap.Biome, Vector2> Table = new Dictionary<Heightmap.Biome, Vector2>();
        /// <summary>
        /// Config text the table was last built from, compared by Parse so the table is rebuilt
        /// only when the setting changes.
        /// </summary>
        private static string _src;

        /// <summary>Per-biome (hp, dmg) multipliers from the biome scaling
        /// config entry.</summary>
        public static Vector2 ForBiome(Heightmap.Biome biome)
        {
            Parse();
            Vector2 v;
            // Biomes absent from the table scale by 1 on both axes.
            return Table.TryGetValue(biome, out v) ? v : Vector2.one;
        }

        /// <summary>(hp, dmg) multipliers for a non-player character by biome,
        /// group size and difficulty.</summary>
        public static Vector2 ForCharacter(Character c)
        {
            if (c == null || c.IsPlayer() || WorldGenerator.instance == null)
                return Vector2.one;

            Vector2 v = ForBiome(WorldGenerator.instance.GetBiome(c.transform.position));
            // PlayersNear never returns less than 1, so a solo player gives 0 extras and no group
            // scaling.
            int players = PlayersNear(c.transform.position) - 1; // extras beyond one

            if (c.IsBoss())
            {
                // Bosses take the boss multiplier times the per-player boss bonus instead of the
                // group hp bonus. A multiplier of 2 with 0.5 per player and 2 extras gives 2 × 2 =
                // 4 times the biome hp.
                v.x *= RoConfig.BossHpMultiplier.Value * (1f + RoConfig.BossHpPerPlayer.Value * players);
            }
            else
            {
                v.x *= 1f + RoConfig.GroupHpPerPlayer.Value * players;
            }

            // enemies also hit harder for each extra player nearby
            v.y *= 1f + RoConfig.GroupDmgPerPlayer.Value * players;

            // difficulty + per-monster grade
            DifficultyDef dif = WorldContent.Difficulty;
            // Difficulty and grade multiply last. On Pesadelo, an enemy in a biome with 1.2 hp,
            // with 1 extra player at 0.3 per player, gets 1.2 × 1.3 × 1.5 = 2.34 before its grade.
            v.x *= dif.Hp * MonsterMods.HpMult(c);
            v.y *= dif.Dmg * MonsterMods.DmgMult(c);
            return v;
        }

        public static int PlayersNear(Vector3 pos)
        {
            List<Player> list = new List<Player>();
            // Counts players within the configured group range of the position, which is at least
            // 1 after the Max.
            Player.GetPlayersInRange(pos, RoConfig.GroupRange.Value, list);
            return Mathf.Max(1, list.Count);
        }

        /// <summary>Extra-player multiplier a world MVP carries beyond the
        /// wild group scaling.</summary>
        public static float MvpExtra(Vector3 pos)
        {
            // Ratio that turns the wild group hp bonus into the boss per-player bonus. With 2
            // extras, 0.5 for bosses and 0.25 for groups it gives 2 / 1.5 ≈ 1.33, and with no
            // extras it gives 1.
            int extra = PlayersNear(pos) - 1;
            return (1f + RoConfig.BossHpPerPlayer.Value * extra)
                 / (1f + RoConfig.GroupHpPerPlayer.Value * extra);
        }

        private static void Parse()
        {
            string cur = RoConfig.BiomeScaling.Value;
            // The format is comma-separated biome=hp/dmg entries such as Swamp=1.5/1.3. Biome
            // names match case-insensitively and numbers use the invariant culture. The table is
            // cleared first so removed entries disappear, and malformed entries or unknown biome
            // names are skipped without stopping the rest.
            if (cur == _src) return;
            _src = cur;
            Table.Clear();

            foreach (string pair in cur.Split(','))
            {
                string[] kv = pair.Split('=');
                if (kv.Length != 2) continue;
                string[] nums = kv[1].Split('/');
                if (nums.Length != 2) continue;
                float hp, dmg;
                if (!float.TryParse(nums[0].Trim(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out hp)) continue;
                if (!float.TryParse(nums[1].Trim(), System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out dmg)) continue;
                try
                {
                    Heightmap.Biome b = (Heightmap.Biome)System.Enum.Parse(typeof(Heightmap.Biome), kv[0].Trim(), true);
                    // A later entry for the same biome overwrites an earlier one.
                    Table[b] = new Vector2(hp, dmg);
                }
                catch (System.Exception) { }
            }
        }

        [HarmonyPatch(typeof(Character), "SetupMaxHealth")]
        private static class SetupMaxHealthPatch
        {
            /// <summary>
            /// Scales the base m_health field by the character's hp multiplier only while the
            /// original method runs, keeping the unscaled value in __state for the postfix. Players
            /// and tamed creatures keep their value.
            /// </summary>
            private static void Prefix(Character __instance, out float __state)
            {
                __state = __instance.m_health;
                if (__instance.IsPlayer() || __instance.IsTamed()) return;
                __instance.m_health *= ForCharacter(__instance).x;
            }

            private static void Postfix(Character __instance, float __state)
            {
                // restore so the displayed/config value isn't compounded
                __instance.m_health = __state;
            }
        }
    }

    /// <summary>Weapons gain power with refine level.</summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDamage),
        new[] { typeof(int), typeof(float) })]
    static class WeaponRefinePatch
    {
        static void Postfix(ItemDrop.ItemData __instance, ref HitData.DamageTypes __result)
        {
            // Only items EquipData treats as weapons are scaled, and every damage type in the
            // result is multiplied.
            int refine = Core.EquipData.GetRefine(__instance);
            if (refine <= 0 || !Core.EquipData.IsWeapon(__instance)) return;
            __result.Modify(Core.EquipData.WeaponRefineMultiplier(refine));
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetArmor),
        new[] { typeof(int), typeof(float) })]
    static class ArmorRefinePatch
    {
        static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            // Any refined item is scaled here, whatever its kind.
            int refine = Core.EquipData.GetRefine(__instance);
            if (refine <= 0) return;
            __result *= Core.EquipData.ArmorRefineMultiplier(refine);
        }
    }

    /// <summary>Shield block power grows with refine level.</summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBaseBlockPower),
        new[] { typeof(int) })]
    static class BlockRefinePatch
    {
        static void Postfix(ItemDrop.ItemData __instance, ref float __result)
        {
            int refine = Core.EquipData.GetRefine(__instance);
            // Only shields are scaled, and they reuse the armor refine multiplier.
            if (refine <= 0 || Core.EquipData.GetKind(__instance) != Core.EquipData.Kind.Shield)
                return;
            __result *= Core.EquipData.ArmorRefineMultiplier(refine);
        }
    }
}
