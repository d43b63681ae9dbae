/*
 * Fills the shared SkillDefs table with skill definitions for the Knight, Crusader, Wizard, Sage,
 * Hunter, Bard, Dancer, Priest, Monk, Blacksmith, Alchemist, Assassin and Rogue jobs. Register is
 * the single entry point and holds all the data. Active skills go straight to Def with an
 * SkillEffects factory as their use action. Passives and buffs go through PassiveDef and BuffDef,
 * which first call Def and then look the new entry up by id to attach their effect arrays, so Def
 * must always run before that lookup. Each entry's PerLevel lambda builds its tooltip text from
 * the skill level, and it repeats the same formulas that the effect lambdas use.
 */
using System;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Entities;
using RagnarokValheim.Core;
using SkillType = Skills.SkillType;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// A static registry with no state of its own. Everything it builds is stored in SkillDefs, so
    /// calling Register twice would add every id a second time.
    /// </summary>
    public static class SecondClassSkills
    {
        /// <summary>
        /// The shared constructor behind every entry. It wraps the arguments in a SkillDef and adds
        /// it, filling defaults only for SP cost, cooldown and prerequisites. The use delegate is
        /// stored exactly as given, so a null use, as passives pass, stays null.
        /// </summary>
        private static void Def(string id, string name, string job, int max, SkillKind kind, string icon,
                                string summary, Func<int, string> perLevel,
                                Func<int, int> sp, Func<int, float> cd, Func<int, bool> use,
                                params string[] prereq)
        {
            // A null sp becomes a cost of 0 at every level, and a null cd becomes a flat 1f
            // cooldown. A prereq passed explicitly as null becomes an empty array, so readers of
            // Prereq never see null. Prereq strings are written as "id:level" and are stored
            // without any check here.
            SkillDefs.Add(new SkillDef
            {
                Id = id, Name = name, Job = job, MaxLevel = max, Kind = kind, Icon = icon, Summary = summary,
                PerLevel = perLevel,
                SpCost = sp ?? (_ => 0),
                Cooldown = cd ?? (_ => 1f),
                Use = use,
                Prereq = prereq ?? new string[0]
            });
        }

        /// <summary>
        /// Passives have no SP cost, no cooldown and no use action. Their bonuses come only from
        /// the CardEffect array attached afterwards, which may itself be null, as SteelCrow passes.
        /// </summary>
        private static void PassiveDef(string id, string name, string job, int max, string icon, string summary,
                                       Func<int, string> perLevel, CardEffect[] fx, params string[] prereq)
        {
            // The three nulls fall back to Def's defaults: SpCost returns 0 and Cooldown returns
            // 1f. Use stays null.
            Def(id, name, job, max, SkillKind.Passive, icon, summary, perLevel, null, null, null, prereq);
            // This works because Def has just added the entry under this same id. If the order of
            // these two lines were swapped, Get would run before the entry exists.
            SkillDefs.Get(id).PassiveFx = fx;
        }

        /// <summary>
        /// Turns a buff's settings into an entry whose use action applies the buff either to the
        /// caster alone or to the party. The cooldown is taken as a plain float and wrapped into a
        /// constant per-level function. Duration, per-level effects and flat effects are set on the
        /// stored entry after Def returns.
        /// </summary>
        private static void BuffDef(string id, string name, string job, int max, string icon, string summary,
                                    Func<int, string> perLevel,
                                    Func<int, int> sp, float cd, Func<int, float> seconds, bool party,
                                    CardEffect[] perLevelFx, CardEffect[] flatFx, params string[] prereq)
        {
            // The party flag chooses between SkillEffects.PartyBuff and SelfBuff, both built for
            // this id. The choice is made once, at registration time, and the resulting delegate
            // is stored as Use.
            Def(id, name, job, max, SkillKind.Buff, icon, summary, perLevel, sp, _ => cd,
                party ? SkillEffects.PartyBuff(id) : SkillEffects.SelfBuff(id), prereq);
            // Re-fetches the entry that Def just added so the buff-only fields can be set on it.
            // Def keeps no reference it could return.
            var d = SkillDefs.Get(id);
            d.BuffSeconds = seconds;
            // The PerLevel texts in Register state BuffFx values as multiples of the skill level.
            // For example, E(Fx.CritPct, 1) appears as "+l%" of crit.
            d.BuffFx = perLevelFx;
            // The texts state BuffFlatFx values as constants at every level, such as SteelBody's
            // -25% speed or Cloaking's +10%. Null is allowed.
            d.BuffFlatFx = flatFx;
        }

        /// <summary>
        /// Shortcuts to SkillDefs.E and SkillDefs.W. They keep the long effect arrays in Register
        /// readable. The faction overload is for effects aimed at one Character.Faction.
        /// </summary>
        private static CardEffect E(Fx t, float v) => SkillDefs.E(t, v);
        private static CardEffect E(Fx t, float v, Character.Faction f) => SkillDefs.E(t, v, f);
        private static CardEffect W(SkillType w, float v) => SkillDefs.W(w, v);
        /// <summary>
        /// Formats a number for tooltips with at most one decimal, trimming a trailing zero. So
        /// 0.4f + 0.15f × 2 = 0.7 prints "0.7", 1.5f × 5 = 7.5 prints "7.5", and 1f + 0.2f × 5 = 2
        /// prints "2". The decimal separator follows the current culture.
        /// </summary>
        private static string P(float v) => v.ToString("0.#");
        /// <summary>
        /// Passes a pair to SkillEffects.MagicBase. The tooltips spell this pair as "(a + nível ×
        /// b)". Mb takes no skill level, so any scaling by level inside it comes from MagicBase
        /// itself. The callers multiply it by their own level factor.
        /// </summary>
        private static float Mb(float a, float b) => SkillEffects.MagicBase(a, b);

        /// <summary>
        /// Registers every skill in job order. Prerequisite strings are not resolved here. Some
        /// name ids this method never registers, such as "Bash" or "FireBall", and MagnusExorcismus
        /// names LexAeterna, which is registered after it. Within each entry, the PerLevel text and
        /// the effect lambda encode the same formula separately, so a change to one must be
        /// mirrored in the other.
        /// </summary>
        public static void Register()
        {
            // ===================== CAVALEIRO =====================
            PassiveDef("SpearMastery", "Perícia com Lança", "Knight", 10, "SpearBronze", "Aumenta o dano com lanças e atgeirs.",
                l => "+" + 3 * l + "% de dano com lanças e atgeirs", new[] { W(SkillType.Spears, 3), W(SkillType.Polearms, 3) });

            // The text's percentage and the Strike multiplier are the same formula. At level 10
            // the text shows 130 + 100 = 230%, and the Strike factor is 1.3 + 0.1 × 10 = 2.3. The
            // SP cost is a fixed 7 that ignores the level.
            Def("Pierce", "Perfurar", "Knight", 10, SkillKind.Active, "SpearFlint", "Estocada perfurante com a arma.",
                l => "Golpe com " + (130 + 10 * l) + "% de dano",
                l => 7, _ => 0.8f,
                SkillEffects.Strike(l => 1.3f + 0.1f * l, false, SkillEffects.Elem.Earth), "SpearMastery:1");

            // The target-centred area has a 3 m radius, matching the text. At level 4 the
            // multiplier is 1 + 0.25 × 4 = 2.0, shown as "200%". The SP cost grows by 1 per level,
            // from 13 to 22.
            Def("BowlingBash", "Impacto de Tyr", "Knight", 10, SkillKind.Active, "SwordIron",
                "Golpe que arremessa o alvo e atinge quem estiver perto dele (3 m).",
                l => (100 + 25 * l) + "% do dano da arma em área no alvo",
                l => 12 + l, _ => 1.5f,
                SkillEffects.WeaponArea(l => 1f + 0.25f * l, SkillEffects.AreaAt.Target, 3f, knock: true, perm: 60f),
                "Bash:5");

            // Uses a front-anchored area of 4 m instead of a target-anchored one. The knockback
            // force, set by perm, is 40 here, against 60 for BowlingBash.
            Def("BrandishSpear", "Brandir Lança", "Knight", 10, SkillKind.Active, "AtgeirIron",
                "Varredura em leque à frente (4 m).",
                l => (100 + 15 * l) + "% do dano da arma em área à frente",
                l => 12, _ => 1.5f,
                SkillEffects.WeaponArea(l => 1f + 0.15f * l, SkillEffects.AreaAt.Front, 4f, knock: true, perm: 40f),
                "Pierce:3");

            // A self buff, since party is false. Its duration and its SP cost both scale with
            // level. At level 5 it lasts 150 s, costs 10 + 20 = 30 SP, and the text reads +10%
            // speed, -15% stamina and +5% crit.
            BuffDef("TwoHandQuicken", "Rapidez com Duas Mãos", "Knight", 10, "Battleaxe", "Ataques mais leves e precisos.",
                l => "+" + 2 * l + "% de velocidade de ataque, -" + 3 * l + "% de stamina nos ataques e +" + l + "% de crítico por " + 30 * l + " s",
                l => 10 + 4 * l, 5f, l => 30f * l, false,
                new[] { E(Fx.AttackSpeedPct, 2), E(Fx.StaminaCostPct, -3), E(Fx.CritPct, 1) }, null,
                "TwoHandMastery:1");

            // Both effect arrays are null, so the guard-and-counter behaviour lives entirely in
            // the SelfBuff delegate for this id. The 3 s duration is the guard window quoted in
            // the text.
            BuffDef("CounterAttack", "Contra-Ataque", "Knight", 5, "ShieldBanded", "Fica em guarda: o próximo golpe corpo a corpo recebido é anulado e revidado.",
                l => "Revida com " + (130 + 30 * l) + "% do dano da arma (guarda de 3 s)",
                _ => 3, 3f, _ => 3f, false, null, null, "TwoHandMastery:1");

            // ===================== CRUSADER =====================
            PassiveDef("Faith", "Fé", "Crusader", 10, "HelmetIron", "Fé inabalável aumenta o HP máximo.",
                l => "+" + 3 * l + "% de HP máximo", new[] { E(Fx.MaxHpPct, 3) });

            // Has no prerequisite, so its Prereq is the empty params array. The duration is fixed
            // at 300 s. The SP cost rises by 2 per level, for example 22 at level 5.
            BuffDef("AutoGuard", "Defesa Automática", "Crusader", 10, "ShieldBoneTower", "Chance de bloquear completamente golpes inimigos.",
                l => (3 * l) + "% de chance de bloqueio por 300 s",
                l => 12 + 2 * l, 5f, _ => 300f, false, new[] { E(Fx.BlockPct, 3) }, null);

            // At level 5 the front area deals 1.2 + 0.2 × 5 = 2.2 times weapon damage within 2.5
            // m, with knockback force 80.
            Def("ShieldCharge", "Golpe de Escudo", "Crusader", 5, SkillKind.Active, "ShieldBanded",
                "Investida com o escudo que empurra e desequilibra quem estiver à frente.",
                l => (120 + 20 * l) + "% do dano da arma à frente + atordoamento",
                _ => 10, _ => 2f,
                SkillEffects.WeaponArea(l => 1.2f + 0.2f * l, SkillEffects.AreaAt.Front, 2.5f, knock: true, perm: 80f),
                "AutoGuard:5");

            // The optional fourth Strike argument adds spirit damage, computed as Mb(5, .3f) ×
            // level × 0.5, on top of the physical hit. The last argument is a string passed
            // through to Strike.
            Def("HolyCross", "Cruz Sagrada", "Crusader", 10, SkillKind.Active, "Amber", "Golpe em cruz com poder sagrado.",
                l => (130 + 10 * l) + "% do dano + dano sagrado",
                l => 11 + l, _ => 1f,
                SkillEffects.Strike(l => 1.3f + 0.1f * l, false, SkillEffects.Elem.Spirit, l => Mb(5, .3f) * l * 0.5f, "MeadHealthMinor"),
                "Faith:7");

            // The text's multiplier .4 + .15 × l shows as "1.9" at level 10, and the same
            // expression is used as x in the nova lambda below.
            Def("GrandCross", "Grande Cruz", "Crusader", 10, SkillKind.Active, "SilverNecklace",
                "Explosão sagrada ao redor (5 m). Custa 20% do HP.",
                l => "3 ondas de dano sagrado: (15 + nível × 0,8) × " + P(.4f + .15f * l),
                l => 37 + l, _ => 3f,
                l =>
                {
                    // The custom use action reads the local player directly. It therefore spends
                    // the caster's own HP, whoever is in the party.
                    var lp = Player.m_localPlayer;
                    // The cost is 20% of maximum health, recomputed on every cast. For example,
                    // 250 max HP costs 50.
                    float cost = lp.GetMaxHealth() * 0.2f;
                    // Refuses unless the player would keep more than 1 HP after paying. With 250
                    // max HP the cost is 50, so 51 HP is refused and 52 HP goes ahead, leaving 2.
                    // Returning false reports the skill as not used.
                    if (lp.GetHealth() <= cost + 1f) { RoPlayer.Center("HP insuficiente."); return false; }
                    // HP is spent before the nova is built and run, so the cast's result below
                    // does not affect the payment.
                    lp.UseHealth(cost);
                    // MagicNova returns a per-level use delegate, which is invoked at once with
                    // the same level so its success result becomes this skill's result. Three
                    // waves and a 5 m radius match the description and the text.
                    return SkillEffects.MagicNova(SkillEffects.Elem.Spirit, x => Mb(15, .8f) * (.4f + .15f * x),
                                                  x => 3, 5f, 0.4f, false, false, "cheer")(l);
                },
                "HolyCross:6");

            // A party buff with two faction-scoped resistances. The text reads 5 × l percent for
            // each faction, so 25% at level 5.
            BuffDef("Providence", "Providência", "Crusader", 5, "TrophyWraith", "Grupo (15 m) resiste a mortos-vivos e demônios.",
                l => "-" + 5 * l + "% de dano de mortos-vivos e demônios por 180 s",
                _ => 30, 3f, _ => 180f, true,
                new[] { E(Fx.ResistFactionPct, 5, Character.Faction.Undead), E(Fx.ResistFactionPct, 5, Character.Faction.Demon) },
                null, "Faith:5");

            // ===================== WIZARD =====================
            Def("JupitelThunder", "Trovão de Júpiter", "Wizard", 10, SkillKind.Active, "BlackCore",
                "Esferas elétricas que empurram o alvo.",
                l => (l + 2) + " projéteis de raio de (8 + nível × 0,6)",
                l => 20 + 3 * l, l => 1f + 0.2f * l,
                SkillEffects.Missiles(SkillEffects.Elem.Lightning, l => Mb(8, .6f), l => l + 2, 40f),
                "LightningBolt:1");

            // There are always 4 waves. The per-wave factor is .4 + .1 × l, shown as "1.4" at
            // level 10. The SP cost climbs from 64 to 100.
            Def("LordOfVermilion", "Ira de Thor", "Wizard", 10, SkillKind.Active, "Thunderstone",
                "Tempestade de raios numa grande área (6 m) no alvo.",
                l => "4 ondas de raio: (10 + nível × 0,7) × " + P(.4f + .1f * l),
                l => 60 + 4 * l, _ => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Lightning, l => Mb(10, .7f) * (.4f + .1f * l), l => 4, 6f, 0.7f, false, false, "point"),
                "JupitelThunder:5");

            // Needs two prerequisites at once, and its SP cost is a flat 78. At level 10 it runs 6
            // waves with a factor of .3 + 1.0 = 1.3.
            Def("StormGust", "Nevasca", "Wizard", 10, SkillKind.Active, "TrophyHatchling", "Nevasca congelante numa área (5 m) no alvo.",
                l => "6 ondas de gelo: (10 + nível × 0,8) × " + P(.3f + .1f * l),
                _ => 78, _ => 5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Frost, l => Mb(10, .8f) * (.3f + .1f * l), l => 6, 5f, 0.6f, true, false, "point"),
                "FrostDiver:1", "JupitelThunder:3");

            // A single wave, set by _ => 1, centred on the caster within 5 m. The factor 1 + .2 ×
            // l reaches 3 at level 10.
            Def("SightRasher", "Explosão Incandescente", "Wizard", 10, SkillKind.Active, "Torch",
                "Explosão de fogo ao seu redor (5 m) que empurra os inimigos.",
                l => "Fogo: (10 + nível × 0,7) × " + P(1f + .2f * l), l => 33 + 2 * l, _ => 2f,
                SkillEffects.MagicNova(SkillEffects.Elem.Fire, l => Mb(10, .7f) * (1f + .2f * l), _ => 1, 5f, 0f, true, false, "roar"),
                "FireBall:2");

            // The meteor count (l + 2) / 2 × 2 uses integer division, which rounds l + 2 down to
            // an even number. Level 1 gives 2, levels 2 and 3 give 4, and level 10 gives 12. The
            // text and the Scatter call use the same expression, so they always agree.
            Def("MeteorStorm", "Chuva de Meteoros", "Wizard", 10, SkillKind.Active, "Obsidian", "Meteoros caem ao redor do alvo.",
                l => ((l + 2) / 2 * 2) + " meteoros de fogo: (15 + nível × 0,9) × " + P(.6f + .06f * l),
                l => 20 + 4 * l, _ => 4f,
                SkillEffects.Scatter(SkillEffects.Elem.Fire, l => Mb(15, .9f) * (.6f + .06f * l), l => (l + 2) / 2 * 2, 5f, 3f),
                "SightRasher:2");

            // Has a maximum of level 5 and no prerequisite. At level 5 the factor is 1 + .25 × 5 =
            // 2.25, which P prints as "2.2" or "2.3" depending on how "0.#" rounds.
            Def("HeavensDrive", "Fúria da Terra", "Wizard", 5, SkillKind.Active, "Flint",
                "A terra explode sob o alvo (4 m), desequilibrando todos.",
                l => "Dano de terra: (10 + nível × 0,7) × " + P(1f + .25f * l),
                l => 24 + 4 * l, _ => 1.5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Earth, l => Mb(10, .7f) * (1f + .25f * l), _ => 1, 4f, 0f, true, false, "point"));

            // ===================== SAGE =====================
            PassiveDef("AdvancedBook", "Estudo de Livros", "Sage", 10, "Thistle", "Estudo arcano: mais dano mágico e regeneração de SP.",
                l => "+" + 2 * l + "% de dano mágico e +" + 3 * l + "% de regeneração de SP",
                new[] { E(Fx.MagicPct, 2), E(Fx.SpRegenPct, 3) });

            // The three Endow buffs differ only in id, icon, text and the element of their single
            // effect. Each adds 8% per level, so 40% at level 5, for 600 s, and needs AdvancedBook
            // at level 3.
            BuffDef("EndowFire", "Encantar com Chamas", "Sage", 5, "Coal", "Encanta as armas do grupo (15 m) com fogo.",
                l => "+" + 8 * l + "% do dano físico como fogo por 600 s",
                _ => 30, 2f, _ => 600f, true, new[] { E(Fx.AddFirePct, 8) }, null, "AdvancedBook:3");

            // The frost variant of the same pattern.
            BuffDef("EndowFrost", "Encantar com Gelo", "Sage", 5, "TrophyUlv", "Encanta as armas do grupo (15 m) com gelo.",
                l => "+" + 8 * l + "% do dano físico como gelo por 600 s",
                _ => 30, 2f, _ => 600f, true, new[] { E(Fx.AddFrostPct, 8) }, null, "AdvancedBook:3");

            // The lightning variant of the same pattern.
            BuffDef("EndowLightning", "Encantar com Raios", "Sage", 5, "Thunderstone", "Encanta as armas do grupo (15 m) com raios.",
                l => "+" + 8 * l + "% do dano físico como raio por 600 s",
                _ => 30, 2f, _ => 600f, true, new[] { E(Fx.AddLightningPct, 8) }, null, "AdvancedBook:3");

            // The missile count equals the level, from 1 to 5. The cooldown grows with it, so
            // level 5 waits 0.6 + 1.25 = 1.85 s.
            Def("EarthSpike", "Lanças de Terra", "Sage", 5, SkillKind.Active, "Stone", "Lanças de pedra contra o alvo; uma por nível.",
                l => l + " projétil(eis) de terra de (8 + nível × 0,6)",
                l => 12 + 2 * l, l => 0.6f + 0.25f * l,
                SkillEffects.Missiles(SkillEffects.Elem.Earth, l => Mb(8, .6f), l => l, 20f));

            // SkillEffects.Abracadabra is passed as a method group, so its signature must match
            // Func<int, bool>. It needs two prerequisites.
            Def("Abracadabra", "Abracadabra", "Sage", 10, SkillKind.Active, "MushroomJotunPuffs",
                "Lança uma habilidade aleatória de qualquer classe!",
                l => "Habilidade aleatória de até nível " + l, _ => 50, _ => 3f,
                SkillEffects.Abracadabra, "AdvancedBook:5", "EarthSpike:3");

            // ===================== HUNTER =====================
            PassiveDef("BeastBane", "Flagelo das Feras", "Hunter", 10, "TrophyNeck", "Mais dano contra animais e criaturas da floresta.",
                l => "+" + 4 * l + "% contra animais e +" + 2 * l + "% contra criaturas da floresta",
                new[] { E(Fx.VsFactionPct, 4, Character.Faction.AnimalsVeg), E(Fx.VsFactionPct, 2, Character.Faction.ForestMonsters) });

            // The fx array is null, so PassiveFx stays null. The falcon damage bonus in the text
            // is not carried by any CardEffect here.
            PassiveDef("SteelCrow", "Falcão de Aço", "Hunter", 10, "TrophyDeathsquito", "Garras de aço aumentam o dano do falcão.",
                l => "+" + 4 * l + " de dano por ataque do falcão", null);

            // The number of attacks equals the level, from 1 to 5, and the SP cost is 10 to 22.
            // The hit logic lives entirely in SkillEffects.BlitzBeat.
            Def("BlitzBeat", "Ataque do Falcão", "Hunter", 5, SkillKind.Active, "Feathers", "O falcão ataca o alvo várias vezes (escala com DEX e INT).",
                l => l + " ataque(s) do falcão", l => 7 + 3 * l, _ => 1.5f,
                SkillEffects.BlitzBeat, "SteelCrow:1");

            // A single wave within 3 m. At level 5 the factor 1 + .3 × 5 = 2.5 prints as "2.5".
            Def("FreezingTrap", "Armadilha Congelante", "Hunter", 5, SkillKind.Active, "FreezeGland",
                "Armadilha de gelo no alvo (3 m) que deixa os inimigos lentos.",
                l => "Dano de gelo: (10 + nível × 0,5) × " + P(1f + .3f * l), _ => 25, _ => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Frost, l => Mb(10, .5f) * (1f + .3f * l), _ => 1, 3f, 0f, true, false, "point"));

            // The same shape as FreezingTrap, with an earth element and a steeper factor. At level
            // 5 it is 1 + 1.75 = 2.75.
            Def("LandMine", "Armadilha Explosiva", "Hunter", 5, SkillKind.Active, "Flint", "Mina terrestre que explode no alvo (3 m).",
                l => "Dano de terra: (12 + nível × 0,6) × " + P(1f + .35f * l), _ => 10, _ => 2f,
                SkillEffects.MagicArea(SkillEffects.Elem.Earth, l => Mb(12, .6f) * (1f + .35f * l), _ => 1, 3f, 0f, true, false, "point"),
                "FreezingTrap:1");

            // The text's attribute bonus (l + 1) / 2 is integer division, so levels 1 and 2 show
            // 1, level 3 shows 2, and level 10 shows 5. The effect itself is E(Fx.AllStats, .5f),
            // half a point per level.
            BuffDef("FalconEyes", "Olhos de Falcão", "Hunter", 10, "TrophyFenring", "Visão aguçada: todos os atributos, crítico e dano à distância.",
                l => "Atributos +" + ((l + 1) / 2) + ", crítico +" + l + "%, distância +" + 2 * l + "% por 60 s",
                l => 20 + 2 * l, 10f, _ => 60f, false,
                new[] { E(Fx.AllStats, .5f), E(Fx.CritPct, 1), E(Fx.RangedPct, 2) }, null, "BlitzBeat:3");

            // ===================== BARD =====================
            PassiveDef("MusicLessons", "Lições de Música", "Bard", 10, "FineWood", "Treino musical: dano com arcos e maças, menos custo de SP.",
                l => "+" + 2 * l + "% com arcos e maças, -" + l + "% de custo de SP",
                new[] { W(SkillType.Bows, 2), W(SkillType.Clubs, 2), E(Fx.SpCostPct, -1) });

            // BowShot takes a 1.5 + 0.4 × l multiplier, one arrow, 15f, and a 0.3 lightning share.
            // At level 5 the text reads 350% plus 30% as lightning.
            Def("MelodyStrike", "Ataque Melódico", "Bard", 5, SkillKind.Active, "ArrowSilver", "Flecha carregada de som elétrico. Requer arco.",
                l => (150 + 40 * l) + "% de dano + 30% como raio",
                _ => 12, _ => 1f,
                SkillEffects.BowShot(l => 1.5f + 0.4f * l, _ => 1, 15f, SkillEffects.Elem.Lightning, 0.3f),
                "MusicLessons:1");

            // Adds 1% evasion per level to the party for 180 s. The SP cost is 24 to 42.
            BuffDef("Whistle", "Assobio", "Bard", 10, "TrophyGreydwarfShaman", "Canção que torna o grupo (15 m) mais esquivo.",
                l => "+" + l + "% de esquiva por 180 s",
                l => 22 + 2 * l, 3f, _ => 180f, true,
                new[] { E(Fx.FleePct, 1) }, null, "MusicLessons:3");

            // Four effects scale with level. The text folds MeleePct and RangedPct together as
            // "dano físico", so level 10 reads +10% speed, -20% stamina and +10% damage.
            BuffDef("SunsetCross", "Crepúsculo Sangrento", "Bard", 10, "TrophyGoblinShaman",
                "Canção de batalha: ataques mais leves e fortes para o grupo.",
                l => "+" + l + "% de velocidade de ataque, -" + 2 * l + "% de stamina nos ataques, +" + l + "% de dano físico por 180 s",
                l => 35 + 3 * l, 3f, _ => 180f, true,
                new[] { E(Fx.AttackSpeedPct, 1), E(Fx.StaminaCostPct, -2), E(Fx.MeleePct, 1), E(Fx.RangedPct, 1) }, null,
                "MusicLessons:3");

            // The cooldown reduction is 3 × l, so 30% at level 10, and the SP reduction is 2 × l.
            // The cast costs 45 to 90 SP.
            BuffDef("Bragi", "Poema de Bragi", "Bard", 10, "TrophyDragonQueen", "Poema que acelera as habilidades do grupo.",
                l => "-" + 3 * l + "% de recarga e -" + 2 * l + "% de custo de SP por 180 s",
                l => 40 + 5 * l, 5f, _ => 180f, true,
                new[] { E(Fx.CooldownPct, -3), E(Fx.SpCostPct, -2) }, null, "MusicLessons:5");

            // Pairs a 2% per-level max HP bonus with a 5% per-level regen bonus. Both fall under
            // the party flag, within the 15 m radius its description quotes.
            BuffDef("Idun", "Maçã de Idun", "Bard", 10, "Blueberries", "Canção de vitalidade para o grupo.",
                l => "+" + 2 * l + "% de HP máximo e +" + 5 * l + "% de regeneração de HP por 180 s",
                l => 40 + 5 * l, 5f, _ => 180f, true,
                new[] { E(Fx.MaxHpPct, 2), E(Fx.HpRegenPct, 5) }, null, "MusicLessons:5");

            // ===================== DANCER =====================
            PassiveDef("DanceLessons", "Lições de Dança", "Dancer", 10, "RoundLog", "Treino de dança: dano com arcos e facas, mais crítico.",
                l => "+" + 2 * l + "% com arcos e facas, +" + P(.5f * l) + "% de crítico",
                new[] { W(SkillType.Bows, 2), W(SkillType.Knives, 2), E(Fx.CritPct, .5f) });

            // Mirrors MelodyStrike, but with a spirit element at a 0.2 share and 10f in place of
            // 15f.
            Def("SlingingArrow", "Arremessar Flecha", "Dancer", 5, SkillKind.Active, "ArrowNeedle", "Flecha giratória com energia espiritual. Requer arco.",
                l => (150 + 40 * l) + "% de dano + 20% como sagrado",
                _ => 12, _ => 1f,
                SkillEffects.BowShot(l => 1.5f + 0.4f * l, _ => 1, 10f, SkillEffects.Elem.Spirit, 0.2f),
                "DanceLessons:1");

            // The broadest damage bonus in Register: DamagePct at 1% per level for the party.
            BuffDef("Humming", "Cantarolar", "Dancer", 10, "TrophyLeech", "Dança que aumenta todo o dano do grupo.",
                l => "+" + l + "% de dano por 180 s",
                l => 22 + 2 * l, 3f, _ => 180f, true,
                new[] { E(Fx.DamagePct, 1) }, null, "DanceLessons:3");

            // At level 10 it gives +10% crit and +20% crit damage. The SP cost is 43 to 70.
            BuffDef("FortuneKiss", "Beijo da Sorte", "Dancer", 10, "Honey",
                "Dança da sorte: críticos mais frequentes e fortes para o grupo.",
                l => "+" + l + "% de crítico e +" + 2 * l + "% de dano crítico por 180 s",
                l => 40 + 3 * l, 3f, _ => 180f, true,
                new[] { E(Fx.CritPct, 1), E(Fx.CritDamagePct, 2) }, null, "DanceLessons:3");

            // Pairs a max SP increase with a cost reduction. Both scale with level and last 180 s.
            BuffDef("ServiceForYou", "A Seu Serviço", "Dancer", 10, "MushroomBlue", "Dança que amplia o SP do grupo.",
                l => "+" + 3 * l + "% de SP máximo e -" + 2 * l + "% de custo de SP por 180 s",
                l => 40 + 5 * l, 5f, _ => 180f, true,
                new[] { E(Fx.MaxSpPct, 3), E(Fx.SpCostPct, -2) }, null, "DanceLessons:5");

            // MarkArea takes the bonus as a fraction, while the text shows a percentage. At level
            // 10 the fraction 0.02 + 0.02 × 10 = 0.22 appears as "+22%". The mark lasts 30 s
            // within 8 m.
            Def("DontForgetMe", "Não Me Esqueça", "Dancer", 10, SkillKind.Active, "MushroomYellow",
                "Dança que expõe os inimigos a até 8 m por 30 s.",
                l => "Inimigos recebem +" + (2 + 2 * l) + "% do seu dano",
                l => 28 + l, _ => 5f,
                SkillEffects.MarkArea(l => 0.02f + 0.02f * l, 30f, 8f, "Não me esqueça"),
                "DanceLessons:5");

            // ===================== PRIEST =====================
            Def("Sanctuary", "Santuário", "Priest", 10, SkillKind.Active, "MeadHealthMajor",
                "Solo sagrado (5 m): cura o grupo a cada segundo e fere mortos-vivos.",
                l => "Cura (4 + " + (2 * l) + " + nível × 0,15) por segundo, por " + (4 + l) + " s",
                l => 15 + 3 * l, _ => 5f, SkillEffects.Sanctuary);

            // Both effect arrays are null, so the absorb barrier comes only from the PartyBuff
            // delegate for this id. At level 10 the text quotes 30% of max HP.
            BuffDef("Kyrie", "Kyrie Eleison", "Priest", 10, "ShieldSilver", "Barreira que absorve dano para o grupo (15 m).",
                l => "Absorve até " + (10 + 2 * l) + "% do HP máximo (120 s)",
                _ => 20, 3f, _ => 120f, true, null, null);

            // The largest per-level step of any buff here: 20% per level, so +100% SP regen at
            // level 5.
            BuffDef("Magnificat", "Magnificat", "Priest", 5, "MeadEitrLingering", "Hino que acelera muito a regeneração de SP do grupo.",
                l => "+" + 20 * l + "% de regeneração de SP por 120 s",
                _ => 40, 5f, _ => 120f, true, new[] { E(Fx.SpRegenPct, 20) }, null);

            // Needs Kyrie at level 4 and Magnificat at level 3. At level 5 it gives LUK +30.
            BuffDef("Gloria", "Gloria", "Priest", 5, "AmberPearl", "Hino de glória: LUK para o grupo.",
                l => "LUK +" + 6 * l + " por 60 s",
                _ => 20, 5f, _ => 60f, true, new[] { E(Fx.Luk, 6) }, null, "Kyrie:4", "Magnificat:3");

            // Splits a single "physical damage" bonus into melee and ranged effects of 2% per
            // level each.
            BuffDef("Impositio", "Imposição das Mãos", "Priest", 5, "TrophyTheElder", "Bênção de batalha: mais dano físico para o grupo.",
                l => "+" + 2 * l + "% de dano corpo a corpo e à distância por 60 s",
                l => 10 + 3 * l, 3f, _ => 60f, true, new[] { E(Fx.MeleePct, 2), E(Fx.RangedPct, 2) }, null);

            // The wave count equals the level, via l => l. The per-wave damage is Mb(15, .8f) with
            // no level factor, so level raises only the number of waves. One prerequisite,
            // LexAeterna, is registered below this entry.
            Def("MagnusExorcismus", "Magnus Exorcismus", "Priest", 10, SkillKind.Active, "TrophyDraugrElite",
                "Cruz sagrada no alvo (5 m): várias ondas contra mortos-vivos e demônios.",
                l => l + " onda(s) sagradas de (15 + nível × 0,8)",
                l => 40 + 2 * l, _ => 6f,
                SkillEffects.MagicArea(SkillEffects.Elem.Spirit, l => Mb(15, .8f), l => l, 5f, 0.8f, false, true, "cheer"),
                "Sanctuary:3", "LexAeterna:1");

            // A single-level skill. MarkTarget gets a constant 0.6 fraction, which is the "+60%"
            // in the text, for 8 s.
            Def("LexAeterna", "Lex Aeterna", "Priest", 1, SkillKind.Active, "Chain",
                "Sentença divina: o alvo recebe +60% do seu dano por 8 s.",
                l => "+60% de dano no alvo por 8 s", _ => 10, _ => 4f,
                SkillEffects.MarkTarget(_ => 0.6f, 8f, "Lex Aeterna"));

            // Adds 8% of physical damage per level as spirit damage, so 40% at level 5. The SP
            // cost runs from 18 to 34.
            BuffDef("Aspersio", "Aspersio", "Priest", 5, "Wishbone",
                "Água benta nas armas do grupo (15 m): golpes e flechas causam dano sagrado (atinge todos, mais forte em mortos-vivos).",
                l => "+" + 8 * l + "% do dano físico como sagrado por 180 s",
                l => 14 + 4 * l, 3f, _ => 180f, true, new[] { E(Fx.AddSpiritPct, 8) }, null, "Impositio:1");

            // Has four levels. The text's window is 2 + l minutes and the HP is 25 × l percent, so
            // level 4 reads 6 min and 100%. The SP cost is 60 and the cooldown is 60 at every
            // level.
            Def("Resurrection", "Ressuscitar", "Priest", 4, SkillKind.Active, "MeadHealthMajor",
                "Chama de volta os aliados que morreram há pouco: quem já renasceu na cama é trazido até você e recebe HP.",
                l => "Aliados mortos nos últimos " + (2 + l) + " min voltam com " + 25 * l + "% do HP",
                _ => 60, _ => 60f, SkillEffects.Resurrect, "Sanctuary:1");

            // ===================== MONK =====================
            PassiveDef("IronHand", "Punho de Ferro", "Monk", 10, "Bronze", "Treino de punhos e maças.",
                l => "+" + 3 * l + "% com punhos e +" + 2 * l + "% com maças",
                new[] { W(SkillType.Unarmed, 3), W(SkillType.Clubs, 2) });

            // Sphere handling is internal to SkillEffects.CallSpirits. The level only caps the
            // count quoted in the text, from 1 to 5.
            Def("CallSpirits", "Invocar Esferas", "Monk", 5, SkillKind.Active, "Wisp",
                "Invoca uma esfera espiritual (até o nível). Cada esfera dá +3% de dano corpo a corpo.",
                l => "Até " + l + " esfera(s)", _ => 8, _ => 1.5f, SkillEffects.CallSpirits, "IronHand:2");

            // The effect is 2% per level of triple attack chance, so 20% at level 10. The ×2.5
            // damage named in the text has no effect value here.
            PassiveDef("TripleAttack", "Ataque Triplo", "Monk", 10, "MaceNeedle", "Chance de golpe triplo com punhos e maças.",
                l => (2 * l) + "% de chance de dano ×2,5", new[] { E(Fx.TripleAttackPct, 2) });

            // Fires up to level-many spheres through SkillEffects.FingerOffensive. That relies on
            // spheres from CallSpirits, which is its prerequisite.
            Def("FingerOffensive", "Disparo de Esferas", "Monk", 5, SkillKind.Active, "Ruby",
                "Dispara esferas espirituais no alvo (gasta as esferas).",
                l => "Dispara até " + l + " esfera(s)", _ => 10, _ => 1f, SkillEffects.FingerOffensive, "CallSpirits:3");

            // Strike gets true-strike false and spirit bonus damage of Mb(5, .3f) × l × 0.4. At
            // level 5 the physical factor is 1.5 + 2.5 = 4.0, the "400%" in the text.
            Def("Investigate", "Impacto Psíquico", "Monk", 5, SkillKind.Active, "BlackMetal",
                "Golpe que atravessa a defesa com energia espiritual.",
                l => (150 + 50 * l) + "% de dano + dano espiritual", l => 10 + 2 * l, _ => 1f,
                SkillEffects.Strike(l => 1.5f + 0.5f * l, false, SkillEffects.Elem.Spirit, l => Mb(5, .3f) * l * 0.4f),
                "CallSpirits:2");

            // The only buff here with both arrays set. Damage reduction of 8% per level is in
            // BuffFx, and the fixed -25% move speed is in BuffFlatFx. At level 5 it lasts 20 + 50
            // = 70 s, with a 30 s cooldown.
            BuffDef("SteelBody", "Corpo Fechado", "Monk", 5, "Iron",
                "Corpo de aço: muito menos dano, mas mais lento.",
                l => "-" + 8 * l + "% de dano recebido e -25% de velocidade por " + (20 + 10 * l) + " s",
                _ => 50, 30f, l => 20f + 10f * l, false,
                new[] { E(Fx.DamageReductionPct, 8) }, new[] { E(Fx.MoveSpeedPct, -25) }, "TripleAttack:5");

            // The text's formula is a multiplier of 4 + l plus the current SP divided by 100, with
            // that SP part capped at +10. The actual computation and the spending of SP and
            // spheres happen in SkillEffects.AsuraStrike.
            Def("AsuraStrike", "Punho Supremo de Asura", "Monk", 5, SkillKind.Active, "DragonTear",
                "Golpe supremo: gasta todo o SP e as esferas. Quanto mais SP, mais forte.",
                l => "Dano ×(" + (4 + l) + " + SP atual / 100, até +10)",
                _ => 10, _ => 5f, SkillEffects.AsuraStrike, "Investigate:3", "FingerOffensive:3");

            // ===================== BLACKSMITH =====================
            PassiveDef("WeaponryResearch", "Pesquisa de Armas", "Blacksmith", 10, "Hammer", "Conhecimento de armas: mais dano e chance de refino.",
                l => "+" + 2 * l + "% de dano corpo a corpo e +" + l + "% de chance de refino",
                new[] { E(Fx.MeleePct, 2), E(Fx.RefinePct, 1) });

            // A passive with a fire resistance of 8% per level and a general damage reduction of
            // 1% per level. At level 5 that is 40% and 5%.
            PassiveDef("SkinTempering", "Pele Temperada", "Blacksmith", 5, "TrollHide", "Trabalho na forja endurece a pele.",
                l => "+" + 8 * l + "% de resistência a fogo e -" + l + "% de dano recebido",
                new[] { E(Fx.ResistFirePct, 8), E(Fx.DamageReductionPct, 1) });

            // Mixes stat effects with weapon-type effects from W inside one party buff array. At
            // level 5 it gives +15% speed, -20% stamina and +10% with axes and clubs.
            BuffDef("AdrenalineRush", "Adrenalina", "Blacksmith", 5, "MeadStaminaLingering",
                "Grupo (15 m) ataca com machados e maças gastando menos stamina.",
                l => "+" + 3 * l + "% de velocidade de ataque, -" + 4 * l + "% de stamina nos ataques e +" + 2 * l + "% com machados e maças por 120 s",
                l => 17 + 3 * l, 3f, _ => 120f, true,
                new[] { E(Fx.AttackSpeedPct, 3), E(Fx.StaminaCostPct, -4), W(SkillType.Axes, 2), W(SkillType.Clubs, 2) }, null,
                "WeaponryResearch:1");

            // A party buff of 2% melee damage per level, so 10% at level 5.
            BuffDef("WeaponPerfection", "Perfeição de Arma", "Blacksmith", 5, "IronNails", "Armas do grupo (15 m) perfeitamente afiadas.",
                l => "+" + 2 * l + "% de dano corpo a corpo por 60 s",
                _ => 20, 3f, _ => 60f, true, new[] { E(Fx.MeleePct, 2) }, null, "AdrenalineRush:2");

            // A self buff, since party is false, with DamagePct at 4% per level. At level 5 that
            // is +20%.
            BuffDef("PowerThrust", "Amplificar Poder", "Blacksmith", 5, "SledgeDemolisher", "Força bruta: mais dano de todo tipo.",
                l => "+" + 4 * l + "% de dano por 60 s",
                _ => 18, 3f, _ => 60f, false, new[] { E(Fx.DamagePct, 4) }, null, "AdrenalineRush:3");

            // Needs two prerequisites. At level 5 it gives +15% crit and +25% crit damage for 60
            // s.
            BuffDef("MaximizePower", "Força Máxima", "Blacksmith", 5, "Copper", "Golpes no limite: críticos frequentes e devastadores.",
                l => "+" + 3 * l + "% de crítico e +" + 5 * l + "% de dano crítico por 60 s",
                _ => 10, 5f, _ => 60f, false, new[] { E(Fx.CritPct, 3), E(Fx.CritDamagePct, 5) }, null,
                "WeaponPerfection:3", "PowerThrust:2");

            // A front area of 3 m with knockback force 30. It has no prerequisite.
            Def("HammerFall", "Martelo de Thor", "Blacksmith", 5, SkillKind.Active, "Tin",
                "Martelada no chão que atordoa quem estiver à frente (3 m).",
                l => (120 + 20 * l) + "% do dano da arma em área + atordoamento",
                _ => 10, _ => 2f, SkillEffects.WeaponArea(l => 1.2f + 0.2f * l, SkillEffects.AreaAt.Front, 3f, knock: true, perm: 30f));

            // ===================== ALCHEMIST =====================
            PassiveDef("AxeMastery", "Perícia com Machado", "Alchemist", 10, "AxeIron", "Treino com machados e espadas.",
                l => "+" + 3 * l + "% com machados e +" + 2 * l + "% com espadas",
                new[] { W(SkillType.Axes, 3), W(SkillType.Swords, 2) });

            // PotionPct raises a multiplier at 5% per level. AidPotion below reads that value
            // through RoPlayer.Stats.PotionMult.
            PassiveDef("PotionResearch", "Pesquisa de Poções", "Alchemist", 10, "Vineberry", "Poções RO e Arremessar Poção curam mais.",
                l => "+" + 5 * l + "% de cura das poções", new[] { E(Fx.PotionPct, 5) });

            // The smallest area here, 1.8 m. At level 5 the single-wave factor is 1 + 1.5 = 2.5.
            Def("AcidTerror", "Terror Ácido", "Alchemist", 5, SkillKind.Active, "Guck", "Frasco de ácido no alvo (1,8 m).",
                l => "Dano de veneno: (10 + nível × 0,7) × " + P(1f + .3f * l), _ => 15, _ => 1.5f,
                SkillEffects.MagicArea(SkillEffects.Elem.Poison, l => Mb(10, .7f) * (1f + .3f * l), _ => 1, 1.8f, 0f, true, false, "point"),
                "PotionResearch:1");

            // Runs 5 waves at an interval of 1f, matching the "5 s" in the description. The factor
            // .6 + .2 × l reaches 1.6 at level 5.
            Def("Demonstration", "Demonstração", "Alchemist", 5, SkillKind.Active, "Tar",
                "Frasco incendiário: fogo contínuo no alvo (3 m) por 5 s.",
                l => "5 ondas de fogo: (6 + nível × 0,4) × " + P(.6f + .2f * l), _ => 10, _ => 3f,
                SkillEffects.MagicArea(SkillEffects.Elem.Fire, l => Mb(6, .4f) * (.6f + .2f * l), _ => 5, 3f, 1f, false, false, "point"),
                "PotionResearch:4");

            // PotionMult is read inside the lambda, so it is taken at cast time, not at
            // registration. At level 10 the base heal is 20 + 150 = 170, which is then multiplied.
            Def("AidPotion", "Arremessar Poção", "Alchemist", 10, SkillKind.Active, "MeadHealthLingering",
                "Arremessa poções de cura no grupo (15 m).",
                l => "Cura " + (20 + 15 * l) + " × bônus de Pesquisa de Poções", _ => 10, _ => 2f,
                SkillEffects.PartyHeal(l => (20f + 15f * l) * RoPlayer.Stats.PotionMult, "cheer"), "PotionResearch:5");

            // P formats the fractional reduction 1.5 × l, so level 5 shows "7.5". Poison
            // resistance is 6% per level.
            BuffDef("ChemicalProtection", "Proteção Química", "Alchemist", 5, "Bilebag",
                "Revestimento químico protege o grupo (15 m).",
                l => "-" + P(1.5f * l) + "% de dano e +" + 6 * l + "% de resistência a veneno por 300 s",
                _ => 25, 3f, _ => 300f, true,
                new[] { E(Fx.DamageReductionPct, 1.5f), E(Fx.ResistPoisonPct, 6) }, null, "AxeMastery:3");

            // ===================== ASSASSIN =====================
            PassiveDef("KatarMastery", "Perícia com Garras", "Assassin", 10, "KnifeChitin", "Treino com punhos e facas.",
                l => "+" + 3 * l + "% com punhos e facas",
                new[] { W(SkillType.Unarmed, 3), W(SkillType.Knives, 3) });

            // The true flag passed to Strike differs from BackStab, which uses the same 1.6 + 0.3
            // × l factor. At level 10 that factor is 4.6, shown as "460%".
            Def("SonicBlow", "Lâminas Destruidoras", "Assassin", 10, SkillKind.Active, "KnifeBlackMetal",
                "Sequência de golpes rapidíssimos.",
                l => "Golpe com " + (160 + 30 * l) + "% de dano", l => 14 + 2 * l, _ => 1.5f,
                SkillEffects.Strike(l => 1.6f + 0.3f * l, true, SkillEffects.Elem.Earth), "KatarMastery:4");

            // No per-level effect is attached. The ambush multiplier 1.5 + .1 × l appears only in
            // the text, for example "2.5" at level 10. The flat +10% move speed is the only
            // CardEffect.
            BuffDef("Cloaking", "Furtividade", "Assassin", 10, "CapeTrollHide",
                "Fica nas sombras: o próximo golpe corpo a corpo é uma emboscada.",
                l => "Próximo golpe ×" + P(1.5f + .1f * l) + " e +10% de velocidade (30 s)",
                _ => 15, 10f, _ => 30f, false, null, new[] { E(Fx.MoveSpeedPct, 10) });

            // Passes its remaining WeaponArea options positionally, including an earth element,
            // where the other calls name only knock and perm. The area radius is 2.5 m and the SP
            // cost is 3.
            Def("Grimtooth", "Lâmina Sombria", "Assassin", 5, SkillKind.Active, "SpearChitin",
                "Lâminas que brotam do chão sob o alvo (até 8 m).",
                l => (120 + 20 * l) + "% do dano da arma em área no alvo", _ => 3, _ => 1f,
                SkillEffects.WeaponArea(l => 1.2f + 0.2f * l, SkillEffects.AreaAt.Target, 2.5f, false, 10f, SkillEffects.Elem.Earth, false),
                "Cloaking:2", "SonicBlow:5");

            // A self-only poison enchant of 5% per level, so 50% at level 10, with no
            // prerequisite.
            BuffDef("EnchantPoison", "Encantar com Veneno", "Assassin", 10, "Ooze",
                "Envenena a própria arma.",
                l => "+" + 5 * l + "% do dano físico como veneno por 120 s", _ => 20, 3f, _ => 120f,
                false, new[] { E(Fx.AddPoisonPct, 5) }, null);

            // Five waves at an interval of 1f within 3 m. The per-wave factor .5 + .1 × l reaches
            // 1.5 at level 10.
            Def("VenomDust", "Névoa Tóxica", "Assassin", 10, SkillKind.Active, "Bloodbag",
                "Nuvem venenosa no alvo (3 m) por 5 s.",
                l => "5 ondas de veneno: (4 + nível × 0,3) × " + P(.5f + .1f * l), _ => 20, _ => 4f,
                SkillEffects.MagicArea(SkillEffects.Elem.Poison, l => Mb(4, .3f) * (.5f + .1f * l), _ => 5, 3f, 1f, false, false, "point"),
                "EnchantPoison:5");

            // ===================== ROGUE =====================
            PassiveDef("Snatcher", "Ladrão Habilidoso", "Rogue", 10, "DeerHide", "Chance de furtar automaticamente ao golpear.",
                l => P(1.5f * l) + "% de chance de furto a cada golpe", new[] { E(Fx.SnatchPct, 1.5f) });

            // DiscountPct is 2% per level, so the text reads -20% at level 10.
            PassiveDef("Haggle", "Pechinchar", "Rogue", 10, "SilverOre", "Lábia afiada: desconto nas lojas.",
                l => "-" + 2 * l + "% nos preços de compra", new[] { E(Fx.DiscountPct, 2) });

            // The SP cost is a flat 16. The physical factor matches SonicBlow, but the true flag
            // is false here.
            Def("BackStab", "Apunhalar", "Rogue", 10, SkillKind.Active, "KnifeCopper", "Golpe traiçoeiro de dano altíssimo.",
                l => "Golpe com " + (160 + 30 * l) + "% de dano", l => 16, _ => 2f,
                SkillEffects.Strike(l => 1.6f + 0.3f * l, false, SkillEffects.Elem.Earth), "Snatcher:4");

            // Uses AreaAt.Self, so the 3 m area is centred on the caster. At level 5 the factor is
            // 1 + 1.0 = 2.0, shown as "200%".
            Def("Raid", "Ataque Surpresa", "Rogue", 5, SkillKind.Active, "AxeFlint", "Ataque giratório ao redor (3 m) que atordoa.",
                l => (100 + 20 * l) + "% do dano da arma em área + atordoamento",
                _ => 15, _ => 2f, SkillEffects.WeaponArea(l => 1f + 0.2f * l, SkillEffects.AreaAt.Self, 3f, knock: true, perm: 30f),
                "BackStab:2");

            // WeakenTarget takes a fraction. At level 5 the value 0.05 + 0.25 = 0.30 is the "-30%"
            // shown, for 30 s. The last argument is a message string.
            Def("StripWeapon", "Desarmar", "Rogue", 5, SkillKind.Active, "Bronze", "Desarma o inimigo próximo: ele causa menos dano por 30 s.",
                l => "Alvo causa -" + (5 + 5 * l) + "% de dano",
                l => 12 + 2 * l, _ => 3f, SkillEffects.WeakenTarget(l => 0.05f + 0.05f * l, 30f, "Desarmado!"));

            // Reuses MarkTarget with the same fraction curve as StripWeapon, so the target takes
            // +10% to +30% more damage from the caster for 30 s.
            Def("StripArmor", "Remover Armadura", "Rogue", 5, SkillKind.Active, "ArmorLeatherChest",
                "Arranca a proteção do alvo: ele recebe mais dano seu por 30 s.",
                l => "Alvo recebe +" + (5 + 5 * l) + "% do seu dano",
                l => 12 + 2 * l, _ => 3f, SkillEffects.MarkTarget(l => 0.05f + 0.05f * l, 30f, "Sem armadura!"),
                "StripWeapon:1");
        }
    }
}
