/*
 * Builds a fixed catalog of special equipment once, in the static constructor: item sets with
 * two-piece and four-piece bonuses, the pieces in those sets, six-stage class weapon and accessory
 * lines, and unique drops from rare monsters. Each registration helper creates an EquipDef,
 * appends it to All and indexes it in ById. When the item belongs to a set, the helper also adds
 * its id to that set's Pieces, so Set must register a set before any piece names it. OwnedStage,
 * ClassPieceFor and ClassSetsOf read these collections afterwards. Tooltip turns an EquipDef and
 * the count of equipped set pieces into rich text, and it highlights class and family bonuses only
 * for the local player's job family.
 */
using System.Collections.Generic;
using UnityEngine;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// The static constructor fills the catalog before any member is first used, so callers always
    /// see complete collections.
    /// </summary>
    public static class Equipment
    {
        /// <summary>
        /// StageTier, the bases arrays and the names arrays are sized for six stages, so changing
        /// this constant alone does not change how many stages exist.
        /// </summary>
        public const int MaxStage = 6;
        // ==================== CATÁLOGO ====================
        public static readonly List<EquipDef> All = new List<EquipDef>();
        /// <summary>
        /// Maps item id to its definition. A repeated id replaces the earlier entry here, while All
        /// keeps both.
        /// </summary>
        public static readonly Dictionary<string, EquipDef> ById = new Dictionary<string, EquipDef>();
        /// <summary>
        /// Keyed by set id. Calling Set again with the same id replaces the SetDef, and any pieces
        /// already attached to the old one are dropped with it.
        /// </summary>
        public static readonly Dictionary<string, SetDef> Sets = new Dictionary<string, SetDef>();
        /// <summary>
        /// Unique adds one entry per call, pairing a monster prefab with an item id and a chance
        /// from 0 to 1; 0.02 means a 2% roll.
        /// </summary>
        public static readonly List<MonsterDrop> Drops = new List<MonsterDrop>();
        /// <summary>
        /// Line adds one ClassLine per call, and that call also puts six stage items into All.
        /// </summary>
        public static readonly List<ClassLine> Lines = new List<ClassLine>();
        /// <summary>
        /// Line reads this array with the stage number 1 to 6 to set each evolving item's Tier, so
        /// index 0 is never read. For example, stage 3 gets tier 5, stage 4 gets tier 6, and stages
        /// 5 and 6 both get tier 7.
        /// </summary>
        public static readonly int[] StageTier = { 0, 2, 3, 5, 6, 7, 7 };

        /// <summary>
        /// These builders keep the table in the static constructor readable. E makes one effect,
        /// optionally limited to a faction, and L packs effects into an array for set bonuses and
        /// per-stage line templates.
        /// </summary>
        static CardEffect E(Fx t, float v) => new CardEffect(t, v);
        static CardEffect E(Fx t, float v, Character.Faction f) => new CardEffect(t, v, f);
        static CardEffect[] L(params CardEffect[] e) => e;

        /// <summary>
        /// ClassPieceFor, ClassSetsOf and IsMidSet read these ids. Each id must also be registered
        /// through Set, or the Sets indexer in those methods throws KeyNotFoundException.
        /// </summary>
        public static readonly string[] ClassSets = { "Sacred", "Bardic", "Guillotine" };   // só nível de classe
        public static readonly string[] MidClassSets = { "PilgrimMid", "ScoutMid", "MercMid" };  // intermediárias (equipáveis em qualquer nível)

        static Equipment()
        {
            // Short local names for the factions used by the faction-limited effects below.
            Character.Faction forest = Character.Faction.ForestMonsters, undead = Character.Faction.Undead, mistlands = Character.Faction.MistlandsMonsters,
                boss = Character.Faction.Boss, animals = Character.Faction.AnimalsVeg,
                plains = Character.Faction.PlainsMonsters, mountain = Character.Faction.MountainMonsters;
            // ---------- Conjuntos (gerais + família) ----------
            Set("Adventurer", "Conjunto do Aventureiro", L(E(Fx.ExpPct, 5)), L(E(Fx.MaxHpPct, 10), E(Fx.MoveSpeedPct, 5)));
            // The fourth argument is the set id. Each general set gets four armour pieces, while
            // the ring-style fifth piece passes null and so counts toward no set bonus. The tier
            // argument also chooses the dungeon named in Source.
            Piece("RO_Eq_AdvHelm", "Chapéu do Aventureiro", "HelmetLeather", "Adventurer", 1, E(Fx.Luk, 1), E(Fx.MaxHpFlat, 5));
            Piece("RO_Eq_AdvChest", "Jaqueta do Aventureiro", "ArmorLeatherChest", "Adventurer", 1, E(Fx.Vit, 2));
            Piece("RO_Eq_AdvLegs", "Calças do Aventureiro", "ArmorLeatherLegs", "Adventurer", 1, E(Fx.Agi, 2));
            Piece("RO_Eq_AdvCape", "Manto do Aventureiro", "CapeDeerHide", "Adventurer", 1, E(Fx.StaminaFlat, 10));
            Piece("RO_Eq_AdvRing", "Anel do Aventureiro", "BeltStrength", null, 1, E(Fx.Str, 1), E(Fx.Agi, 1), E(Fx.Vit, 1), E(Fx.Int, 1), E(Fx.Dex, 1), E(Fx.Luk, 1));
            Set("Ranger", "Conjunto do Guardião da Floresta", L(E(Fx.RangedPct, 5)), L(E(Fx.VsFactionPct, 10, forest), E(Fx.FleePct, 3)));
            Piece("RO_Eq_RangHelm", "Capuz do Guardião", "HelmetTrollLeather", "Ranger", 2, E(Fx.Dex, 2));
            Piece("RO_Eq_RangChest", "Túnica do Guardião", "ArmorTrollLeatherChest", "Ranger", 2, E(Fx.Agi, 2), E(Fx.MaxHpFlat, 10));
            Piece("RO_Eq_RangLegs", "Perneiras do Guardião", "ArmorTrollLeatherLegs", "Ranger", 2, E(Fx.MoveSpeedPct, 3), E(Fx.Agi, 1));
            Piece("RO_Eq_RangCape", "Manto do Guardião", "CapeTrollHide", "Ranger", 2, E(Fx.Dex, 2), E(Fx.FleePct, 2));
            Piece("RO_Eq_RangRing", "Amuleto da Floresta", "BeltStrength", null, 2, E(Fx.Dex, 3), E(Fx.CritPct, 2));
            Set("Exorcist", "Conjunto do Exorcista", L(E(Fx.ResistPoisonPct, 15)), L(E(Fx.VsFactionPct, 15, undead), E(Fx.HpRegenPct, 20)));
            Piece("RO_Eq_ExoHelm", "Elmo do Exorcista", "HelmetIron", "Exorcist", 3, E(Fx.Int, 2), E(Fx.Vit, 1));
            Piece("RO_Eq_ExoChest", "Couraça do Exorcista", "ArmorIronChest", "Exorcist", 3, E(Fx.Vit, 3), E(Fx.ResistFactionPct, 5, undead));
            Piece("RO_Eq_ExoLegs", "Grevas do Exorcista", "ArmorIronLegs", "Exorcist", 3, E(Fx.Vit, 2));
            Piece("RO_Eq_ExoCape", "Manto Bento", "CapeTrollHide", "Exorcist", 3, E(Fx.ResistFactionPct, 5, undead), E(Fx.Int, 1));
            Piece("RO_Eq_ExoRing", "Rosário do Exorcista", "BeltStrength", null, 3, E(Fx.Int, 3), E(Fx.AddSpiritPct, 8));
            Set("Glacial", "Conjunto do Lobo Glacial", L(E(Fx.CritPct, 3)), L(E(Fx.MeleePct, 8), E(Fx.AddFrostPct, 10)));
            Piece("RO_Eq_GlaHelm", "Elmo do Lobo Glacial", "HelmetDrake", "Glacial", 4, E(Fx.Str, 2), E(Fx.ResistFrostPct, 10));
            Piece("RO_Eq_GlaChest", "Peitoral do Lobo Glacial", "ArmorWolfChest", "Glacial", 4, E(Fx.Str, 2), E(Fx.Agi, 2));
            Piece("RO_Eq_GlaLegs", "Grevas do Lobo Glacial", "ArmorWolfLegs", "Glacial", 4, E(Fx.Agi, 3));
            Piece("RO_Eq_GlaCape", "Capa do Lobo Glacial", "CapeWolf", "Glacial", 4, E(Fx.ResistFrostPct, 15), E(Fx.Str, 1));
            Piece("RO_Eq_GlaRing", "Presa Gélida", "BeltStrength", null, 4, E(Fx.Str, 3), E(Fx.Agi, 3), E(Fx.VsFactionPct, 8, mountain));
            Set("Raider", "Conjunto do Saqueador", L(E(Fx.DamageReductionPct, 3)), L(E(Fx.MeleePct, 8), E(Fx.MaxHpPct, 8)));
            Piece("RO_Eq_RaidHelm", "Elmo do Saqueador", "HelmetPadded", "Raider", 5, E(Fx.Vit, 3));
            Piece("RO_Eq_RaidChest", "Couraça do Saqueador", "ArmorPaddedCuirass", "Raider", 5, E(Fx.Str, 3), E(Fx.MaxHpFlat, 25));
            Piece("RO_Eq_RaidLegs", "Grevas do Saqueador", "ArmorPaddedGreaves", "Raider", 5, E(Fx.Vit, 2), E(Fx.Str, 1));
            Piece("RO_Eq_RaidCape", "Capa do Saqueador", "CapeLinen", "Raider", 5, E(Fx.CarryWeight, 50), E(Fx.ZenyPct, 10));
            Piece("RO_Eq_RaidRing", "Totem Fuling", "BeltStrength", null, 5, E(Fx.Str, 4), E(Fx.VsFactionPct, 10, plains));
            Set("Arcanist", "Conjunto do Arcanista", L(E(Fx.SpCostPct, -5)), L(E(Fx.MagicPct, 12), E(Fx.MaxSpPct, 10)));
            Piece("RO_Eq_ArcHelm", "Capuz do Arcanista", "HelmetMage", "Arcanist", 6, E(Fx.Int, 4));
            Piece("RO_Eq_ArcChest", "Manto do Arcanista", "ArmorMageChest", "Arcanist", 6, E(Fx.Int, 3), E(Fx.MaxSpFlat, 40));
            Piece("RO_Eq_ArcLegs", "Calças do Arcanista", "ArmorMageLegs", "Arcanist", 6, E(Fx.Dex, 3), E(Fx.SpRegenPct, 15));
            Piece("RO_Eq_ArcCape", "Capa de Penas Arcana", "CapeFeather", "Arcanist", 6, E(Fx.Int, 2), E(Fx.Dex, 2));
            Piece("RO_Eq_ArcRing", "Olho da Colmeia", "BeltStrength", null, 6, E(Fx.Int, 5), E(Fx.MagicPct, 5), E(Fx.VsFactionPct, 10, mistlands));
            Set("Valkyrie", "Conjunto da Valquíria Caída", L(E(Fx.ResistFirePct, 20)), L(E(Fx.DamagePct, 10), E(Fx.DamageReductionPct, 5)));
            Piece("RO_Eq_ValHelm", "Elmo da Valquíria", "HelmetFlametal", "Valkyrie", 7, E(Fx.AllStats, 2));
            Piece("RO_Eq_ValChest", "Couraça da Valquíria", "ArmorFlametalChest", "Valkyrie", 7, E(Fx.Vit, 4), E(Fx.MaxHpPct, 5));
            Piece("RO_Eq_ValLegs", "Grevas da Valquíria", "ArmorFlametalLegs", "Valkyrie", 7, E(Fx.Agi, 3), E(Fx.Str, 2));
            Piece("RO_Eq_ValCape", "Asas da Valquíria", "CapeAsh", "Valkyrie", 7, E(Fx.FleePct, 4), E(Fx.ResistFirePct, 10));
            Piece("RO_Eq_ValRing", "Coroa Carbonizada", "BeltStrength", null, 7, E(Fx.AllStats, 3), E(Fx.VsFactionPct, 10, boss));

            // ---------- Intermediárias: qualquer nível, só suporte / atirador / assassino ----------
            Set("PilgrimMid", "Hábito do Peregrino (suporte)", L(E(Fx.HealPct, 5)), L(E(Fx.HpRegenPct, 10), E(Fx.SpCostPct, -5), E(Fx.Int, 3)), family: "Acolyte");
            // MidPiece takes no tier argument and fixes it at 3. The set's family only affects how
            // Tooltip colours the set bonus for players outside that family.
            MidPiece("RO_Eq_PilHelm", "Capuz do Peregrino", "HelmetRoot", "PilgrimMid", E(Fx.Int, 3), E(Fx.SpRegenPct, 8));
            MidPiece("RO_Eq_PilChest", "Hábito do Peregrino", "ArmorRootChest", "PilgrimMid", E(Fx.Vit, 2), E(Fx.Int, 2), E(Fx.MaxHpPct, 3));
            MidPiece("RO_Eq_PilLegs", "Saia do Peregrino", "ArmorRootLegs", "PilgrimMid", E(Fx.Dex, 2), E(Fx.CooldownPct, -3));
            MidPiece("RO_Eq_PilCape", "Manto do Peregrino", "CapeDeerHide", "PilgrimMid", E(Fx.Int, 2), E(Fx.HealPct, 4));
            Set("ScoutMid", "Couro do Batedor (arqueiro)", L(E(Fx.RangedPct, 4)), L(E(Fx.DrawSpeedPct, 6), E(Fx.SongDurationPct, 10), E(Fx.CooldownPct, -5)), family: "Archer");
            MidPiece("RO_Eq_ScoHelm", "Capuz do Batedor", "HelmetTrollLeather", "ScoutMid", E(Fx.Dex, 3), E(Fx.CritPct, 1));
            MidPiece("RO_Eq_ScoChest", "Gibão do Batedor", "ArmorTrollLeatherChest", "ScoutMid", E(Fx.Agi, 2), E(Fx.Dex, 2));
            MidPiece("RO_Eq_ScoLegs", "Perneiras do Batedor", "ArmorTrollLeatherLegs", "ScoutMid", E(Fx.Agi, 2), E(Fx.MoveSpeedPct, 3));
            MidPiece("RO_Eq_ScoCape", "Capa do Batedor", "CapeTrollHide", "ScoutMid", E(Fx.Luk, 2), E(Fx.SongDurationPct, 6));
            Set("MercMid", "Trajes do Mercenário (assassino)", L(E(Fx.CritPct, 3)), L(E(Fx.MeleePct, 6), E(Fx.CritDamagePct, 8), E(Fx.MarkedDamagePct, 5)), family: "Thief");
            MidPiece("RO_Eq_MerHelm", "Capuz do Mercenário", "HelmetDrake", "MercMid", E(Fx.Agi, 3), E(Fx.CritPct, 1));
            MidPiece("RO_Eq_MerChest", "Colete do Mercenário", "ArmorWolfChest", "MercMid", E(Fx.Str, 2), E(Fx.Agi, 2));
            MidPiece("RO_Eq_MerLegs", "Calças do Mercenário", "ArmorWolfLegs", "MercMid", E(Fx.Agi, 2), E(Fx.FleePct, 2));
            MidPiece("RO_Eq_MerCape", "Capa do Mercenário", "CapeWolf", "MercMid", E(Fx.Luk, 2), E(Fx.CritDamagePct, 4));

            // ---------- Exclusivas de classe (nível de classe; tipo de item próprio de cada classe) ----------
            Set("Sacred", "Vestes Sagradas (suporte)", L(E(Fx.SpRegenPct, 10), E(Fx.SpCostPct, -5)), L(E(Fx.HpRegenPct, 15), E(Fx.DamageReductionPct, 6), E(Fx.Int, 4)), family: "Acolyte");
            // ClassPiece fixes Tier at 6. The Set call for "Sacred" must come before these pieces
            // because ClassPiece adds each id to Sets[setId].Pieces.
            ClassPiece("RO_Eq_SacHelm", "Mitra Sagrada", "HelmetMage", "Sacred", E(Fx.Int, 4), E(Fx.MaxSpPct, 5));
            ClassPiece("RO_Eq_SacChest", "Batina Sagrada", "ArmorMageChest", "Sacred", E(Fx.Vit, 3), E(Fx.Int, 3), E(Fx.MaxHpPct, 4));
            ClassPiece("RO_Eq_SacLegs", "Saia de Peregrino", "ArmorMageLegs", "Sacred", E(Fx.Dex, 3), E(Fx.CooldownPct, -5));
            ClassPiece("RO_Eq_SacCape", "Estola Abençoada", "CapeFeather", "Sacred", E(Fx.Int, 2), E(Fx.SpRegenPct, 10));
            Set("Bardic", "Traje do Trovador (arqueiro)", L(E(Fx.RangedPct, 5)), L(E(Fx.AttackSpeedPct, 8), E(Fx.DrawSpeedPct, 8), E(Fx.CooldownPct, -10)), family: "Archer");
            ClassPiece("RO_Eq_BarHelm", "Chapéu Emplumado", "HelmetFenring", "Bardic", E(Fx.Dex, 4), E(Fx.CritPct, 2));
            ClassPiece("RO_Eq_BarChest", "Gibão do Trovador", "ArmorFenringChest", "Bardic", E(Fx.Agi, 3), E(Fx.Dex, 3));
            ClassPiece("RO_Eq_BarLegs", "Calças de Viagem", "ArmorFenringLegs", "Bardic", E(Fx.Agi, 3), E(Fx.MoveSpeedPct, 4));
            ClassPiece("RO_Eq_BarCape", "Capa de Seda do Bardo", "CapeWolf", "Bardic", E(Fx.Luk, 3), E(Fx.SpCostPct, -5));
            Set("Guillotine", "Manto do Sicário (assassino)", L(E(Fx.CritPct, 5)), L(E(Fx.MeleePct, 10), E(Fx.CritDamagePct, 10), E(Fx.FleePct, 3)), family: "Thief");
            ClassPiece("RO_Eq_GuiHelm", "Máscara do Sicário", "HelmetCarapace", "Guillotine", E(Fx.Agi, 4), E(Fx.CritPct, 2));
            ClassPiece("RO_Eq_GuiChest", "Colete de Lâminas", "ArmorCarapaceChest", "Guillotine", E(Fx.Str, 3), E(Fx.Agi, 3));
            ClassPiece("RO_Eq_GuiLegs", "Calças das Sombras", "ArmorCarapaceLegs", "Guillotine", E(Fx.Agi, 3), E(Fx.FleePct, 3));
            ClassPiece("RO_Eq_GuiCape", "Capa da Guilhotina", "CapeLox", "Guillotine", E(Fx.Luk, 3), E(Fx.AddPoisonPct, 5));

            // ---------- Linhas de armas EVOLUTIVAS (6 estágios; estágio = base do mundo que serve) ----------
            Line("SwW", "Swordman", true, "Lâmina do Espadachim",
                bases: new[] { "SwordBronze", "SwordIron", "SwordBlackmetal", "SwordMistwalker", "SwordNiedhogg", "SwordNiedhoggBlood" },
                names: new[] { "Lâmina do Recruta", "Lâmina do Cavaleiro", "Lâmina Rúnica", "Lâmina do Senhor da Guerra", "Lâmina de Nidhogg", "Lâmina do Crepúsculo" },
                generic: L(E(Fx.Str, 1)), cls: L(E(Fx.MeleePct, 3), E(Fx.SkillDamagePct, 3)));
            // Accessory lines pass bases as null. Line indexes bases only when weapon is true and
            // gives every accessory stage the "BeltStrength" base, but names still needs six
            // entries.
            Line("SwA", "Swordman", false, "Emblema do Espadachim",
                bases: null,
                names: new[] { "Emblema de Bronze", "Emblema de Ferro", "Emblema Rúnico", "Emblema Real", "Emblema Flamejante", "Emblema de Asgard" },
                generic: L(E(Fx.Vit, 1)), cls: L(E(Fx.DamageReductionPct, 1.5f), E(Fx.MaxHpPct, 2)));
            Line("MaW", "Mage", true, "Cajado do Mago",
                bases: new[] { "Club", "MaceBronze", "StaffIceShards", "StaffFireball", "StaffClusterbomb", "StaffRedTroll" },
                names: new[] { "Bastão do Aprendiz", "Cetro do Mago", "Cajado Arcano", "Cajado do Arquimago", "Cajado das Brasas", "Cajado de Muspelheim" },
                generic: L(E(Fx.Int, 1)), cls: L(E(Fx.MagicPct, 3), E(Fx.SkillDamagePct, 3)));
            Line("MaA", "Mage", false, "Pingente do Mago",
                bases: null,
                names: new[] { "Pingente de Âmbar", "Pingente Arcano", "Olho Místico", "Coração do Arcano", "Coração de Brasa", "Estrela de Asgard" },
                generic: L(E(Fx.Int, 1)), cls: L(E(Fx.SpRegenPct, 6), E(Fx.SpCostPct, -2)));
            // Stages 5 and 6 reuse one base prefab, as in several lines below. The two items
            // differ only in id, name, scaled effects, StatMult and Source, because both get tier
            // 7.
            Line("ArW", "Archer", true, "Arco do Arqueiro",
                bases: new[] { "Bow", "BowFineWood", "BowHuntsman", "BowDraugrFang", "BowAshlands", "BowAshlands" },
                names: new[] { "Arco do Caçador", "Arco do Menestrel", "Arco do Vento", "Arco de Bragi", "Arco das Cinzas", "Arco de Idun" },
                generic: L(E(Fx.Dex, 1)), cls: L(E(Fx.RangedPct, 3), E(Fx.SongDurationPct, 6), E(Fx.DrawSpeedPct, 2)));
            Line("ArA", "Archer", false, "Pena do Arqueiro",
                bases: null,
                names: new[] { "Pena de Corvo", "Pena de Grifo", "Pena da Tempestade", "Pena de Valquíria", "Pena da Fênix", "Pena de Huginn" },
                generic: L(E(Fx.Agi, 1)), cls: L(E(Fx.CritPct, 1.5f), E(Fx.SongDurationPct, 4)));
            Line("AcW", "Acolyte", true, "Maça do Noviço",
                bases: new[] { "Club", "MaceBronze", "MaceIron", "MaceSilver", "MaceEldner", "MaceEldner" },
                names: new[] { "Maça Abençoada", "Maça do Sacerdote", "Báculo Sagrado", "Cetro do Arcebispo", "Cetro da Aurora", "Cetro de Baldur" },
                generic: L(E(Fx.Int, 1)), cls: L(E(Fx.HealPct, 5), E(Fx.SpCostPct, -2)));
            Line("AcA", "Acolyte", false, "Rosário do Noviço",
                bases: null,
                names: new[] { "Rosário de Madeira", "Rosário de Prata", "Rosário Bento", "Relicário Divino", "Relicário da Aurora", "Relicário de Baldur" },
                generic: L(E(Fx.Vit, 1)), cls: L(E(Fx.HealPct, 3), E(Fx.HpRegenPct, 6)));
            Line("MeW", "Merchant", true, "Machado do Mercador",
                bases: new[] { "AxeBronze", "AxeIron", "AxeBlackMetal", "AxeJotunBane", "AxeBerzerkr", "AxeBerzerkr" },
                names: new[] { "Machado do Mercador", "Machado do Ferreiro", "Machado do Mestre", "Machado do Mecânico", "Machado Flamejante", "Machado de Brokkr" },
                generic: L(E(Fx.Str, 1)), cls: L(E(Fx.MeleePct, 3), E(Fx.ZenyPct, 3)));
            Line("MeA", "Merchant", false, "Bolsa do Mercador",
                bases: null,
                names: new[] { "Bolsa de Couro", "Bolsa de Viagem", "Bolsa do Comerciante", "Bolsa do Magnata", "Bolsa de Brasas", "Bolsa de Andvari" },
                generic: L(E(Fx.Luk, 1)), cls: L(E(Fx.DiscountPct, 2), E(Fx.CarryWeight, 30)));
            Line("ThW", "Thief", true, "Lâmina do Gatuno",
                bases: new[] { "KnifeFlint", "KnifeCopper", "KnifeChitin", "KnifeBlackMetal", "KnifeSkollAndHati", "KnifeSkollAndHati" },
                names: new[] { "Faca do Gatuno", "Adaga do Mercenário", "Lâmina Sombria", "Lâmina do Sicário", "Presas de Sköll", "Presas de Hati" },
                generic: L(E(Fx.Agi, 1)), cls: L(E(Fx.CritDamagePct, 4), E(Fx.MarkedDamagePct, 5)));
            Line("ThA", "Thief", false, "Máscara do Gatuno",
                bases: null,
                names: new[] { "Máscara do Ladino", "Máscara Sombria", "Máscara da Guilda", "Máscara do Sicário", "Máscara de Cinzas", "Máscara de Loki" },
                generic: L(E(Fx.Luk, 1)), cls: L(E(Fx.CritPct, 1.5f), E(Fx.FleePct, 1)));

            // ---------- Drops únicos de monstros raros ----------
            Unique("RO_Eq_BoarTusk", "Presa do Javali", "KnifeFlint", 1, "Boar", 0.02f, E(Fx.CritPct, 3), E(Fx.VsFactionPct, 10, animals));
            // Each unique gives its world base, tier, the monster prefab that drops it and the
            // drop chance. Unique also records the pairing in Drops.
            Unique("RO_Eq_GreylingBow", "Arco do Greyling", "Bow", 1, "Greyling", 0.01f, E(Fx.Dex, 2), E(Fx.RangedPct, 5));
            Unique("RO_Eq_ShamanClub", "Cetro do Xamã", "Club", 2, "Greydwarf_Shaman", 0.02f, E(Fx.Int, 3), E(Fx.MagicPct, 5), E(Fx.SpRegenPct, 10));
            Unique("RO_Eq_TrollAxe", "Machado do Troll", "AxeBronze", 2, "Troll", 0.04f, E(Fx.Str, 3), E(Fx.MeleePct, 5));
            Unique("RO_Eq_DraugrSword", "Espada Rúnica do Draugr", "SwordIron", 3, "Draugr_Elite", 0.03f, E(Fx.VsFactionPct, 12, undead), E(Fx.Str, 2));
            Unique("RO_Eq_DraugrBow", "Arco Ancestral", "BowHuntsman", 3, "Draugr_Ranged", 0.03f, E(Fx.Dex, 3), E(Fx.CritPct, 3));
            Unique("RO_Eq_FenringFang", "Presa de Fenring", "KnifeSilver", 4, "Fenring", 0.03f, E(Fx.Agi, 4), E(Fx.CritPct, 4));
            Unique("RO_Eq_GolemShield", "Escudo do Golem", "ShieldSilver", 4, "StoneGolem", 0.08f, E(Fx.Vit, 4), E(Fx.DamageReductionPct, 4));
            Unique("RO_Eq_BerserkAxe", "Lâmina do Berserker", "AxeBlackMetal", 5, "GoblinBrute", 0.04f, E(Fx.Str, 4), E(Fx.MeleePct, 6));
            Unique("RO_Eq_LoxHelm", "Elmo de Chifres de Lox", "HelmetPadded", 5, "Lox", 0.03f, E(Fx.Vit, 4), E(Fx.MaxHpPct, 5));
            Unique("RO_Eq_GjallStaff", "Cajado do Gjall", "StaffFireball", 6, "Gjall", 0.06f, E(Fx.Int, 5), E(Fx.MagicPct, 10));
            Unique("RO_Eq_SeekerSpear", "Lança do Buscador", "SpearCarapace", 6, "SeekerBrute", 0.04f, E(Fx.Str, 3), E(Fx.Agi, 3), E(Fx.VsFactionPct, 10, mistlands));
            Unique("RO_Eq_ValkyrieSpear", "Lança da Valquíria", "SpearCarapace", 7, "FallenValkyrie", 0.06f, E(Fx.AllStats, 3), E(Fx.MeleePct, 8));
            Unique("RO_Eq_CharredBlade", "Lâmina Carbonizada", "SwordMistwalker", 7, "Charred_Melee", 0.02f, E(Fx.Str, 4), E(Fx.AddFirePct, 15));
        }

        /// <summary>
        /// Stores the two-piece and four-piece bonuses and the optional family. The set's piece
        /// list is filled later by Piece, MidPiece or ClassPiece.
        /// </summary>
        static void Set(string id, string name, CardEffect[] b2, CardEffect[] b4, string family = null)
        {
            Sets[id] = new SetDef { Id = id, Name = name, Bonus2 = b2, Bonus4 = b4, Family = family };
        }

        static void Piece(string id, string name, string basePrefab, string setId, int tier, params CardEffect[] fx)
        {
            var d = new EquipDef { Id = id, Name = name, Base = basePrefab, SetId = setId, Effects = fx, Tier = tier };
            // The Source text names the dungeon that Dungeons.ByTier returns for this piece's
            // tier.
            d.Source = "Recompensa do MVP da masmorra: " + Dungeons.ByTier(tier).Name;
            // Only belt-based pieces get an explicit multiplier of 1. Every other piece keeps the
            // StatMult value EquipDef starts with.
            if (basePrefab == "BeltStrength") d.StatMult = 1f;   // cinto: sem multiplicador
            All.Add(d); ById[id] = d;
            // A null set id leaves the piece outside every set. An id that Set never registered
            // throws KeyNotFoundException here, inside the static constructor.
            if (setId != null) Sets[setId].Pieces.Add(id);
        }

        // ---- Linha evolutiva: 6 itens (estágios I..VI), cada um com base de mundo própria ----
        static void Line(string id, string family, bool weapon, string name, string[] bases, string[] names, CardEffect[] generic, CardEffect[] cls)
        {
            // Creates six EquipDefs, one per stage, each with generic and class effects scaled by
            // the stage number. names needs at least six entries, and bases does too when weapon
            // is true.
            var line = new ClassLine { Id = id, Family = family, Weapon = weapon, Name = name, Bases = bases, Names = names, GenericPerStage = generic, ClassPerStage = cls };
            Lines.Add(line);
            for (int k = 1; k <= MaxStage; k++)
            {
                // The item id comes from line.ItemId(k), the same id that OwnedStage later counts
                // in the player's items, so catalog entries and stage lookups agree.
                var d = new EquipDef
                {
                    Id = line.ItemId(k), Name = names[k - 1] + " " + Roman(k),
                    Base = weapon ? bases[k - 1] : "BeltStrength",   // acessório evolutivo: usa o cinto como base
                    Effects = Scale(generic, k), ClassEffects = Scale(cls, k),
                    Family = family, LineId = id, Stage = k, Tier = StageTier[k]
                };
                d.StatMult = weapon ? 1.10f + 0.05f * k : 1f;
                d.Source = k == 1 ? "Forja Ragnarok (fabricar)" : "Forja Ragnarok (evoluir o estágio " + Roman(k - 1) + ")";
                All.Add(d); ById[d.Id] = d;
            }
        }

        /// <summary>
        /// Returns the numeral for 1 to 5. Every other value, including 6, 0 or 7, yields "VI".
        /// </summary>
        public static string Roman(int k) { return k == 5 ? "V" : k == 4 ? "IV" : k == 3 ? "III" : k == 2 ? "II" : k == 1 ? "I" : "VI"; }

        /// <summary>Maior estágio da linha que o jogador possui (no inventário ou equipado).</summary>
        public static int OwnedStage(Player p, ClassLine line)
        {
            // A null player owns no stage, and 0 is also the result when no stage of the line is
            // found.
            if (p == null) return 0;
            // Counting down from the last stage means the first stage found is the highest one
            // owned, so lower duplicates are never checked.
            for (int k = MaxStage; k >= 1; k--)
                if (RagnarokValheim.Core.WorldDrops.Count(p, line.ItemId(k)) > 0) return k;
            // No stage of this line was counted in the player's items.
            return 0;
        }

        static CardEffect[] Scale(CardEffect[] fx, int k)
        {
            // Returns a new array, so the line's per-stage template stays unscaled for the next
            // stage.
            var r = new CardEffect[fx.Length];
            // Each value is multiplied by the stage while faction and weapon are copied unchanged.
            // For example, MeleePct 3 at stage 4 becomes 12, and CritPct 1.5 at stage 6 becomes 9.
            for (int i = 0; i < fx.Length; i++) r[i] = new CardEffect(fx[i].Type, fx[i].Value * k) { Faction = fx[i].Faction, Weapon = fx[i].Weapon };
            return r;
        }

        // ---- Exclusivas de classe: nível de classe; tipo de item próprio de cada família ----
        static void ClassPiece(string id, string name, string basePrefab, string setId, params CardEffect[] fx)
        {
            // Every class-exclusive piece gets tier 6 and the same Source text, and unlike Piece
            // this method sets no StatMult.
            var d = new EquipDef { Id = id, Name = name, Base = basePrefab, SetId = setId, Effects = fx, Tier = 6 };
            d.Source = "Masmorras +5 ou mais (Planícies em diante), raide do Lorde Fuling, chefes da Torre a partir do andar 30 e troca por Emblemas de Classe na Kafra";
            All.Add(d); ById[id] = d;
            Sets[setId].Pieces.Add(id);
        }

        // ---- Intermediárias: visual do mundo onde cai, equipáveis em qualquer nível, função só de suporte/ataque à distância/assassino ----
        static void MidPiece(string id, string name, string basePrefab, string setId, params CardEffect[] fx)
        {
            // Every intermediate piece gets tier 3 and the same Source text, and no StatMult is
            // set here either.
            var d = new EquipDef { Id = id, Name = name, Base = basePrefab, SetId = setId, Effects = fx, Tier = 3 };
            d.Source = "MVPs das masmorras do Pântano à Névoa (qualquer nível), chefes da Torre dos andares 20 a 50 e troca por Emblemas de Classe na Kafra";
            All.Add(d); ById[id] = d;
            Sets[setId].Pieces.Add(id);
        }

        /// <summary>
        /// With no position there is no family preference, so the result is a uniform pick over the
        /// class-level sets, then over that set's pieces.
        /// </summary>
        public static string RandomClassPiece() { return ClassPieceFor(null, false); }

        /// <summary>Sorteia uma peça de classe: a família da classe dos jogadores próximos tem prioridade.</summary>
        /// <param name="pos">posição de referência para buscar jogadores próximos (null: sem prioridade de família)</param>
        /// <param name="mid">true: intermediária (qualquer nível); false: de nível de classe</param>
        public static string ClassPieceFor(System.Nullable<UnityEngine.Vector3> pos, bool mid)
        {
            // mid chooses which of the two three-set pools is drawn from.
            string[] sets = mid ? MidClassSets : ClassSets;
            var families = new List<string>();
            if (pos.HasValue)
            {
                var near = new List<Player>();
                // Collects the players within 80 units of the given position.
                Player.GetPlayersInRange(pos.Value, 80f, near);
                foreach (var pl in near)
                {
                    // Reads the job id each nearby player stores in its ZDO under "ro_job".
                    // Players without a ZDO, or whose job maps to no family, add nothing.
                    var zdo = RagnarokValheim.Core.MonsterMods.Zdo(pl);
                    var fam = zdo != null ? RagnarokValheim.Core.Synergy.FamilyOf(zdo.GetString("ro_job", "")) : null;
                    // Each family is recorded once, however many nearby players share it.
                    if (fam != null && !families.Contains(fam)) families.Add(fam);
                }
            }
            var match = new List<string>();
            // A set matches when its family belongs to a nearby player, so with no nearby families
            // the match list is empty.
            foreach (var sid in sets) if (families.Contains(Sets[sid].Family)) match.Add(sid);
            // With a match, there is a 70% chance to pick among the matching sets; otherwise the
            // pick is uniform over all sets and may land on a match anyway. With one matching set
            // out of three, that set's chance is 0.7 + 0.3 × 1/3 = 0.8. Unity's integer
            // Random.Range excludes its upper bound.
            string setId = match.Count > 0 && Random.value < 0.7f ? match[Random.Range(0, match.Count)] : sets[Random.Range(0, sets.Length)];
            var ps = Sets[setId].Pieces;
            // The piece is a uniform pick from the chosen set's registered pieces.
            return ps[Random.Range(0, ps.Count)];
        }

        /// <summary>Conjuntos de classe de uma família: as intermediárias primeiro, depois a versão de classe.</summary>
        public static List<SetDef> ClassSetsOf(string family)
        {
            // Intermediate sets come before the class-level sets. A family that no set uses, or
            // null, gives an empty list.
            var r = new List<SetDef>();
            foreach (var sid in MidClassSets) if (Sets[sid].Family == family) r.Add(Sets[sid]);
            foreach (var sid in ClassSets) if (Sets[sid].Family == family) r.Add(Sets[sid]);
            return r;
        }

        /// <summary>
        /// True only for ids listed in MidClassSets. General and class-level set ids return false.
        /// </summary>
        public static bool IsMidSet(string setId) { return System.Array.IndexOf(MidClassSets, setId) >= 0; }

        static void Unique(string id, string name, string basePrefab, int tier, string monster, float chance, params CardEffect[] fx)
        {
            // Uniques get no SetId, so Tooltip skips its set section for them.
            var d = new EquipDef { Id = id, Name = name, Base = basePrefab, Effects = fx, Tier = tier };
            // The chance is shown as a percent with at most one decimal in the current culture:
            // 0.02 gives "2" and 0.015 gives "1.5". MonsterName supplies the monster's label.
            d.Source = "Drop de " + MonsterName(monster) + " (" + (chance * 100f).ToString("0.#") + "%)";
            All.Add(d); ById[id] = d;
            Drops.Add(new MonsterDrop { Monster = monster, Item = id, Chance = chance });
        }

        public static string MonsterName(string prefab)
        {
            CardDef d;
            // Uses the display name of the card registered for that monster prefab, and falls back
            // to the raw prefab string when no card exists.
            return Cards.ByMonster.TryGetValue(prefab, out d) ? d.Display : prefab;
        }

        public static string DescribeEffects(CardEffect[] fx, string sep)
        {
            var parts = new List<string>();
            // A null array yields an empty string. Otherwise each effect is described by
            // Cards.Describe and the parts are joined with sep.
            if (fx != null) foreach (var f in fx) parts.Add(Cards.Describe(f));
            return string.Join(sep, parts.ToArray());
        }

        public static string Tooltip(EquipDef d, int equippedOfSet)
        {
            // The text begins with two line breaks, and ends without one, so it can be appended to
            // an item's normal description.
            var sb = new System.Text.StringBuilder();
            sb.Append("\n\n<color=#ffcc66>— Equipamento especial —</color>");
            foreach (var f in d.Effects) sb.Append("\n• ").Append(Cards.Describe(f));
            if (d.ClassEffects != null && d.ClassEffects.Length > 0)
            {
                // Class effects show green only when the local player's job family equals the
                // item's Family. With no player data they are grey and marked as not the player's
                // family.
                bool jobOk = Core.RoPlayer.Data != null && Core.Synergy.FamilyOf(Core.RoPlayer.Data.JobId) == d.Family;
                // When Jobs.Get returns null, the label falls back to the raw family id.
                var jd = Jobs.Get(d.Family);
                sb.Append("\n").Append(jobOk ? "<color=#90ff90>" : "<color=#888888>")
                  .Append("Bônus de ").Append(jd != null ? jd.Name : d.Family).Append(" e evoluções").Append(jobOk ? "" : " (não é a sua família)").Append(":</color>");
                foreach (var f in d.ClassEffects) sb.Append("\n").Append(jobOk ? "<color=#90ff90>" : "<color=#888888>").Append("• ").Append(Cards.Describe(f)).Append("</color>");
            }
            if (d.SetId != null)
            {
                var set = Sets[d.SetId];
                // The header shows worn pieces over the set's piece count, for example "(3/4)".
                sb.Append("\n\n<color=#a0e0a0>").Append(set.Name).Append(" (").Append(equippedOfSet).Append("/").Append(set.Pieces.Count).Append(")</color>");
                if (set.Family != null)
                {
                    bool jobOk = Core.RoPlayer.Data != null && Core.Synergy.FamilyOf(Core.RoPlayer.Data.JobId) == set.Family;
                    var jd = Jobs.Get(set.Family);
                    sb.Append("\n").Append(jobOk ? "<color=#90ff90>" : "<color=#ff9a80>")
                      .Append("Bônus de conjunto só para ").Append(jd != null ? jd.Name : set.Family).Append(" e evoluções").Append(jobOk ? "" : " (não é a sua família)").Append("</color>");
                    // For a family set worn by a player of another family, the local count becomes
                    // 0, so both bonus lines render grey however many pieces are worn.
                    if (!jobOk) equippedOfSet = 0;
                }
                // The bonus lines light up at 2 and 4 pieces. With 3 worn, the two-piece line is
                // green and the four-piece line is grey.
                sb.Append("\n").Append(equippedOfSet >= 2 ? "<color=#a0e0a0>" : "<color=#888888>").Append("2 peças: ").Append(DescribeEffects(set.Bonus2, ", ")).Append("</color>");
                sb.Append("\n").Append(equippedOfSet >= 4 ? "<color=#a0e0a0>" : "<color=#888888>").Append("4 peças: ").Append(DescribeEffects(set.Bonus4, ", ")).Append("</color>");
            }
            // The source line always comes last, for items with or without a set.
            sb.Append("\n<color=#a0a0a0>").Append(d.Source).Append("</color>");
            return sb.ToString();
        }
    }
}
