/*
 * Builds the third-class skill catalogue. Each entry pairs its description text with the level
 * formulas and effect delegates used for that skill. Register makes one call per skill, through
 * three private helpers that fill a SkillDef with an Active, Passive or Buff kind and hand it to
 * SkillDefs.Add. The skill formulas read live player state: health, eitr, carried weight, base
 * level, spheres and equipped weapon. That state is read when the delegates run, not when Register
 * runs. The only shared state this class touches is the SkillDefs collection it adds to and the
 * local player it queries.
 */
using System;
using RagnarokValheim.Core;
using UnityEngine;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Static holder with no fields of its own. Every definition ends up in SkillDefs, so Register
    /// must run before anything looks these skills up by id.
    /// </summary>
    public static class ThirdClassSkills
    {
        /// <summary>
        /// Registers an Active skill. perLevel, sp and cd are functions of the skill level, so
        /// tooltip text, SP cost and cooldown can all scale with the level. Prerequisites arrive as
        /// "Id:number" strings through params. Leaving them out yields an empty array; an explicit
        /// null is turned into an empty array by the ?? below, so Prereq is never null.
        /// </summary>
        private static void Def(string id, string name, string job, int max, string icon,
            string summary, Func<int, string> perLevel, Func<int, int> sp, Func<int, float> cd,
            Func<int, bool> use, params string[] prereq)
        {
            // Only the fields an active skill needs are set here. PassiveFx, BuffSeconds and the
            // buff effect arrays keep their SkillDef defaults.
            SkillDefs.Add(new SkillDef
            {
                Id = id, Name = name, Job = job, MaxLevel = max, Kind = SkillKind.Active,
                Icon = icon, Summary = summary, PerLevel = perLevel,
                SpCost = sp, Cooldown = cd, Use = use, Prereq = prereq ?? new string[0]
            });
        }

        /// <summary>
        /// Registers a Passive skill. It has no SP cost, cooldown or Use delegate, only PassiveFx.
        /// The values in fx match the per-level figures in the perLevel text. For example,
        /// RuneMastery passes MeleePct 2 while its text prints 2 × level, which is 20% at level 10.
        /// </summary>
        private static void PassiveDef(string id, string name, string job, int max, string icon,
            string summary, Func<int, string> perLevel, CardEffect[] fx, params string[] prereq)
        {
            // Kind is Passive and PassiveFx carries the effects. As in Def, a null prerequisite
            // list becomes an empty array.
            SkillDefs.Add(new SkillDef
            {
                Id = id, Name = name, Job = job, MaxLevel = max, Kind = SkillKind.Passive,
                Icon = icon, Summary = summary, PerLevel = perLevel,
                PassiveFx = fx, Prereq = prereq ?? new string[0]
            });
        }

        /// <summary>
        /// Registers a Buff skill. The cooldown is a single float, wrapped below into a constant
        /// per-level function, and the duration comes from seconds. flatFx is optional and sits
        /// before the params prerequisites. Callers that give prerequisites therefore pass null for
        /// flatFx explicitly, as RuneTurisus does with (…, null, "RuneMastery:5").
        /// </summary>
        private static void BuffDef(string id, string name, string job, int max, string icon,
            string summary, Func<int, string> perLevel, Func<int, int> sp, float cd,
            Func<int, float> seconds, bool party, CardEffect[] perLevelFx, CardEffect[] flatFx = null,
            params string[] prereq)
        {
            // The Use delegate is chosen once, here at registration. party true selects
            // SkillEffects.PartyBuff(id), false selects SelfBuff(id). Both receive the skill id,
            // so the buff it applies is tied to this definition's id.
            SkillDefs.Add(new SkillDef
            {
                Id = id, Name = name, Job = job, MaxLevel = max, Kind = SkillKind.Buff,
                Icon = icon, Summary = summary, PerLevel = perLevel, SpCost = sp,
                Cooldown = l => cd, BuffSeconds = seconds,
                Use = party ? SkillEffects.PartyBuff(id) : SkillEffects.SelfBuff(id),
                BuffFx = perLevelFx, BuffFlatFx = flatFx, Prereq = prereq ?? new string[0]
            });
        }

        /// <summary>
        /// Thin forwarders to SkillDefs.E and SkillDefs.W that keep the effect arrays in Register
        /// short. The overload with a Character.Faction is used for per-faction damage bonuses such
        /// as RangerMain's.
        /// </summary>
        private static CardEffect E(Fx t, float v) { return SkillDefs.E(t, v); }
        private static CardEffect E(Fx t, float v, Character.Faction f) { return SkillDefs.E(t, v, f); }
        private static CardEffect W(Skills.SkillType w, float v) { return SkillDefs.W(w, v); }
        /// <summary>
        /// Formats a multiplier for tooltip text with at most two decimals and no trailing zeros.
        /// For example, 0.65f prints "0.65", 1.5f prints "1.5" and 2f prints "2".
        /// </summary>
        private static string P(float v) { return v.ToString("0.##"); }
        /// <summary>
        /// Forwards to SkillEffects.MagicBase. The tooltips write the same pair as "(b + nível ×
        /// per)", for example Mb(30f, 1.2f) beside "(30 + nível × 1,2)" in Adoramus.
        /// </summary>
        private static float Mb(float b, float per) { return SkillEffects.MagicBase(b, per); }

        /// <summary>
        /// Returns how full the local player's inventory is, as a ratio from 0 to 1. CartTornado
        /// uses it to scale damage with the weight being carried.
        /// </summary>
        private static float WeightRatio()
        {
            Player p = Player.m_localPlayer;
            // With no local player, the ratio is 0 and CartTornado's weight factor becomes exactly
            // 1.
            if (p == null) return 0f;
            // Mathf.Max(1f, …) keeps the divisor at least 1, so a zero carry limit cannot divide
            // by zero. Clamp01 caps overloaded inventories at 1. Worked example: 150 carried of
            // 300 gives 0.5, and 450 of 300 gives 1.
            return Mathf.Clamp01(p.GetInventory().GetTotalWeight() / Mathf.Max(1f, p.GetMaxCarryWeight()));
        }

        /// <summary>
        /// Adds every third-class skill to SkillDefs, one call each, grouped by the job string.
        /// Nothing here checks whether an id was already added, so what happens on a repeated call
        /// depends on SkillDefs.Add. Prerequisite strings use the "Id:number" form and refer to
        /// skill ids. Most point to skills defined in this method, but some, such as
        /// "SpearMastery:5", point elsewhere.
        /// </summary>
        public static void Register()
        {
            // ----- RUNE KNIGHT ------------------------------------------
            PassiveDef("RuneMastery", "Maestria Rúnica", "RuneKnight", 10, "Thunderstone",
                "Runas gravadas no corpo: dano e HP.",
                l => "+" + (2 * l) + "% de dano corpo a corpo e +" + l + "% de HP máximo",
                new[] { E(Fx.MeleePct, 2), E(Fx.MaxHpPct, 1) });

            // The multiplier function and the tooltip use the same formula, one as a factor and
            // one as a percent. At level 5, 2 + 0.6 × 5 = 5.0, shown as 200 + 60 × 5 = 500%. Level
            // 5 also costs 35 + 25 = 60 SP. The 5f radius matches the "5 m" in the summary.
            Def("IgnitionBreak", "Explosão Rúnica", "RuneKnight", 5, "SurtlingCore",
                "Explosão de fogo rúnico ao seu redor (5 m).",
                l => (200 + 60 * l) + "% do dano da arma em área",
                l => 35 + 5 * l, l => 2f,
                SkillEffects.WeaponArea(l => 2f + 0.6f * l, SkillEffects.AreaAt.Self, 5f, true, 50f, SkillEffects.Elem.Fire),
                "RuneMastery:3");

            // The damage lambda reads Player.m_localPlayer's max health and max eitr each time it
            // runs, so it tracks current gear and buffs. Worked example at level 10: max HP 200
            // and max eitr 100 give (8 + 10) × (0.5 + 1.0) = 27. The text shows the factor through
            // P as "1.5".
            Def("DragonBreath", "Sopro do Dragão", "RuneKnight", 10, "TrophyDragonQueen",
                "Chamas de dragão no alvo (4 m). Escala com HP e SP máximos.",
                l => "Fogo: (4% do HP máx. + 10% do SP máx.) × " + P(0.5f + 0.1f * l),
                l => 30 + 5 * l, l => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Fire,
                    l => (Player.m_localPlayer.GetMaxHealth() * 0.04f + Player.m_localPlayer.GetMaxEitr() * 0.1f) * (0.5f + 0.1f * l),
                    l => 1, 4f, 0f, true, false, "roar"),
                "RuneMastery:1");

            // The Strike multiplier and the tooltip agree. At level 10, 3 + 0.4 × 10 = 7.0 matches
            // 300 + 40 × 10 = 700%. The SP cost is a constant 60 at every level.
            Def("HundredSpear", "Cem Lanças", "RuneKnight", 10, "SpearCarapace",
                "Rajada de estocadas fulminantes.",
                l => "Golpe com " + (300 + 40 * l) + "% de dano",
                l => 60, l => 2f,
                SkillEffects.Strike(l => 3f + 0.4f * l, true, SkillEffects.Elem.Earth),
                "SpearMastery:5");

            // Uses AreaAt.Front instead of Self, with a 4f range. At level 5 the multiplier is 1.5
            // + 1.5 = 3.0, which the text prints as 300%.
            Def("WindCutter", "Cortador de Vento", "RuneKnight", 5, "AtgeirBlackmetal",
                "Lâmina de vento em leque à frente (4 m).",
                l => (150 + 30 * l) + "% do dano da arma em área à frente",
                l => 20, l => 1.5f,
                SkillEffects.WeaponArea(l => 1.5f + 0.3f * l, SkillEffects.AreaAt.Front, 4f, true, 40f, SkillEffects.Elem.Lightning),
                "RuneMastery:2");

            // The buff effect values 4 and 2 are the per-level amounts the text multiplies by the
            // level. At level 5 the text shows STR +20 and +10% melee. The 30f cooldown is the
            // same at every level.
            BuffDef("RuneTurisus", "Runa da Força", "RuneKnight", 5, "TrophyFader",
                "Ativa a runa da força.",
                l => "STR +" + (4 * l) + " e +" + (2 * l) + "% de dano corpo a corpo por 60 s",
                l => 30, 30f, l => 60f, false,
                new[] { E(Fx.Str, 4), E(Fx.MeleePct, 2) }, null, "RuneMastery:5");

            // ----- ROYAL GUARD ------------------------------------------
            Def("BanishingPoint", "Ponto de Banimento", "RoyalGuard", 10, "SpearBronze",
                "Estocada precisa com a lança.",
                l => "Golpe com " + (200 + 40 * l) + "% de dano",
                l => 20, l => 1f,
                SkillEffects.Strike(l => 2f + 0.4f * l, false, SkillEffects.Elem.Earth));

            // At level 5 the multiplier is 3 + 2.5 = 5.5, printed as 550%. This passes the same
            // boolean true as the other stunning area attacks, with 50f as the next argument.
            Def("Overbrand", "Golpe Supremo", "RoyalGuard", 5, "AtgeirHimminAfl",
                "Golpe devastador em leque (5 m).",
                l => (300 + 50 * l) + "% do dano da arma à frente + atordoamento",
                l => 50, l => 3f,
                SkillEffects.WeaponArea(l => 3f + 0.5f * l, SkillEffects.AreaAt.Front, 5f, true, 50f, SkillEffects.Elem.Earth),
                "BanishingPoint:3");

            // AreaAt.Target with a 2f radius centres the hit on the target rather than the caster,
            // matching the "no alvo (2 m)" text. At level 10 the multiplier is 2 + 4 = 6.0.
            Def("ShieldPress", "Pressão do Escudo", "RoyalGuard", 10, "ShieldSerpentscale",
                "Golpe de escudo no alvo à frente que atordoa.",
                l => (200 + 40 * l) + "% do dano da arma no alvo (2 m) + atordoamento",
                l => 15, l => 1.5f,
                SkillEffects.WeaponArea(l => 2f + 0.4f * l, SkillEffects.AreaAt.Target, 2f, true, 60f, SkillEffects.Elem.Earth));

            // Three effects scale together. At level 5 the text shows -15% damage taken and +25%
            // fire and frost resistance, from the per-level 3, 5 and 5.
            BuffDef("Prestige", "Prestígio", "RoyalGuard", 5, "ShieldBlackmetal",
                "Postura de guardião: muito menos dano recebido.",
                l => "-" + (3 * l) + "% de dano e +" + (5 * l) + "% de resistência a fogo e gelo por 60 s",
                l => 40, 30f, l => 60f, false,
                new[] { E(Fx.DamageReductionPct, 3), E(Fx.ResistFirePct, 5), E(Fx.ResistFrostPct, 5) },
                null, "ShieldPress:3");

            // party is true, so Use becomes SkillEffects.PartyBuff("Banding"). No prerequisites
            // are given, so the params array is empty. At level 10 the text reads +20% melee and
            // -10% damage taken for 120 s.
            BuffDef("Banding", "Formação", "RoyalGuard", 10, "ShieldIronTower",
                "Formação de batalha: grupo (15 m) ataca e defende melhor.",
                l => "+" + (2 * l) + "% de dano corpo a corpo e -" + l + "% de dano recebido por 120 s",
                l => 30, 5f, l => 120f, true,
                new[] { E(Fx.MeleePct, 2), E(Fx.DamageReductionPct, 1) });

            // Spirit-element magic area. At level 10 the factor is 0.6 + 1.5 = 2.1, applied to
            // Mb(30f, 1f). "cheer" is the last argument, as in the other MagicArea calls that pass
            // a single word there.
            Def("GenesisRay", "Raio do Gênesis", "RoyalGuard", 10, "SilverNecklace",
                "Luz divina explode ao redor do alvo (5 m).",
                l => "Dano sagrado: (30 + nível × 1,0) × " + P(0.6f + 0.15f * l),
                l => 55, l => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(30f, 1f) * (0.6f + 0.15f * l), l => 1, 5f, 0f, true, false, "cheer"),
                "Banding:3");

            // ----- WARLOCK ----------------------------------------------
            Def("SoulExpansion", "Expansão Espiritual", "Warlock", 5, icon: "Wisp",
                summary: "Explosão de almas no alvo (4 m).",
                perLevel: l => "Dano espiritual: (25 + nível × 1,1) × " + P(0.6f + 0.15f * l),
                sp: l => 30 + 5 * l, cd: l => 1f,
                use: SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(25f, 1.1f) * (0.6f + 0.15f * l), l => 1, 4f, 0f, false, false, "point"));

            // Highest base in the Warlock set. At level 5 the factor is 0.8 + 1.25 = 2.05 on
            // Mb(60f, 2f), and the cost is 60 + 20 = 80 SP with a 5 s cooldown.
            Def("CrimsonRock", "Rocha Escarlate", "Warlock", 5, "Obsidian",
                "Meteoro gigante que esmaga a área do alvo (6 m).",
                l => "Fogo: (60 + nível × 2,0) × " + P(0.8f + 0.25f * l),
                l => 60 + 4 * l, l => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Fire, l => Mb(60f, 2f) * (0.8f + 0.25f * l), l => 1, 6f, 0f, true, false, "point"),
                "SoulExpansion:2");

            // Uses MagicNova instead of MagicArea, with a 7f radius matching "ao seu redor (7 m)".
            // At level 5 the factor is 0.4 + 0.6 = 1.0 and the cost is 75 SP.
            Def("JackFrost", "Geada", "Warlock", 5, "FreezeGland",
                "Onda de gelo ao seu redor (7 m).",
                l => "Gelo: (25 + nível × 1,1) × " + P(0.4f + 0.12f * l),
                l => 50 + 5 * l, l => 3f,
                SkillEffects.MagicNova(SkillEffects.Elem.Frost, l => Mb(25f, 1.1f) * (0.4f + 0.12f * l), l => 1, 7f, 0f, true, false, "cheer"),
                "SoulExpansion:1");

            // The missile count comes from l + 2, which the text prints as (l + 2) raios. Level 1
            // gives 3 bolts and level 5 gives 7, each scaled by 0.5 + 0.1 × level.
            Def("ChainLightning", "Corrente de Raios", "Warlock", 5, "Thunderstone",
                "Sequência de raios no alvo.",
                l => (l + 2) + " raios de (20 + nível × 1,0) × " + P(0.5f + 0.1f * l),
                l => 80, l => 3f,
                SkillEffects.Missiles(SkillEffects.Elem.Lightning, l => Mb(20f, 1f) * (0.5f + 0.1f * l), l => l + 2, 20f),
                "JackFrost:3");

            // Requires two prerequisites, passed as two params strings. The impact count 3 + l
            // gives 8 at level 5, with each impact scaled by 0.5 + 0.5 = 1.0 on Mb(60f, 1.8f).
            Def("Comet", "Cometa", "Warlock", 5, "DragonTear",
                "Chuva de cometas sobre a área do alvo.",
                l => (3 + l) + " impactos de fogo: (60 + nível × 1,8) × " + P(0.5f + 0.1f * l),
                l => 120, l => 10f,
                SkillEffects.Scatter(SkillEffects.Elem.Fire, l => Mb(60f, 1.8f) * (0.5f + 0.1f * l), l => 3 + l, 5f, 4f),
                "CrimsonRock:3", "ChainLightning:3");

            // Self buff (party false). At level 5 it gives +25% magic damage and +10% crit, from
            // per-level 5 and 2.
            BuffDef("RecognizedSpell", "Magia Reconhecida", "Warlock", 5, "Eitr",
                "Domínio total da magia: mais dano mágico e críticos.",
                l => "+" + (5 * l) + "% de dano mágico e +" + (2 * l) + "% de crítico por 60 s",
                l => 60, 30f, l => 60f, false,
                new[] { E(Fx.MagicPct, 5), E(Fx.CritPct, 2) }, null, "SoulExpansion:3");

            // ----- SORCERER ---------------------------------------------
            Def("PsychicWave", "Onda Psíquica", "Sorcerer", 5, "Wisp",
                "Ondas psíquicas no alvo (5 m).",
                l => "3 ondas espirituais: (20 + nível × 0,9) × " + P(0.3f + 0.1f * l),
                l => 48 + 6 * l, l => 4f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(20f, 0.9f) * (0.3f + 0.1f * l), l => 3, 5f, 0.6f, false, false, "point"));

            Def("VarethYrpeng", "Rajada de Vento", "Sorcerer", 5, "Feathers",
                "Tempestade de vento elétrico no alvo (5 m).",
                l => "2 ondas de raio: (25 + nível × 1,0) × " + P(0.4f + 0.12f * l),
                l => 60, l => 4f,
                SkillEffects.MagicArea(SkillEffects.Elem.Lightning, l => Mb(25f, 1f) * (0.4f + 0.12f * l), l => 2, 5f, 0.6f, true, false, "point"),
                "PsychicWave:1");

            // Four waves through l => 4. At level 5 the factor is 0.3 + 0.5 = 0.8 on Mb(15f,
            // 0.8f), with a flat 60 SP cost.
            Def("DiamondDust", "Poeira de Diamante", "Sorcerer", 5, "Crystal",
                "Cristais de gelo congelam a área do alvo (5 m).",
                l => "4 ondas de gelo: (15 + nível × 0,8) × " + P(0.3f + 0.1f * l),
                l => 60, l => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Frost, l => Mb(15f, 0.8f) * (0.3f + 0.1f * l), l => 4, 5f, 0.6f, true, false, "point"),
                "PsychicWave:1");

            Def("EarthGrave", "Túmulo de Terra", "Sorcerer", 5, "Stone",
                "Pilares de terra erguem-se no alvo (5 m).",
                l => "3 ondas de terra: (20 + nível × 0,9) × " + P(0.3f + 0.1f * l),
                l => 62, l => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Earth, l => Mb(20f, 0.9f) * (0.3f + 0.1f * l), l => 3, 5f, 0.6f, true, false, "point"),
                "PsychicWave:1");

            // Strike takes two extra arguments here. The first is a level-scaled lambda, Mb(10f,
            // 0.6f) × l × 0.5, behind the "+ raio" in the text; the second is the item name
            // "MeadEitrMinor". At level 5 the strike multiplier is 1.5 + 2.5 = 4.0, which is 400%.
            Def("SpellFist", "Punho Arcano", "Sorcerer", 5, "BlackCore",
                "Golpe corpo a corpo carregado de raios.",
                l => (150 + 50 * l) + "% de dano + raio",
                l => 40, l => 1f,
                SkillEffects.Strike(l => 1.5f + 0.5f * l, false, SkillEffects.Elem.Lightning, l => Mb(10f, 0.6f) * l * 0.5f, "MeadEitrMinor"));

            // Adds three elemental conversions plus magic damage. At level 5 each is 15%, lasting
            // 300 s with a 10 s cooldown.
            BuffDef("ElementalSpirit", "Espírito Elemental", "Sorcerer", 5, "TrophySurtling",
                "Invoca um espírito elemental que fortalece suas magias e golpes.",
                l => "+" + (3 * l) + "% de dano mágico e +" + (3 * l) + "% do dano físico como fogo, gelo e raio por 300 s",
                l => 50, 10f, l => 300f, false,
                new[] { E(Fx.MagicPct, 3), E(Fx.AddFirePct, 3), E(Fx.AddFrostPct, 3), E(Fx.AddLightningPct, 3) },
                null, "PsychicWave:2");

            // ----- RANGER -----------------------------------------------
            PassiveDef("RangerMain", "Sentinela Principal", "Ranger", 10, "TrophyLox",
                "Mais dano com arcos e contra feras e criaturas.",
                l => "+" + (2 * l) + "% com arcos e +" + (3 * l) + "% contra animais, floresta e planícies",
                new[] { W(Skills.SkillType.Bows, 2), E(Fx.VsFactionPct, 3, Character.Faction.AnimalsVeg),
                        E(Fx.VsFactionPct, 3, Character.Faction.ForestMonsters), E(Fx.VsFactionPct, 3, Character.Faction.PlainsMonsters) });

            // BowShot gets a multiplier, a shot count of 1 and 30f. At level 10 the multiplier is
            // 3 + 5 = 8.0, printed as 800%.
            Def("AimedBolt", "Disparo Preciso", "Ranger", 10, "ArrowCarapace",
                "Tiro mirado de altíssimo dano. Requer arco.",
                l => (300 + 50 * l) + "% de dano",
                l => 30, l => 2f,
                SkillEffects.BowShot(l => 3f + 0.5f * l, l => 1, 30f, SkillEffects.Elem.Earth),
                "RangerMain:3");

            // Use is a lambda into BowArea. The multiplier 1.5 + 0.3 × l is computed before the
            // call, so BowArea receives a plain number. At level 10 that is 4.5. The bow check
            // inside BowArea can make the cast fail.
            Def("ArrowStorm", "Tempestade de Flechas", "Ranger", 10, "ArrowFire",
                "Tempestade de flechas na área do alvo (4 m). Requer arco.",
                l => (150 + 30 * l) + "% do dano do arco em área",
                l => 30 + 2 * l, l => 2.5f,
                l => BowArea(l, 1.5f + 0.3f * l),
                "AimedBolt:5");

            // Shares BowArea with ArrowStorm. At level 5 the multiplier is 2 + 2 = 4.0, printed as
            // 400%.
            Def("WargStrike", "Investida do Lobo", "Ranger", 5, "TrophyWolf",
                "Seu lobo ataca o alvo e quem estiver perto (2 m).",
                l => (200 + 40 * l) + "% do dano do arco em área + atordoamento",
                l => 20, l => 2f,
                l => BowArea(l, 2f + 0.4f * l),
                "RangerMain:1");

            BuffDef("FearBreeze", "Brisa do Medo", "Ranger", 5, "Feathers",
                "Concentração extrema: flechas mais fortes e críticas.",
                l => "+" + (3 * l) + "% de dano à distância e +" + (1 * l) + "% de crítico por 60 s",
                l => 40, 20f, l => 60f, false,
                new[] { E(Fx.RangedPct, 3), E(Fx.CritPct, 1) }, null, "AimedBolt:3");

            // No prerequisites and a short 10 s cooldown. At level 5 it gives +10% dodge and +10%
            // move speed for 60 s.
            BuffDef("Camouflage", "Camuflagem", "Ranger", 5, "CapeLox",
                "Camuflado: mais esquiva e velocidade.",
                l => "+" + (2 * l) + "% de esquiva e +" + (2 * l) + "% de velocidade por 60 s",
                l => 40, 10f, l => 60f, false,
                new[] { E(Fx.FleePct, 2), E(Fx.MoveSpeedPct, 2) });

            // ----- MINSTREL ---------------------------------------------
            PassiveDef("MinstrelLessons", "Lições do Trovador", "Minstrel", 10, "FineWood",
                "Música avançada: arcos e recargas.",
                l => "+" + (2 * l) + "% com arcos e -" + l + "% de recarga",
                new[] { W(Skills.SkillType.Bows, 2), E(Fx.CooldownPct, -1) });

            Def("MetallicSound", "Som Metálico", "Minstrel", 5, "IronScrap",
                "Onda sonora que dilacera o alvo e arredores (3 m).",
                l => "Dano espiritual: (25 + nível × 1,1) × " + P(0.6f + 0.15f * l),
                l => 60, l => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(25f, 1.1f) * (0.6f + 0.15f * l), l => 1, 3f, 0f, true, false, "headbang"),
                "MinstrelLessons:1");

            Def("SevereRainstorm", "Tempestade Severa", "Minstrel", 5, "ArrowNeedle",
                "Chuva de flechas na área do alvo.",
                l => "6 impactos de (20 + nível × 1,0) × " + P(0.4f + 0.1f * l),
                l => 80, l => 6f,
                SkillEffects.Scatter(SkillEffects.Elem.Earth, l => Mb(20f, 1f) * (0.4f + 0.1f * l), l => 6, 5f, 3f),
                "MinstrelLessons:3");

            // The arrow count is fixed at 9 whatever the level. Each arrow scales by 0.6 + 0.1 ×
            // l, which is 1.1 (110%) at level 5.
            Def("ArrowVulcan", "Vulcão de Flechas", "Minstrel", 5, "ArrowFire",
                "Rajada de 9 flechas no alvo à frente. Requer arco.",
                l => "9 flechas com " + (60 + 10 * l) + "% de dano cada",
                l => 40, l => 3f,
                SkillEffects.BowShot(l => 0.6f + 0.1f * l, l => 9, 8f, SkillEffects.Elem.Earth),
                "MinstrelLessons:5");

            // This is one of three Minstrel party buffs with identical SP, cooldown and 180 s
            // duration; only the effects differ. At level 5 it gives +10% melee and ranged damage
            // to the group.
            BuffDef("WindmillRush", "Corrida do Moinho", "Minstrel", 5, "TrophyGoblin",
                "Canção de guerra para o grupo (15 m).",
                l => "+" + (2 * l) + "% de dano corpo a corpo e à distância por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.MeleePct, 2), E(Fx.RangedPct, 2) }, null, "MinstrelLessons:3");

            BuffDef("EchoSong", "Canção do Eco", "Minstrel", 5, "TrophyGjall",
                "Eco protetor para o grupo (15 m).",
                l => "-" + (2 * l) + "% de dano recebido por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.DamageReductionPct, 2) }, null, "MinstrelLessons:3");

            // Regeneration scales in steps of 10%. Level 5 gives +50% HP and SP regeneration.
            BuffDef("Harmonize", "Harmonia Sagrada", "Minstrel", 5, "MeadTasty",
                "Harmonia que acelera a recuperação do grupo (15 m).",
                l => "+" + (10 * l) + "% de regeneração de HP e SP por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.HpRegenPct, 10), E(Fx.SpRegenPct, 10) }, null, "MinstrelLessons:5");

            // ----- WANDERER ---------------------------------------------
            PassiveDef("WandererLessons", "Lições da Musa", "Wanderer", 10, "RoundLog",
                "Dança avançada: arcos e críticos.",
                l => "+" + (2 * l) + "% com arcos e +" + P(0.5f * l) + "% de crítico",
                new[] { W(Skills.SkillType.Bows, 2), E(Fx.CritPct, 0.5f) });

            // Two waves with the 0.5f argument, shorter than the 0.6f the Sorcerer waves use. At
            // level 5 the factor is 0.4 + 0.6 = 1.0 on Mb(20f, 1f).
            Def("Reverberation", "Reverberação", "Wanderer", 5, "MushroomJotunPuffs",
                "Ressonância que explode duas vezes no alvo (3 m).",
                l => "2 ondas espirituais: (20 + nível × 1,0) × " + P(0.4f + 0.12f * l),
                l => 40, l => 3f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(20f, 1f) * (0.4f + 0.12f * l), l => 2, 3f, 0.5f, false, false, "dance"),
                "WandererLessons:1");

            Def("ArrowRain", "Chuva Cortante", "Wanderer", 5, "ArrowSilver",
                "Flechas cortantes chovem na área do alvo.",
                l => "6 impactos de (20 + nível × 1,0) × " + P(0.4f + 0.1f * l),
                l => 80, l => 6f,
                SkillEffects.Scatter(SkillEffects.Elem.Earth, l => Mb(20f, 1f) * (0.4f + 0.1f * l), l => 6, 5f, 3f),
                "WandererLessons:3");

            // StaminaCostPct is negative, so costs drop. Level 5 gives -10% attack stamina and
            // +10% move speed to the group.
            BuffDef("SwingDance", "Dança Oscilante", "Wanderer", 5, "TrophyHare",
                "Dança que deixa o grupo (15 m) leve e rápido.",
                l => "+" + (2 * l) + "% de velocidade e -" + (2 * l) + "% de stamina nos ataques por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.MoveSpeedPct, 2), E(Fx.StaminaCostPct, -2) }, null, "WandererLessons:3");

            // At level 5 it gives +15% magic damage and -10% SP cost, from MagicPct 3 and
            // SpCostPct -2 per level.
            BuffDef("MoonlightSerenade", "Serenata ao Luar", "Wanderer", 5, "MushroomBlue",
                "Serenata que fortalece a magia do grupo (15 m).",
                l => "+" + (3 * l) + "% de dano mágico e -" + (2 * l) + "% de custo de SP por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.MagicPct, 3), E(Fx.SpCostPct, -2) }, null, "WandererLessons:3");

            BuffDef("LeradsDew", "Orvalho de Lerad", "Wanderer", 5, "Blueberries",
                "Orvalho mágico que aumenta o HP do grupo (15 m).",
                l => "+" + (3 * l) + "% de HP máximo por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.MaxHpPct, 3) }, null, "WandererLessons:5");

            // ----- ARCHBISHOP -------------------------------------------
            Def("Adoramus", "Adoramus", "ArchBishop", 10, "Crystal",
                "Luz sagrada explode no alvo (4 m).",
                l => "Dano sagrado: (30 + nível × 1,2) × " + P(0.5f + 0.15f * l),
                l => 30 + 5 * l, l => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(30f, 1.2f) * (0.5f + 0.15f * l), l => 1, 4f, 0f, false, false, "cheer"));

            // Fires three spirit missiles at every level. Only the damage factor 0.4 + 0.1 × l and
            // the SP cost 20 + 3 × l grow with the level.
            Def("Judex", "Judex", "ArchBishop", 10, "SilverNecklace",
                "Três lanças de julgamento sagrado.",
                l => "3 projéteis sagrados de (20 + nível × 1,0) × " + P(0.4f + 0.1f * l),
                l => 20 + 3 * l, l => 1.5f,
                SkillEffects.Missiles(SkillEffects.Elem.Spirit, l => Mb(20f, 1f) * (0.4f + 0.1f * l), l => 3, 10f));

            // The heal amount reads RoPlayer.Data.BaseLevel when the lambda runs. Worked example
            // at skill level 5 and base level 80: 60 + 200 + 200 = 460. The tooltip only prints
            // the 60 + 40 × l part and leaves the level term as text.
            Def("Epiclesis", "Epiclesis", "ArchBishop", 5, "MeadHealthMajor",
                "Árvore da vida: grande cura para o grupo (15 m).",
                l => "Cura " + (60 + 40 * l) + " + nível × 2,5",
                l => 80, l => 10f,
                SkillEffects.PartyHeal(l => 60f + 40f * l + RoPlayer.Data.BaseLevel * 2.5f, "kneel"),
                "Adoramus:3");

            BuffDef("LaudaRamus", "Lauda Ramus", "ArchBishop", 5, "AmberPearl",
                "Canto sagrado: críticos para o grupo (15 m).",
                l => "+" + (2 * l) + "% de crítico e +" + (3 * l) + "% de dano crítico por 120 s",
                l => 50, 5f, l => 120f, true,
                new[] { E(Fx.CritPct, 2), E(Fx.CritDamagePct, 3) });

            BuffDef("Assumptio", "Assumptio", "ArchBishop", 5, "ShieldSilver",
                "Proteção divina para o grupo (15 m).",
                l => "-" + (4 * l) + "% de dano recebido por 60 s",
                l => 60, 10f, l => 60f, true,
                new[] { E(Fx.DamageReductionPct, 4) }, null, "LaudaRamus:2");

            // A single AllStats effect of 2 per level. Level 5 raises every attribute of the group
            // by 10.
            BuffDef("Clementia", "Clementia", "ArchBishop", 5, "TrophyEikthyr",
                "Bênção suprema: todos os atributos do grupo (15 m).",
                l => "Todos os atributos +" + (2 * l) + " por 180 s",
                l => 60, 5f, l => 180f, true,
                new[] { E(Fx.AllStats, 2) });

            // MarkArea gets the damage-taken bonus as a fraction, 0.03 × l, which is 0.30 (the
            // text's +30%) at level 10. The 30f and 10f arguments line up with the 30 s and 10 m
            // in the summary, and "Oratio" is the label string.
            Def("Oratio", "Oratio", "ArchBishop", 10, "Chain",
                "Oração que expõe os inimigos a até 10 m por 30 s.",
                l => "Inimigos recebem +" + (3 * l) + "% do seu dano",
                l => 35, l => 5f,
                SkillEffects.MarkArea(l => 0.03f * l, 30f, 10f, "Oratio"),
                "Adoramus:3");

            // ----- SURA -------------------------------------------------
            Def("TigerCannon", "Canhão do Tigre", "Sura", 10, "TrophyFenring",
                "Golpe que concentra toda a força. Custa 10% do HP.",
                l => "Golpe com " + (300 + 50 * l) + "% de dano",
                l => 30, l => 3f,
                use: l =>
                {
                    // The Use body for this skill is written inline, unlike most entries, so it
                    // can charge HP on top of SP.
                    Player p = Player.m_localPlayer;
                    // The cost is always 10% of max HP. With 300 max HP that is 30.
                    float cost = p.GetMaxHealth() * 0.1f;
                    // Refuses the cast unless current health exceeds cost + 1, so paying the cost
                    // cannot drop health below 1. With a cost of 30, health 31 is refused and
                    // health 32 is allowed.
                    if (p.GetHealth() <= cost + 1f) { RoPlayer.Center("HP insuficiente."); return false; }
                    // Builds the Strike delegate and invokes it immediately with this skill's
                    // level. At level 10 the multiplier is 3 + 5 = 8.0.
                    bool ok = SkillEffects.Strike(x => 3f + 0.5f * x, true, SkillEffects.Elem.Earth).Invoke(l);
                    // HP is only taken after the strike reports success, so a strike that fails
                    // costs no health.
                    if (!ok) return false;
                    p.UseHealth(cost);
                    return true;
                });

            Def("SkyNetBlow", "Golpe Celeste", "Sura", 5, "Bronze",
                "Sequência rápida de golpes.",
                l => "Golpe com " + (250 + 50 * l) + "% de dano",
                l => 20, l => 1f,
                SkillEffects.Strike(l => 2.5f + 0.5f * l, false, SkillEffects.Elem.Earth));

            // SkillSystem.Spheres is read inside the lambda, so the current sphere count is used
            // each time the multiplier is evaluated. Worked example at level 5 with 3 spheres:
            // (1.5 + 1.0) × (1 + 0.6) = 4.0.
            Def("RampageBlaster", "Explosão Furiosa", "Sura", 5, "TrophyGoblinBrute",
                "Explosão de chi ao redor (5 m). Mais forte com esferas.",
                l => (150 + 20 * l) + "% do dano da arma × (1 + 20% por esfera)",
                l => 50, l => 3f,
                SkillEffects.WeaponArea(l => (1.5f + 0.2f * l) * (1f + 0.2f * SkillSystem.Spheres), SkillEffects.AreaAt.Self, 5f, true, 40f, SkillEffects.Elem.Earth),
                "SkyNetBlow:3");

            // A single earth missile. The final 40f argument matches the value CartCannon passes.
            // SP cost is a low constant 10 with a 1 s cooldown.
            Def("KnuckleArrow", "Flecha de Punho", "Sura", 5, "Stone",
                "Disparo de chi à distância que empurra.",
                l => "Projétil de terra: (20 + nível × 1,0) × " + P(0.6f + 0.15f * l),
                l => 10, l => 1f,
                SkillEffects.Missiles(SkillEffects.Elem.Earth, l => Mb(20f, 1f) * (0.6f + 0.15f * l), l => 1, 40f));

            // Self buff lasting 300 s. At level 5 it gives +10% max HP, +50% regeneration and -5%
            // damage taken.
            BuffDef("GentleTouchRevitalize", "Toque Revitalizante", "Sura", 5, "MeadHealthLingering",
                "Chi de cura: HP e defesa.",
                l => "+" + (2 * l) + "% de HP máx., +" + (10 * l) + "% de regeneração e -" + l + "% de dano por 300 s",
                l => 70, 10f, l => 300f, false,
                new[] { E(Fx.MaxHpPct, 2), E(Fx.HpRegenPct, 10), E(Fx.DamageReductionPct, 1) });

            BuffDef("GentleTouchEnergy", "Toque Energético", "Sura", 5, "MeadStaminaLingering",
                "Chi de ataque: dano e crítico.",
                l => "+" + (3 * l) + "% de dano corpo a corpo e +" + l + "% de crítico por 300 s",
                l => 70, 10f, l => 300f, false,
                new[] { E(Fx.MeleePct, 3), E(Fx.CritPct, 1) });

            // ----- MECHANIC ---------------------------------------------
            PassiveDef("MadoLicense", "Licença de Armadura", "Mechanic", 5, "ArmorCarapaceChest",
                "Treino com armaduras pesadas.",
                l => "+" + (2 * l) + "% de HP máximo e +" + l + "% de dano corpo a corpo",
                new[] { E(Fx.MaxHpPct, 2), E(Fx.MeleePct, 1) });

            // Single-wave fire area at 3 m. At level 5 the factor is 0.5 + 0.75 = 1.25 on Mb(30f,
            // 1.3f).
            Def("ArmsCannon", "Canhão de Braço", "Mechanic", 5, "Tar",
                "Disparo explosivo no alvo (3 m).",
                l => "Dano de fogo: (30 + nível × 1,3) × " + P(0.5f + 0.15f * l),
                l => 40, l => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Fire, l => Mb(30f, 1.3f) * (0.5f + 0.15f * l), l => 1, 3f, 0f, true, false, "point"),
                "MadoLicense:1");

            Def("AxeTornado", "Machado Tornado", "Mechanic", 5, "AxeBlackMetal",
                "Giro com o machado ao redor (4 m).",
                l => (160 + 30 * l) + "% do dano da arma em área",
                l => 18, l => 1.5f,
                SkillEffects.WeaponArea(l => 1.6f + 0.3f * l, SkillEffects.AreaAt.Self, 4f, true, 30f, SkillEffects.Elem.Earth));

            Def("AxeBoomerang", "Machado Bumerangue", "Mechanic", 5, "AxeIron",
                "Arremessa uma lâmina giratória no alvo.",
                l => "Projétil de terra: (25 + nível × 1,2) × " + P(0.7f + 0.15f * l),
                l => 20, l => 2f,
                SkillEffects.Missiles(SkillEffects.Elem.Earth, l => Mb(25f, 1.2f) * (0.7f + 0.15f * l), l => 1, 30f),
                "AxeTornado:1");

            Def("FlameLauncher", "Lança-Chamas", "Mechanic", 5, "Resin",
                "Chamas contínuas no alvo (3 m).",
                l => "3 ondas de fogo: (15 + nível × 0,8) × " + P(0.4f + 0.12f * l),
                l => 30, l => 3f,
                SkillEffects.MagicArea(SkillEffects.Elem.Fire, l => Mb(15f, 0.8f) * (0.4f + 0.12f * l), l => 3, 3f, 0.6f, false, false, "point"),
                "ArmsCannon:2");

            Def("PowerSwing", "Golpe Poderoso", "Mechanic", 10, "SledgeIron",
                "Golpe pesado com o machado.",
                l => "Golpe com " + (250 + 40 * l) + "% de dano",
                l => 15, l => 1f,
                SkillEffects.Strike(l => 2.5f + 0.4f * l, true, SkillEffects.Elem.Earth),
                "AxeTornado:1");

            // MaxLevel is 3, the lowest of any skill here. At level 3 the group takes -15% damage
            // for 60 s with a 20 s cooldown.
            BuffDef("NeutralBarrier", "Barreira Neutra", "Mechanic", 3, "ShieldIronSquare",
                "Campo de força que protege o grupo (15 m).",
                l => "-" + (5 * l) + "% de dano recebido por 60 s",
                l => 50, 20f, l => 60f, true,
                new[] { E(Fx.DamageReductionPct, 5) }, null, "MadoLicense:3");

            // ----- GENETIC ----------------------------------------------
            PassiveDef("PotionMastery", "Maestria em Poções", "Genetic", 5, "MeadBaseHealthMajor",
                "Poções ainda mais fortes.",
                l => "+" + (10 * l) + "% de cura das poções",
                new[] { E(Fx.PotionPct, 10) });

            Def("CartCannon", "Canhão de Carga", "Genetic", 5, "Coal",
                "Dispara um projétil pesado contra o alvo.",
                l => "Projétil de terra: (30 + nível × 1,4) × " + P(0.6f + 0.2f * l),
                l => 40, l => 2f,
                SkillEffects.Missiles(SkillEffects.Elem.Earth, l => Mb(30f, 1.4f) * (0.6f + 0.2f * l), l => 1, 40f));

            // Combines the level scaling with WeightRatio, which is evaluated when the lambda
            // runs. Worked example at level 5 carrying half the carry limit: (1.5 + 1.5) × (1 +
            // 0.5) = 4.5. With no local player the factor stays 1.
            Def("CartTornado", "Tornado de Carga", "Genetic", 5, "SledgeIron",
                "Giro devastador (4 m). Mais forte quanto mais peso você carrega.",
                l => "(" + (150 + 30 * l) + "% do dano da arma) × (1 + peso carregado / peso máx.)",
                l => 30, l => 2f,
                SkillEffects.WeaponArea(l => (1.5f + 0.3f * l) * (1f + WeightRatio()), SkillEffects.AreaAt.Self, 4f, true, 40f, SkillEffects.Elem.Earth));

            // This is the only skill in the file that uses Elem.Poison. At level 5 the factor is
            // 0.6 + 0.75 = 1.35.
            Def("AcidBomb", "Bomba Ácida", "Genetic", 5, "Bilebag",
                "Bomba ácida no alvo (3 m).",
                l => "Veneno: (30 + nível × 1,2) × " + P(0.6f + 0.15f * l),
                l => 45, l => 3f,
                SkillEffects.MagicArea(SkillEffects.Elem.Poison, l => Mb(30f, 1.2f) * (0.6f + 0.15f * l), l => 1, 3f, 0f, true, false, "point"),
                "PotionMastery:1");

            // The explosion count 3 + l gives 8 at level 5. The trailing 5f and 2.5f are the only
            // values that differ from Comet's Scatter call, besides element, count and damage.
            Def("CrazyWeed", "Erva Daninha", "Genetic", 5, "Thistle",
                "Plantas explosivas brotam ao redor do alvo.",
                l => (3 + l) + " explosões de terra: (20 + nível × 0,9) × " + P(0.4f + 0.1f * l),
                l => 60, l => 6f,
                SkillEffects.Scatter(SkillEffects.Elem.Earth, l => Mb(20f, 0.9f) * (0.4f + 0.1f * l), l => 3 + l, 5f, 2.5f),
                "AcidBomb:2");

            // Same MarkArea pattern as Oratio, with an 8f range. At level 5 the bonus fraction is
            // 0.15, shown as +15%.
            Def("MandragoraHowl", "Uivo da Mandrágora", "Genetic", 5, "Turnip",
                "Grito da mandrágora: inimigos a até 8 m ficam vulneráveis por 30 s.",
                l => "Inimigos recebem +" + (3 * l) + "% do seu dano",
                l => 30, l => 5f,
                SkillEffects.MarkArea(l => 0.03f * l, 30f, 8f, "Mandrágora"));

            // ----- GUILLOTINE CROSS -------------------------------------
            Def("CrossImpact", "Impacto Cruzado", "GuillotineCross", 5, "KnifeSkollAndHati",
                "Golpe em cruz de dano altíssimo.",
                l => "Golpe com " + (400 + 60 * l) + "% de dano",
                l => 25, l => 3f,
                SkillEffects.Strike(l => 4f + 0.6f * l, true, SkillEffects.Elem.Earth));

            // Passes false, 10f and a trailing true to WeaponArea. CrossRipperSlasher, next,
            // passes the same trailing argument as false.
            Def("RollingCutter", "Corte Giratório", "GuillotineCross", 5, "KnifeBlackMetal",
                "Giro rápido com as lâminas (3 m).",
                l => (150 + 30 * l) + "% do dano da arma em área",
                l => 12, l => 1.2f,
                SkillEffects.WeaponArea(l => 1.5f + 0.3f * l, SkillEffects.AreaAt.Self, 3f, false, 10f, SkillEffects.Elem.Earth, true));

            // Targets the area around the aimed target with a 3f radius. At level 5 the multiplier
            // is 2 + 2 = 4.0.
            Def("CrossRipperSlasher", "Lâmina Cortante", "GuillotineCross", 5, "SpearChitin",
                "Arremessa lâminas que cortam a área do alvo (até 8 m).",
                l => (200 + 40 * l) + "% do dano da arma no alvo (3 m)",
                l => 20, l => 1.5f,
                SkillEffects.WeaponArea(l => 2f + 0.4f * l, SkillEffects.AreaAt.Target, 3f, false, 10f, SkillEffects.Elem.Earth, false),
                "RollingCutter:1");

            Def("CounterSlash", "Contra-Golpe", "GuillotineCross", 5, "KnifeChitin",
                "Contra-ataque giratório devastador (3 m).",
                l => (250 + 50 * l) + "% do dano da arma em área + atordoamento",
                l => 30, l => 3f,
                SkillEffects.WeaponArea(l => 2.5f + 0.5f * l, SkillEffects.AreaAt.Self, 3f, true, 30f, SkillEffects.Elem.Earth),
                "RollingCutter:3");

            PassiveDef("NewPoisonResearch", "Pesquisa de Venenos", "GuillotineCross", 10, "Ooze",
                "Domínio de venenos.",
                l => "+" + (3 * l) + "% do dano físico como veneno e +" + (5 * l) + "% de resistência a veneno",
                new[] { E(Fx.AddPoisonPct, 3), E(Fx.ResistPoisonPct, 5) });

            // The tooltip prints the next-strike multiplier with two fixed decimals. Level 5 shows
            // "2.00", from 1.6 + 0.4. The only buff effect listed is MoveSpeedPct 5 per level.
            BuffDef("CloakingExceed", "Ocultação Avançada", "GuillotineCross", 5, "CapeTrollHide",
                "Some nas sombras: mais velocidade e o próximo golpe é devastador.",
                l => "+" + (5 * l) + "% de velocidade e próximo golpe ×" + (1.6f + 0.08f * l).ToString("0.00") + " por 30 s",
                l => 25, 8f, l => 30f, false,
                new[] { E(Fx.MoveSpeedPct, 5) }, null, "RollingCutter:1");

            BuffDef("DeadlyPoison", "Veneno Mortal", "GuillotineCross", 5, "Bloodbag",
                "Envenena as lâminas com veneno mortal.",
                l => "+" + (6 * l) + "% de dano corpo a corpo e +" + (5 * l) + "% do dano como veneno por 60 s",
                l => 60, 30f, l => 60f, false,
                new[] { E(Fx.MeleePct, 6), E(Fx.AddPoisonPct, 5) }, null, "NewPoisonResearch:5");

            // ----- SHADOW CHASER ----------------------------------------
            PassiveDef("ShadowInstinct", "Instinto Sombrio", "ShadowChaser", 10, "CapeTrollHide",
                "Reflexos das sombras.",
                l => "+" + l + "% de crítico e +" + l + "% de esquiva",
                new[] { E(Fx.CritPct, 1), E(Fx.FleePct, 1) });

            Def("TriangleShot", "Tiro Triangular", "ShadowChaser", 10, "ArrowObsidian",
                "Três flechas em sequência. Requer arco.",
                l => "3 flechas com " + (150 + 30 * l) + "% de dano",
                l => 20, l => 1.5f,
                SkillEffects.BowShot(l => 1.5f + 0.3f * l, l => 3, 10f, SkillEffects.Elem.Earth));

            Def("FatalMenace", "Ameaça Fatal", "ShadowChaser", 10, "KnifeSilver",
                "Golpe nas sombras que atinge o alvo e os arredores (3 m).",
                l => (150 + 30 * l) + "% do dano da arma em área + atordoamento",
                l => 25, l => 2f,
                SkillEffects.WeaponArea(l => 1.5f + 0.3f * l, SkillEffects.AreaAt.Target, 3f, true, 20f, SkillEffects.Elem.Earth));

            // Use applies the "Cloaking" buff at level min(10, 2 × l) and always returns true. At
            // the maximum skill level of 5 this reaches exactly 10, which is also the cap.
            Def("Invisibility", "Invisibilidade", "ShadowChaser", 5, "CapeTrollHide",
                "Some nas sombras (aplica Furtividade de nível alto).",
                l => "Furtividade nível " + (2 * l) + ": próximo golpe ×" + P(1.5f + 0.2f * l),
                l => 30, l => 10f,
                l => { SkillSystem.ApplyBuff("Cloaking", Math.Min(10, 2 * l)); return true; },
                "ShadowInstinct:3");

            Def("Masquerade", "Mascarada", "ShadowChaser", 5, "HelmetTrollLeather",
                "Máscara que expõe os inimigos a até 8 m por 30 s.",
                l => "Inimigos recebem +" + (4 * l) + "% do seu dano",
                l => 30, l => 5f,
                SkillEffects.MarkArea(l => 0.04f * l, 30f, 8f, "Mascarada"),
                "ShadowInstinct:1");

            // WeakenTarget gets the fraction 0.10 + 0.06 × l. At level 5 that is 0.40, matching
            // the text's -40%, applied for 30 s with the "Desarmado!" label.
            Def("StripAll", "Desarme Total", "ShadowChaser", 5, "Bronze",
                "Arranca armas do inimigo próximo: ele causa muito menos dano por 30 s.",
                l => "Alvo causa -" + (10 + 6 * l) + "% de dano",
                l => 25, l => 5f,
                SkillEffects.WeakenTarget(l => 0.10f + 0.06f * l, 30f, "Desarmado!"),
                "Masquerade:2");
        }

        /// <summary>
        /// Shared Use body for ArrowStorm and WargStrike. It returns false without attacking unless
        /// the current weapon's skill type is Bows. Otherwise it runs a target-centred WeaponArea
        /// with a fixed 3.5f radius. The radius is the same for both callers; only mult changes.
        /// </summary>
        private static bool BowArea(int lvl, float mult)
        {
            Player p = Player.m_localPlayer;
            // GetCurrentWeapon may return null, so the null check must come before m_shared is
            // read.
            ItemDrop.ItemData w = p.GetCurrentWeapon();
            if (w == null || w.m_shared.m_skillType != Skills.SkillType.Bows)
            { RoPlayer.Center("Requer um arco empunhado."); return false; }
            // The lambda ignores its level and returns mult, which the caller already scaled by
            // level. lvl is still passed to Invoke so the area effect receives the skill level.
            return SkillEffects.WeaponArea(l => mult, SkillEffects.AreaAt.Target, 3.5f, true, 20f, SkillEffects.Elem.Earth, false).Invoke(lvl);
        }
    }
}
