/*
 * Builds a static catalog of skill definitions, keyed by string id, and fills it once in the
 * static constructor the first time the class is used. Each SkillDef holds display text and
 * per-level formulas as delegates of the level (PerLevel, SpCost, Cooldown, BuffSeconds), and
 * castable skills also get a Use delegate from SkillEffects. Stat effects (CardEffect arrays) are
 * attached afterwards by id through Passive, Buff and direct property sets. The constructor
 * registers the base first-class skills, then AddExtraFirstClassSkills, the second- and
 * third-class registrars, and FirstClassFx last, because that method finds earlier entries by id.
 * Get returns null for unknown ids, and Describe turns a definition and a learned level into
 * tooltip text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using RagnarokValheim.Core;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Catálogo central de habilidades. Cada habilidade é inteiramente
    /// configurada por dados (Func por nível).
    /// </summary>
    public static class SkillDefs
    {
        /// <summary>
        /// Keeps registration order and is a plain list, so a duplicate id passed to Add appears
        /// here twice. Static field initializers run before the static constructor body, so this
        /// list exists before the first Add call.
        /// </summary>
        public static readonly List<SkillDef> All = new List<SkillDef>();
        /// <summary>
        /// Lookup by id. A later Add with the same id overwrites the earlier entry here, while All
        /// keeps both.
        /// </summary>
        public static readonly Dictionary<string, SkillDef> ById = new Dictionary<string, SkillDef>();

        /// <summary>
        /// Order matters. FirstClassFx runs last because it looks up ids registered earlier in this
        /// constructor and in AddExtraFirstClassSkills ("Angelus", "LoudExclamation"). It also looks
        /// up ids not added in this file ("AidPotion", "Epiclesis"). Get returns null for an id not
        /// yet added, and assigning through that null throws during type initialization.
        /// </summary>
        static SkillDefs()
        {
        // ===================== Habilidades Básicas =====================
        Add(new SkillDef
        {
            Id = "BasicSkill", Name = "Habilidades Básicas", Job = "Novice", MaxLevel = 9,
            Kind = SkillKind.Passive, Icon = "Club",
            Summary = "Fundamentos de aventureiro. Nível 9 é necessário para escolher a 1ª classe.",
            PerLevel = l => $"+{l} de peso máximo"
        });
        // PerLevel, SpCost and Cooldown ignore the level and return constants, which fits MaxLevel
        // 1. InstantHeal and SelfOnly are not set here; FirstClassFx sets them later by id.
        Add(new SkillDef
        {
            Id = "FirstAid", Name = "Primeiros Socorros", Job = "Novice", MaxLevel = 1,
            Kind = SkillKind.Active, Innate = true,
            Icon = "Raspberry", Summary = "Faz um curativo rápido em si mesmo.",
            PerLevel = l => "Recupera 12 de HP",
            SpCost = l => 3, Cooldown = l => 3f,
            Use = SkillEffects.FirstAid
        });

        // ===================== Espadachim =====================
        Add(new SkillDef
        {
            Id = "SwordMastery", Name = "Perícia com Espada", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "SwordBronze",
            Summary = "Aumenta o dano com espadas e facas.",
            PerLevel = l => $"+{3 * l}% de dano com espadas e facas"
        });
        // Prereq entries use the form "Id:level". Describe splits on ':' to show the prerequisite
        // name and the required level, for example "SwordMastery:1" shows as the sword mastery
        // name with "nv. 1".
        Add(new SkillDef
        {
            Id = "TwoHandMastery", Name = "Perícia com Armas Pesadas", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "AtgeirBronze",
            Prereq = new[] { "SwordMastery:1" },
            Summary = "Aumenta o dano com machados, lanças e atgeirs.",
            PerLevel = l => $"+{3 * l}% de dano com machados, lanças e atgeirs"
        });
        // The 10 × level in this text matches the HpRegenPct 10 that FirstClassFx attaches to this
        // id.
        Add(new SkillDef
        {
            Id = "IncHpRecovery", Name = "Vigor", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "CookedMeat",
            Summary = "Aumenta a regeneração de HP.",
            PerLevel = l => $"+{10 * l}% de regeneração de HP"
        });
        // The formulas grow with level: at level 3 the text reads 145% damage and SpCost is 8 + 3
        // = 11. Cooldown stays at 1.2 s for every level.
        Add(new SkillDef
        {
            Id = "Bash", Name = "Golpe Fulminante", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "MaceBronze",
            Summary = "Ataque especial da arma empunhada com dano ampliado.",
            PerLevel = l => $"Ataque especial com {100 + 15 * l}% de dano",
            SpCost = l => 8 + l, Cooldown = l => 1.2f,
            Use = SkillEffects.Bash
        });
        // The 5 × level bonus exists only in this text; the mechanics are in SkillEffects.Provoke.
        Add(new SkillDef
        {
            Id = "Provoke", Name = "Provocar", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "TrophyBoar",
            Summary = "Provoca o inimigo à frente, que passa a receber mais dano dos seus golpes por 30 s.",
            PerLevel = l => $"Alvo recebe +{5 * l}% de dano seu",
            SpCost = l => 4 + l, Cooldown = l => 2f,
            Use = SkillEffects.Provoke
        });
        // SpCost and Cooldown are flat, so only the damage percentage changes with level: 120% at
        // level 1 and 300% at level 10.
        Add(new SkillDef
        {
            Id = "MagnumBreak", Name = "Impacto Explosivo", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "SurtlingCore",
            Prereq = new[] { "Bash:5" },
            Summary = "Explosão de fogo ao seu redor (raio de 4 m) que empurra os inimigos.",
            PerLevel = l => $"{100 + 20 * l}% do dano da arma + 20% de fogo, em área",
            SpCost = l => 30, Cooldown = l => 2f,
            Use = SkillEffects.MagnumBreak
        });
        // BuffSeconds and the duration in PerLevel use the same formula 10 + 3 × level (40 s at
        // level 10). SelfBuff("Endure") is called once here, at registration, and its return value
        // is stored as Use.
        Add(new SkillDef
        {
            Id = "Endure", Name = "Vigor Inabalável", Job = "Swordman", MaxLevel = 10,
            Kind = SkillKind.Buff, Icon = "ShieldWood",
            Prereq = new[] { "Provoke:5" },
            Summary = "Reduz o dano recebido por alguns segundos.",
            PerLevel = l => $"-{3 * l}% de dano recebido por {10 + 3 * l} s",
            SpCost = l => 10, Cooldown = l => 10f, BuffSeconds = l => 10 + 3 * l,
            Use = SkillEffects.SelfBuff("Endure")
        });

        // ===================== Mago =====================
        Add(new SkillDef
        {
            Id = "FireBolt", Name = "Lanças de Fogo", Job = "Mage", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "StaffFireball",
            Summary = "Dispara projéteis de fogo; um projétil por nível.",
            PerLevel = l => $"{l} projétil(eis) de fogo",
            SpCost = l => 10 + 2 * l, Cooldown = l => 0.6f + 0.25f * l,
            Use = l => SkillEffects.Bolts(l, SkillEffects.Element.Fire)
        });
        // Shares the bolt formulas with FireBolt and differs only in element and text. At level 4,
        // SpCost is 10 + 8 = 18 and Cooldown is 0.6 + 1.0 = 1.6 s.
        Add(new SkillDef
        {
            Id = "ColdBolt", Name = "Lanças de Gelo", Job = "Mage", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "StaffIceShards",
            Summary = "Dispara projéteis de gelo; um projétil por nível.",
            PerLevel = l => $"{l} projétil(eis) de gelo",
            SpCost = l => 10 + 2 * l, Cooldown = l => 0.6f + 0.25f * l,
            Use = l => SkillEffects.Bolts(l, SkillEffects.Element.Frost)
        });
        // Same formulas as the other two bolt skills, with the Lightning element.
        Add(new SkillDef
        {
            Id = "LightningBolt", Name = "Relâmpago", Job = "Mage", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "Thunderstone",
            Summary = "Dispara projéteis elétricos; um projétil por nível.",
            PerLevel = l => $"{l} projétil(eis) de raio",
            SpCost = l => 10 + 2 * l, Cooldown = l => 0.6f + 0.25f * l,
            Use = l => SkillEffects.Bolts(l, SkillEffects.Element.Lightning)
        });
        // (l + 1) / 2 is integer division, so levels 1 and 2 both fire 1 projectile and level 10
        // fires 5. The same count is used in PerLevel and in the Bolts call, so the text and the
        // effect stay the same.
        Add(new SkillDef
        {
            Id = "SoulStrike", Name = "Espíritos Anciões", Job = "Mage", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "Wisp",
            Summary = "Projéteis espirituais, muito eficazes contra mortos-vivos.",
            PerLevel = l => $"{(l + 1) / 2} projétil(eis) espirituais",
            SpCost = l => 18 + 2 * l, Cooldown = l => 1f,
            Use = l => SkillEffects.Bolts((l + 1) / 2, SkillEffects.Element.Spirit)
        });
        // The 10 × level here matches the SpRegenPct 10 attached by FirstClassFx.
        Add(new SkillDef
        {
            Id = "IncSpRecovery", Name = "Meditação", Job = "Mage", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "Eitr",
            Summary = "Aumenta a regeneração de SP (Eitr).",
            PerLevel = l => $"+{10 * l}% de regeneração de SP"
        });

        // ===================== Arqueiro =====================
        Add(new SkillDef
        {
            Id = "OwlsEye", Name = "Olhos de Coruja", Job = "Archer", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "TrophyDeer",
            Summary = "Aumenta a DEX permanentemente.",
            PerLevel = l => $"DEX +{l}"
        });
        // Needs OwlsEye at level 3. The 2 × level matches the RangedPct 2 attached later.
        Add(new SkillDef
        {
            Id = "VulturesEye", Name = "Olhos de Águia", Job = "Archer", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "Feathers",
            Prereq = new[] { "OwlsEye:3" },
            Summary = "Aumenta o dano à distância.",
            PerLevel = l => $"+{2 * l}% de dano à distância"
        });
        // Cost and cooldown are flat. Only the per-arrow damage grows: 110% at level 1, 200% at
        // level 10.
        Add(new SkillDef
        {
            Id = "DoubleStrafe", Name = "Rajada de Flechas", Job = "Archer", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "ArrowFlint",
            Summary = "Dispara duas flechas de uma vez (gasta 1 flecha). Requer arco.",
            PerLevel = l => $"2 flechas com {100 + 10 * l}% de dano cada",
            SpCost = l => 12, Cooldown = l => 1f,
            Use = SkillEffects.DoubleStrafe
        });
        // Its prerequisite is checked against the level of DoubleStrafe. At level 5 the text reads
        // 6 arrows with 100% damage.
        Add(new SkillDef
        {
            Id = "ArrowShower", Name = "Chuva de Flechas", Job = "Archer", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "ArrowFire",
            Prereq = new[] { "DoubleStrafe:5" },
            Summary = "Faz chover flechas numa área à frente (gasta 1 flecha). Requer arco.",
            PerLevel = l => $"6 flechas com {75 + 5 * l}% de dano em área",
            SpCost = l => 15, Cooldown = l => 2f,
            Use = SkillEffects.ArrowShower
        });
        // FirstClassFx gives this buff per-level Agi 1, Dex 1 and DrawSpeedPct 2. Duration and
        // BuffSeconds both follow 60 + 20 × level (260 s at level 10).
        Add(new SkillDef
        {
            Id = "ImproveConcentration", Name = "Concentração", Job = "Archer", MaxLevel = 10,
            Kind = SkillKind.Buff, Icon = "MeadStaminaMinor",
            Prereq = new[] { "VulturesEye:1" },
            Summary = "Aumenta AGI e DEX temporariamente.",
            PerLevel = l => $"AGI e DEX +{l} por {60 + 20 * l} s",
            SpCost = l => 20 + 5 * l, Cooldown = l => 5f, BuffSeconds = l => 60 + 20 * l,
            Use = SkillEffects.SelfBuff("ImproveConcentration")
        });

        // ===================== Acólito =====================
        Add(new SkillDef
        {
            Id = "Heal", Name = "Curar", Job = "Acolyte", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "MeadHealthMinor",
            Summary = "Cura você e aliados a até 15 m. Escala com nível de base e INT.",
            PerLevel = l => $"Cura ≈ (Base + INT) / 8 × {4 + 8 * l} × 0,15",
            SpCost = l => 10 + 3 * l, Cooldown = l => 1.5f,
            Use = SkillEffects.Heal
        });
        // Its prerequisite names DivineProtection, which is registered further down. That works
        // because Describe resolves prerequisite names through Get when it is called, not at
        // registration.
        Add(new SkillDef
        {
            Id = "Blessing", Name = "Benção", Job = "Acolyte", MaxLevel = 10,
            Kind = SkillKind.Buff, Icon = "TrophyEikthyr",
            Prereq = new[] { "DivineProtection:5" },
            Summary = "STR, INT e DEX extras para você e aliados a até 15 m.",
            PerLevel = l => $"STR/INT/DEX +{l} por {60 + 20 * l} s",
            SpCost = l => 28 + 4 * l, Cooldown = l => 2f, BuffSeconds = l => 60 + 20 * l,
            Use = SkillEffects.PartyBuff("Blessing")
        });
        // The text value 2 + level comes from the Buff call in FirstClassFx: per-level Agi 1 plus
        // flat Agi 2 and MoveSpeedPct 10. At level 4 that shows AGI +6.
        Add(new SkillDef
        {
            Id = "IncreaseAgi", Name = "Aumentar Agilidade", Job = "Acolyte", MaxLevel = 10,
            Kind = SkillKind.Buff, Icon = "Feathers",
            Prereq = new[] { "Heal:3" },
            Summary = "AGI e velocidade para você e aliados a até 15 m. Custa 15 de HP.",
            PerLevel = l => $"AGI +{2 + l} e +10% de velocidade por {60 + 20 * l} s",
            SpCost = l => 18 + 3 * l, Cooldown = l => 2f, BuffSeconds = l => 60 + 20 * l,
            Use = SkillEffects.IncreaseAgi
        });
        // Passive only: the 3 × level text matches the two ResistFactionPct 3 effects, one for
        // Undead and one for Demon, attached in FirstClassFx.
        Add(new SkillDef
        {
            Id = "DivineProtection", Name = "Proteção Divina", Job = "Acolyte", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "ShieldBronzeBuckler",
            Summary = "Reduz o dano recebido de mortos-vivos e demônios.",
            PerLevel = l => $"-{3 * l}% de dano de mortos-vivos e demônios"
        });
        // Mirrors DivineProtection on the damage side, with VsFactionPct 3 for Undead and Demon.
        Add(new SkillDef
        {
            Id = "DemonBane", Name = "Flagelo do Mal", Job = "Acolyte", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "MaceIron",
            Prereq = new[] { "DivineProtection:3" },
            Summary = "Aumenta o dano contra mortos-vivos e demônios.",
            PerLevel = l => $"+{3 * l}% de dano contra mortos-vivos e demônios"
        });

        // ===================== Mercador =====================
        Add(new SkillDef
        {
            Id = "EnlargeWeight", Name = "Aumentar Capacidade", Job = "Merchant", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "BeltStrength",
            Summary = "Aumenta o peso máximo.",
            PerLevel = l => $"+{20 * l} de peso máximo"
        });
        // ToString("0.#") keeps at most one decimal, so level 3 shows 7.2 and level 5 shows 12.
        // The decimal separator follows the current culture.
        Add(new SkillDef
        {
            Id = "Discount", Name = "Desconto", Job = "Merchant", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "Coins",
            Prereq = new[] { "EnlargeWeight:3" },
            Summary = "Paga menos nas lojas de NPC.",
            PerLevel = l => "-" + (2.4f * l).ToString("0.#") + "% nos preços de compra"
        });
        // Same 2.4 × level format as Discount; level 10 shows 24.
        Add(new SkillDef
        {
            Id = "Overcharge", Name = "Superfaturar", Job = "Merchant", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "Ruby",
            Prereq = new[] { "Discount:3" },
            Summary = "Recebe mais ao vender para NPCs.",
            PerLevel = l => "+" + (2.4f * l).ToString("0.#") + "% no valor de venda"
        });
        // The zeny cost of 100 × level appears only in this text. The SP cost is a flat 5.
        Add(new SkillDef
        {
            Id = "Mammonite", Name = "Mammonita", Job = "Merchant", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "AxeBronze",
            Summary = "Golpe que gasta zeny para causar dano extra.",
            PerLevel = l => $"Ataque com {100 + 40 * l}% de dano; custa {100 * l} z",
            SpCost = l => 5, Cooldown = l => 1f,
            Use = SkillEffects.Mammonite
        });

        // ===================== Gatuno =====================
        Add(new SkillDef
        {
            Id = "DoubleAttack", Name = "Ataque Duplo", Job = "Thief", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "KnifeFlint",
            Summary = "Chance de causar o dobro de dano com facas.",
            PerLevel = l => $"{4 * l}% de chance de dano dobrado com facas"
        });
        // With the "0.#" format, level 1 shows 1.5 and level 2 shows 3.
        Add(new SkillDef
        {
            Id = "ImproveDodge", Name = "Perícia em Esquiva", Job = "Thief", MaxLevel = 10,
            Kind = SkillKind.Passive, Icon = "CapeDeerHide",
            Summary = "Aumenta a esquiva.",
            PerLevel = l => "+" + (1.5f * l).ToString("0.#") + "% de esquiva"
        });
        // The chance formula is text only: at level 4 it reads 30% + DEX/10.
        Add(new SkillDef
        {
            Id = "Steal", Name = "Furto", Job = "Thief", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "LeatherScraps",
            Summary = "Tenta furtar um item do inimigo à frente (uma vez por inimigo). DEX ajuda.",
            PerLevel = l => $"{10 + 5 * l}% + DEX/10 de chance",
            SpCost = l => 10, Cooldown = l => 1f,
            Use = SkillEffects.Steal
        });
        // Needs Steal at level 1. The poison value shown at level 5 is 28 plus a level-based part.
        Add(new SkillDef
        {
            Id = "Envenom", Name = "Envenenar", Job = "Thief", MaxLevel = 10,
            Kind = SkillKind.Active, Icon = "Ooze",
            Prereq = new[] { "Steal:1" },
            Summary = "Ataque que aplica veneno.",
            PerLevel = l => $"Ataque com +{8 + 4 * l} + nível/3 de veneno",
            SpCost = l => 12, Cooldown = l => 2f,
            Use = SkillEffects.Envenom
        });

        // Must run before FirstClassFx, which assigns BuffFx to "Angelus" and "LoudExclamation"
        // added there.
        AddExtraFirstClassSkills();
        // Runs before FirstClassFx, so any definitions this adds through Add are already in ById
        // when FirstClassFx looks ids up.
        SecondClassSkills.Register();
        ThirdClassSkills.Register();
        // Runs last. Besides attaching effects by id, it adds the item buffs, so those end up at
        // the tail of All.
        FirstClassFx();
    }

        // =================== Efeitos mecânicos ===================
        public static CardEffect E(Fx t, float v) => new CardEffect(t, v);
        /// <summary>
        /// Overload that carries a faction, used for the bonuses against or resistances to Undead
        /// and Demon.
        /// </summary>
        public static CardEffect E(Fx t, float v, Character.Faction f) => new CardEffect(t, v, f);
        /// <summary>
        /// Builds a WeaponPct effect tied to one weapon skill type. A mastery covering several
        /// weapon types needs one W per type.
        /// </summary>
        public static CardEffect W(Skills.SkillType w, float v) => new CardEffect(Fx.WeaponPct, v, w);
        /// <summary>
        /// Replaces whatever PassiveFx the definition had, and throws NullReferenceException if the
        /// id is not registered, because Get returns null.
        /// </summary>
        public static void Passive(string id, params CardEffect[] fx) => Get(id).PassiveFx = fx;
        public static void Buff(string id, CardEffect[] perLevel, params CardEffect[] flat)
        {
            // Throws NullReferenceException here if the id has not been added yet; the constructor
            // order exists to prevent that.
            var d = Get(id);
            // Effects meant to scale with level. LoudExclamation passes null here because it has
            // only flat effects.
            d.BuffFx = perLevel;
            // With no flat arguments, params makes this an empty array, so a call such as the one
            // for Blessing replaces any earlier BuffFlatFx with nothing.
            d.BuffFlatFx = flat;
        }

        /// <summary>Efeitos mecânicos para as habilidades de 1ª classe.</summary>
        static void FirstClassFx()
        {
            // === Passivas (valores por nível definidos em PerLevel) ===
            Passive("BasicSkill", E(Fx.CarryWeight, 1));
            // Each value is the per-level step in the matching PerLevel text: 3 here matches the 3
            // × level for swords and knives.
            Passive("SwordMastery", W(Skills.SkillType.Swords, 3), W(Skills.SkillType.Knives, 3));
            // Three separate W entries, because each effect names a single weapon skill type.
            Passive("TwoHandMastery", W(Skills.SkillType.Axes, 3), W(Skills.SkillType.Spears, 3),
                                      W(Skills.SkillType.Polearms, 3));
            // Matches the 10 × level in the IncHpRecovery text.
            Passive("IncHpRecovery", E(Fx.HpRegenPct, 10));
            Passive("IncSpRecovery", E(Fx.SpRegenPct, 10));
            Passive("OwlsEye", E(Fx.Dex, 1));
            Passive("VulturesEye", E(Fx.RangedPct, 2));
            // Two effects with the same value, one per faction, match the single 3 × level line in
            // the text.
            Passive("DivineProtection", E(Fx.ResistFactionPct, 3, Character.Faction.Undead),
                                        E(Fx.ResistFactionPct, 3, Character.Faction.Demon));
            Passive("DemonBane", E(Fx.VsFactionPct, 3, Character.Faction.Undead),
                                 E(Fx.VsFactionPct, 3, Character.Faction.Demon));
            // 20 per level matches the EnlargeWeight text; BasicSkill above uses 1 per level.
            Passive("EnlargeWeight", E(Fx.CarryWeight, 20));
            // Values with fractions, such as 2.4 and 1.5 below, match the "0.#" formatted text of
            // those skills.
            Passive("Discount", E(Fx.DiscountPct, 2.4f));
            Passive("Overcharge", E(Fx.OverchargePct, 2.4f));
            Passive("DoubleAttack", E(Fx.DoubleAttackPct, 4));
            Passive("ImproveDodge", E(Fx.FleePct, 1.5f));

            // === Suporte ===
            Buff("Blessing", new[] { E(Fx.Str, 1), E(Fx.Int, 1), E(Fx.Dex, 1) });
            // One per-level Agi plus flat Agi 2 and MoveSpeedPct 10 gives the AGI +(2 + level) and
            // the +10% speed shown in the IncreaseAgi text.
            Buff("IncreaseAgi", new[] { E(Fx.Agi, 1) }, E(Fx.Agi, 2), E(Fx.MoveSpeedPct, 10));
            // Per-level only; no flat effects are passed, so BuffFlatFx becomes empty.
            Buff("ImproveConcentration", new[] { E(Fx.Agi, 1), E(Fx.Dex, 1),
                                                 E(Fx.DrawSpeedPct, 2) });
            // Matches the 3 × level reduction in the Endure text.
            Buff("Endure", new[] { E(Fx.DamageReductionPct, 3) });
            // Angelus and LoudExclamation are added in AddExtraFirstClassSkills. This call only
            // works because that method ran first.
            Buff("Angelus", new[] { E(Fx.DamageReductionPct, 2) });
            // null per-level array with flat Str 4 and MeleePct 5, matching the fixed "STR +4 e
            // +5%" text of this single-level buff.
            Buff("LoudExclamation", null, E(Fx.Str, 4), E(Fx.MeleePct, 5));

            // === Cura instantânea ===
            Get("FirstAid").InstantHeal = true;
            // Set only for FirstAid among the instant heals here, matching its summary that it
            // heals only the caster.
            Get("FirstAid").SelfOnly = true;
            // Heal keeps its party range from its summary; only InstantHeal is set.
            Get("Heal").InstantHeal = true;
            // This id is not registered in this file, so the assignment depends on it being
            // present in ById by now.
            Get("AidPotion").InstantHeal = true;
            // Same dependency as AidPotion: a null from Get would throw during type
            // initialization.
            Get("Epiclesis").InstantHeal = true;

            // === Itens ===
            // Manual de combate: +EXP
            Add(new SkillDef
            {
                Id = "BattleManual", Name = "Manual de Combate", Job = "Item",
                MaxLevel = 1, Kind = SkillKind.Buff, Icon = "AmberPearl",
                Summary = "+50% de EXP por 30 minutos.",
                PerLevel = l => "+50% de EXP de base e de classe",
                BuffSeconds = l => 1800f,
                BuffFlatFx = new[] { E(Fx.ExpPct, 50) }
            });
            // Banquetes — efeitos de grupo
            Add(new SkillDef
            {
                Id = "RO_FeastSmall", Name = "Banquete Simples", Job = "Item",
                MaxLevel = 1, Kind = SkillKind.Buff, Icon = "MeatPlatter",
                Summary = "Banquete do grupo.",
                PerLevel = l => "+15% regen. HP, +15 stamina",
                BuffSeconds = l => 1800f,
                BuffFlatFx = new[] { E(Fx.HpRegenPct, 15), E(Fx.StaminaFlat, 15) }
            });
            // Item buffs set only BuffFlatFx and BuffSeconds, with no Use, SpCost or Cooldown.
            // 1800 s is 30 minutes.
            Add(new SkillDef
            {
                Id = "RO_FeastHunter", Name = "Banquete do Caçador", Job = "Item",
                MaxLevel = 1, Kind = SkillKind.Buff, Icon = "MeatPlatter",
                Summary = "Banquete do grupo.",
                PerLevel = l => "+5% HP máx., +3% dano",
                BuffSeconds = l => 1800f,
                BuffFlatFx = new[] { E(Fx.MaxHpPct, 5), E(Fx.DamagePct, 3) }
            });
            // Same shape as the other feasts. Its three flat effects match the three parts of the
            // PerLevel text.
            Add(new SkillDef
            {
                Id = "RO_FeastRoyal", Name = "Banquete Real", Job = "Item",
                MaxLevel = 1, Kind = SkillKind.Buff, Icon = "MeatPlatter",
                Summary = "Banquete do grupo.",
                PerLevel = l => "+8% HP máx., +5% dano, +15% regen. SP",
                BuffSeconds = l => 1800f,
                BuffFlatFx = new[] { E(Fx.MaxHpPct, 8), E(Fx.DamagePct, 5),
                                     E(Fx.SpRegenPct, 15) }
            });
        }

        /// <summary>
        /// Adds more first-class skills. It must run before FirstClassFx, which looks up Angelus
        /// and LoudExclamation added here.
        /// </summary>
        static void AddExtraFirstClassSkills()
        {
            // ===================== Habilidades adicionais =====================
            Add(new SkillDef
            {
                Id = "AutoBerserk", Name = "Fúria", Job = "Swordman", MaxLevel = 1,
                Kind = SkillKind.Passive, Icon = "TrophyFrostTroll",
                Prereq = new[] { "Endure:1" },
                Summary = "Quando o HP fica abaixo de 25%, a raiva aumenta o dano corpo a corpo.",
                PerLevel = l => "+30% de dano corpo a corpo com HP abaixo de 25%"
            });
            // (0.8 + 0.1 × level) with format "0.0" shows 0.9 at level 1 and 1.8 at level 10. The
            // rest of the formula is fixed text.
            Add(new SkillDef
            {
                Id = "NapalmBeat", Name = "Ataque Espiritual", Job = "Mage", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "GreydwarfEye",
                Summary = "Onda espiritual que atinge o alvo e os inimigos a até 3 m dele.",
                PerLevel = l => "Dano espiritual em área: (8 + nível × 0,6) × " + (0.8f + 0.1f * l).ToString("0.0"),
                SpCost = l => 9 + l, Cooldown = l => 1f,
                Use = SkillEffects.NapalmBeat
            });
            // Format "0.00" keeps two decimals: level 1 shows 1.15 and level 10 shows 2.50.
            Add(new SkillDef
            {
                Id = "FireBall", Name = "Bola de Fogo", Job = "Mage", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "TrophySurtling",
                Prereq = new[] { "FireBolt:4" },
                Summary = "Explosão de fogo no alvo, atingindo todos a até 4 m.",
                PerLevel = l => "Dano de fogo em área: (10 + nível × 1,0) × " + (1f + 0.15f * l).ToString("0.00"),
                SpCost = l => 25, Cooldown = l => 1.5f,
                Use = SkillEffects.FireBall
            });
            // SP cost goes down with level: 24 at level 1 and 15 at level 10. The multiplier shows
            // 1.1 at level 1 and 2.0 at level 10.
            Add(new SkillDef
            {
                Id = "FrostDiver", Name = "Rajada Congelante", Job = "Mage", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "FreezeGland",
                Prereq = new[] { "ColdBolt:5" },
                Summary = "Projétil de gelo poderoso que deixa o alvo lento (congelamento do Valheim).",
                PerLevel = l => "Dano de gelo: (10 + nível × 0,7) × " + (1f + 0.1f * l).ToString("0.0"),
                SpCost = l => 25 - l, Cooldown = l => 1.5f,
                Use = SkillEffects.FrostDiver
            });
            // Single-level skill with constant text and costs. Needs DoubleStrafe at level 3.
            Add(new SkillDef
            {
                Id = "ArrowRepel", Name = "Flecha Repulsora", Job = "Archer", MaxLevel = 1,
                Kind = SkillKind.Active, Icon = "ArrowObsidian",
                Prereq = new[] { "DoubleStrafe:3" },
                Summary = "Flecha que empurra o inimigo para longe. Requer arco.",
                PerLevel = l => "150% de dano e empurrão forte",
                SpCost = l => 15, Cooldown = l => 3f,
                Use = SkillEffects.ArrowRepel
            });
            // Uses level − 1 in the multiplier, so level 1 shows ×1.00 and level 5, its maximum,
            // shows ×1.60.
            Add(new SkillDef
            {
                Id = "HolyLight", Name = "Luz Divina", Job = "Acolyte", MaxLevel = 5,
                Kind = SkillKind.Active, Icon = "Crystal",
                Summary = "Raio sagrado, muito forte contra mortos-vivos.",
                PerLevel = l => $"Dano espiritual: (15 + nível × 0,9 + INT × 0,4) × {1f + 0.15f * (l - 1):0.00}",
                SpCost = l => 15, Cooldown = l => 1.5f,
                Use = SkillEffects.HolyLight
            });
            // Its per-level DamageReductionPct 2 is attached in FirstClassFx and matches the 2 ×
            // level here. Duration follows 60 + 20 × level.
            Add(new SkillDef
            {
                Id = "Angelus", Name = "Angelus", Job = "Acolyte", MaxLevel = 10,
                Kind = SkillKind.Buff, Icon = "HelmetBronze",
                Prereq = new[] { "DivineProtection:3" },
                Summary = "Abençoa as armaduras do grupo (15 m), reduzindo o dano recebido.",
                PerLevel = l => $"-{2 * l}% de dano recebido por {60 + 20 * l} s",
                SpCost = l => 20 + 3 * l, Cooldown = l => 3f, BuffSeconds = l => 60 + 20 * l,
                Use = SkillEffects.PartyBuff("Angelus")
            });
            // Needs Angelus at level 2. BuffSeconds is a constant 10 s, and the 20 s cooldown is
            // longer than the buff.
            Add(new SkillDef
            {
                Id = "Pneuma", Name = "Pneuma", Job = "Acolyte", MaxLevel = 1,
                Kind = SkillKind.Buff, Icon = "Wishbone",
                Prereq = new[] { "Angelus:2" },
                Summary = "Barreira de vento: o grupo (15 m) fica imune a ataques à distância por 10 s.",
                PerLevel = l => "Imunidade a projéteis inimigos por 10 s",
                SpCost = l => 10, Cooldown = l => 20f, BuffSeconds = l => 10f,
                Use = SkillEffects.PartyBuff("Pneuma")
            });
            // Needs DemonBane at level 3. The bonus reads 8% at level 1 and 44% at level 10.
            Add(new SkillDef
            {
                Id = "SignumCrucis", Name = "Signum Crucis", Job = "Acolyte", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "TrophySkeleton",
                Prereq = new[] { "DemonBane:3" },
                Summary = "Enfraquece mortos-vivos e demônios a até 15 m por 60 s.",
                PerLevel = l => $"Esses inimigos recebem +{4 + 4 * l}% do seu dano",
                SpCost = l => 35, Cooldown = l => 5f,
                Use = SkillEffects.SignumCrucis
            });
            // The level in its formula text is written as words, not taken from l, since the skill
            // has MaxLevel 1.
            Add(new SkillDef
            {
                Id = "Ruwach", Name = "Ruwach", Job = "Acolyte", MaxLevel = 1,
                Kind = SkillKind.Active, Icon = "Dandelion",
                Summary = "Explosão de luz sagrada ao seu redor (5 m).",
                PerLevel = l => "Dano espiritual em área: (6 + nível × 0,5) × 1,45",
                SpCost = l => 10, Cooldown = l => 2f,
                Use = SkillEffects.Ruwach
            });
            // Single-level skill gated on EnlargeWeight at level 5. The scaling with weight
            // happens in SkillEffects.CartRevolution.
            Add(new SkillDef
            {
                Id = "CartRevolution", Name = "Revolução de Carga", Job = "Merchant", MaxLevel = 1,
                Kind = SkillKind.Active, Icon = "SledgeIron",
                Prereq = new[] { "EnlargeWeight:5" },
                Summary = "Golpe giratório em área (3,5 m). Quanto mais peso você carrega, mais forte.",
                PerLevel = l => "150% do dano da arma + até 150% conforme o peso carregado",
                SpCost = l => 12, Cooldown = l => 2f,
                Use = SkillEffects.CartRevolution
            });
            // Registered without effects. FirstClassFx later attaches the flat Str 4 and MeleePct
            // 5 by id, and 300 s matches the 5 minutes in the summary.
            Add(new SkillDef
            {
                Id = "LoudExclamation", Name = "Grito de Guerra", Job = "Merchant", MaxLevel = 1,
                Kind = SkillKind.Buff, Icon = "TrophyGoblinBrute",
                Summary = "Grito que aumenta a força por 5 minutos.",
                PerLevel = l => "STR +4 e +5% de dano corpo a corpo por 300 s",
                SpCost = l => 8, Cooldown = l => 5f, BuffSeconds = l => 300f,
                Use = SkillEffects.SelfBuff("LoudExclamation")
            });
            // Constant text and costs, since MaxLevel is 1.
            Add(new SkillDef
            {
                Id = "SandAttack", Name = "Ataque de Areia", Job = "Thief", MaxLevel = 1,
                Kind = SkillKind.Active, Icon = "Stone",
                Summary = "Joga terra nos inimigos à frente, causando dano e desequilibrando-os.",
                PerLevel = l => "130% do dano da arma em área à frente + atordoamento",
                SpCost = l => 9, Cooldown = l => 3f,
                Use = SkillEffects.SandAttack
            });
            // Uses the PartyBuff factory like Blessing and Angelus, but sets no BuffSeconds.
            Add(new SkillDef
            {
                Id = "Detoxify", Name = "Desintoxicar", Job = "Thief", MaxLevel = 1,
                Kind = SkillKind.Active, Icon = "MeadPoisonResist",
                Prereq = new[] { "Envenom:3" },
                Summary = "Remove o envenenamento de você e dos aliados a até 15 m.",
                PerLevel = l => "Cura o veneno do grupo",
                SpCost = l => 10, Cooldown = l => 3f,
                Use = SkillEffects.PartyBuff("Detoxify")
            });
            // Its per-level MoveSpeedPct 4 is set inline here, not in FirstClassFx. With the
            // "0.00" format, the next-hit multiplier shows 1.24 at level 1 and 1.40 at level 5.
            Add(new SkillDef
            {
                Id = "Hiding", Name = "Esconderijo", Job = "Thief", MaxLevel = 5,
                Kind = SkillKind.Buff, Icon = "CapeDeerHide",
                Prereq = new[] { "ImproveDodge:3" },
                Summary = "Some nas sombras por alguns segundos: anda mais rápido e o próximo golpe corpo a corpo é mais forte.",
                PerLevel = l => $"+{4 * l}% de velocidade e próximo golpe ×{1.2f + 0.04f * l:0.00} por 20 s",
                SpCost = l => 10, Cooldown = l => 8f, BuffSeconds = l => 20f,
                BuffFx = new[] { E(Fx.MoveSpeedPct, 4) },
                Use = SkillEffects.SelfBuff("Hiding")
            });
            // SpCost uses integer division: level 1 costs 8, level 3 costs 9, level 10 costs 13.
            // The first Strike argument, 1.2 + 0.1 × level, is the 120 + 10 × level percent in the
            // text (1.5 at level 3).
            Add(new SkillDef
            {
                Id = "LowStrike", Name = "Golpe Baixo", Job = "Thief", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "KnifeCopper",
                Prereq = new[] { "DoubleAttack:3" },
                Summary = "Golpe rápido nas pernas do inimigo, que o desequilibra.",
                PerLevel = l => $"{120 + 10 * l}% do dano da arma",
                SpCost = l => 8 + l / 2, Cooldown = l => 1.5f,
                Use = SkillEffects.Strike(l => 1.2f + 0.1f * l, true, SkillEffects.Elem.Earth, null, null)
            });
            // In BowShot, the first lambda (0.7 + 0.08 × level) matches the 70 + 8 × level percent
            // text, and the second always returns 3, the arrow count in the text.
            Add(new SkillDef
            {
                Id = "TripleArrow", Name = "Rajada Tripla", Job = "Archer", MaxLevel = 10,
                Kind = SkillKind.Active, Icon = "ArrowBronze",
                Prereq = new[] { "DoubleStrafe:5" },
                Summary = "Dispara três flechas em leque (gasta 1 flecha). Requer arco.",
                PerLevel = l => $"3 flechas com {70 + 8 * l}% de dano cada",
                SpCost = l => 16, Cooldown = l => 2f,
                Use = SkillEffects.BowShot(l => 0.7f + 0.08f * l, l => 3, 10f, SkillEffects.Elem.Earth, 0f)
            });
            // PassiveFx is set inline, and FirstClassFx does not call Passive for this id, so
            // these values stay. CritPct 1 and CritDamagePct 2 match the level and 2 × level in
            // the text.
            Add(new SkillDef
            {
                Id = "Precision", Name = "Precisão", Job = "Archer", MaxLevel = 10,
                Kind = SkillKind.Passive, Icon = "TrophyDeer",
                Prereq = new[] { "VulturesEye:3" },
                Summary = "Mira treinada: mais crítico e dano crítico.",
                PerLevel = l => $"+{l}% de crítico e +{2 * l}% de dano crítico",
                PassiveFx = new[] { E(Fx.CritPct, 1), E(Fx.CritDamagePct, 2) }
            });
        }

        /// <summary>
        /// Public, so definitions can be added after type initialization as well. It does not check
        /// for a duplicate id.
        /// </summary>
        public static void Add(SkillDef def)
        {
            // Added to All before the id is read, so a null def is appended to the list before the
            // next line throws.
            All.Add(def);
            // The indexer overwrites instead of throwing, so with a duplicate id Get returns the
            // last definition added.
            ById[def.Id] = def;
        }

        /// <summary>
        /// Returns null both for a null id and for an unknown id, without throwing. Callers that
        /// dereference the result, such as Passive and Buff, throw instead.
        /// </summary>
        public static SkillDef Get(string id) => id != null && ById.TryGetValue(id, out var d) ? d : null;

        /// <summary>
        /// Builds tooltip text in this order: summary, type, prerequisites, the current-level line
        /// if any, and the next-level line if any. The color tags are rich-text markup for the UI.
        /// </summary>
        public static string Describe(SkillDef def, int currentLevel)
        {
            var sb = new StringBuilder();
            sb.Append(def.Summary);
            // Only Passive and Buff get their own labels; any other Kind is shown as "Ativa".
            sb.Append("\n\nTipo: ").Append(def.Kind == SkillKind.Passive ? "Passiva" :
                (def.Kind == SkillKind.Buff ? "Suporte" : "Ativa"));
            if (def.Prereq.Length > 0)
            {
                sb.Append("\nRequer: ");
                for (int i = 0; i < def.Prereq.Length; i++)
                {
                    // Expects "Id:level". The first part is the skill id, and the second is shown
                    // as the required level without being parsed.
                    var pr = def.Prereq[i].Split(':');
                    // Resolved when Describe runs, so prerequisites registered after the skill
                    // that names them still show their display name.
                    var pd = Get(pr[0]);
                    if (i > 0) sb.Append(", ");
                    // Falls back to the raw id when Get finds no definition. For example, "Bash:5"
                    // shows as "Golpe Fulminante nv. 5".
                    sb.Append(pd != null ? pd.Name : pr[0]).Append(" nv. ").Append(pr[1]);
                }
            }
            // Level 0 means not learned, so there is no current-level line; only the level 1
            // preview appears below.
            if (currentLevel > 0)
            {
                sb.Append("\n\n<color=#ffd080>Nível ").Append(currentLevel).Append(":</color> ")
                  .Append(def.PerLevel(currentLevel));
                // The SP cost shown comes from SkillSystem.SpCost and not straight from
                // def.SpCost, so the tooltip agrees with what that method returns for this level.
                if (def.IsActive) sb.Append("  (SP ").Append(Core.SkillSystem.SpCost(def, currentLevel)).Append(")");
            }
            // At MaxLevel this block is skipped, so a fully learned skill shows only its current
            // line. For a MaxLevel 10 skill at level 3, both the level 3 and level 4 lines appear.
            if (currentLevel < def.MaxLevel)
            {
                sb.Append("\n<color=#a0d0ff>Nível ").Append(currentLevel + 1).Append(":</color> ")
                  .Append(def.PerLevel(currentLevel + 1));
                // Same SP source as the current-level line, evaluated for the next level.
                if (def.IsActive) sb.Append("  (SP ").Append(Core.SkillSystem.SpCost(def, currentLevel + 1)).Append(")");
            }
            return sb.ToString();
        }
    }
}
