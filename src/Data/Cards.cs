/*
 * Builds a fixed catalogue of monster cards and card combos once, then turns entries into
 * Portuguese tooltip text. The static constructor registers each card through C or M. Both add the
 * card to All and index it by item name in ByItem, but only C also indexes it by monster id in
 * ByMonster. The Describe overloads chain together: the card and combo versions call the effect
 * version, which uses FactionName and WeaponName, and the combo version also reads ByMonster for
 * display names. RuneDef is a separate data type that reuses CardEffect for its effects.
 */
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Cartas de monstros. Cada monstro do Valheim corresponde a uma carta,
    /// ligada a um slot de equipamento; as cartas MVP não têm monstro próprio.
    /// </summary>
    public static class Cards
    {
        /// <summary>
        /// Every registered card in registration order: the common cards first, then the MVP cards.
        /// Combos are kept apart in Combos.
        /// </summary>
        public static readonly List<CardDef> All = new List<CardDef>();
        /// <summary>
        /// Keyed by the monster id passed to C, so cards made by M are never found here. Because
        /// the indexer is used rather than Add, a repeated id would replace the earlier card
        /// instead of throwing.
        /// </summary>
        public static readonly Dictionary<string, CardDef> ByMonster = new Dictionary<string, CardDef>();
        /// <summary>
        /// Keyed by each card's ItemName and filled for both common and MVP cards. As with
        /// ByMonster, a later card with the same key overwrites an earlier one.
        /// </summary>
        public static readonly Dictionary<string, CardDef> ByItem = new Dictionary<string, CardDef>();
        /// <summary>
        /// Readonly, so it can only be assigned in the static constructor. Its Monsters entries are
        /// plain monster ids, not CardDef references, and are resolved only when a combo is
        /// described.
        /// </summary>
        public static readonly List<ComboDef> Combos;

        /// <summary>
        /// The field initialisers above run before this body, so the three collections already
        /// exist when C and M add to them. Combos are built first, which works because Combo only
        /// stores arrays; no card needs to exist until Describe looks the ids up in ByMonster.
        /// </summary>
        static Cards()
        {
            // ---- Combos -----------------------------------------------------------
            Combos = new List<ComboDef>
            {
                Combo("Viajante", new[] { "Neck", "Deer", "Hare" },
                    new CardEffect(Fx.MoveSpeedPct, 5), new CardEffect(Fx.StaminaFlat, 15)),
                Combo("Tribo Greydwarf", new[] { "Greydwarf", "Greydwarf_Elite", "Greydwarf_Shaman" },
                    new CardEffect(Fx.VsFactionPct, 10, Character.Faction.ForestMonsters), new CardEffect(Fx.Str, 2)),
                Combo("Mortos sem Descanso", new[] { "Draugr", "Draugr_Elite", "Draugr_Ranged" },
                    new CardEffect(Fx.VsFactionPct, 10, Character.Faction.Undead), new CardEffect(Fx.MaxHpPct, 5)),
                Combo("Matilha", new[] { "Wolf", "Fenring", "Ulv" },
                    new CardEffect(Fx.AttackSpeedPct, 5), new CardEffect(Fx.CritPct, 3)),
                Combo("Fúria Fuling", new[] { "Goblin", "GoblinBrute", "GoblinShaman" },
                    new CardEffect(Fx.DamagePct, 8)),
                Combo("Colmeia", new[] { "Seeker", "SeekerBrute", "Tick" },
                    new CardEffect(Fx.HpRegenPct, 15), new CardEffect(Fx.Vit, 3)),
                Combo("Exército Carbonizado", new[] { "Charred_Melee", "Charred_Archer", "Charred_Mage" },
                    new CardEffect(Fx.ResistFirePct, 15), new CardEffect(Fx.DamagePct, 5)),
                Combo("Senhores Antigos", new[] { "Eikthyr", "gd_king", "Bonemass" },
                    new CardEffect(Fx.AllStats, 3)),
            };

            // ---- Cartas comuns ----------------------------------------------------
            C("Neck",        "Neck",            "TrophyNeck",    CardSlot.Shoes, 1,
                E(Fx.MoveSpeedPct,3), E(Fx.StaminaFlat,10));
            // Arguments run in this order: monster id, display name, trophy name, slot, tier, then
            // any number of effects built with E. The effect array is stored as the card's
            // Effects.
            C("Boar",        "Javali",          "TrophyBoar",    CardSlot.Armor, 1,
                E(Fx.Vit,1), E(Fx.MaxHpFlat,15));
            C("Deer",        "Cervo",           "TrophyDeer",    CardSlot.Shoes, 1,
                E(Fx.Agi,2), E(Fx.FleePct,2));
            C("Greyling",    "Greyling",        "TrophyGreydwarf",CardSlot.Weapon,1,
                E(Fx.Str,1), E(Fx.VsFactionPct,15,Character.Faction.ForestMonsters));
            // The bare true after the tier selects the C overload with a bool, so Mvp is set. The
            // card is still keyed by its monster id in ByMonster, which lets the "Senhores
            // Antigos" combo find its display name.
            C("Eikthyr",     "Eikthyr",         "TrophyEikthyr", CardSlot.Accessory,1, true,
                E(Fx.Agi,3), E(Fx.AddLightningPct,10), E(Fx.MoveSpeedPct,5));
            C("Greydwarf",   "Greydwarf",       "TrophyGreydwarf",CardSlot.Weapon,2,
                E(Fx.VsFactionPct,20,Character.Faction.ForestMonsters));
            C("Greydwarf_Elite","Greydwarf Bruto","TrophyGreydwarfBrute",CardSlot.Weapon,2,
                E(Fx.Str,2), E(Fx.MeleePct,5));
            C("Greydwarf_Shaman","Greydwarf Xamã","TrophyGreydwarfShaman",CardSlot.Helmet,2,
                E(Fx.Int,2), E(Fx.SpRegenPct,10));
            C("Troll",       "Troll",           "TrophyFrostTroll",CardSlot.Armor,2,
                E(Fx.MaxHpPct,8), E(Fx.Vit,2));
            C("Skeleton",    "Esqueleto",       "TrophySkeleton", CardSlot.Weapon,2,
                E(Fx.CritPct,5), E(Fx.Dex,1));
            C("Skeleton_Poison","Esqueleto Podre","TrophySkeletonPoison",CardSlot.Garment,2,
                E(Fx.ResistPoisonPct,25));
            C("Ghost",       "Fantasma",        "TrophyGhost",    CardSlot.Garment,2,
                E(Fx.FleePct,4), E(Fx.ResistFactionPct,10,Character.Faction.Undead));
            C("Bjorn",       "Urso",            "TrophyBjorn",    CardSlot.Armor,2,
                E(Fx.Str,2), E(Fx.Vit,2));
            C("gd_king",     "O Ancião",        "TrophyTheElder", CardSlot.Armor,2, true,
                E(Fx.MaxHpPct,10), E(Fx.HpRegenPct,20), E(Fx.ResistFactionPct,15,Character.Faction.ForestMonsters));
            C("Draugr",      "Draugr",          "TrophyDraugr",   CardSlot.Weapon,3,
                E(Fx.VsFactionPct,20,Character.Faction.Undead));
            C("Draugr_Elite","Draugr Elite",    "TrophyDraugrElite",CardSlot.Weapon,3,
                E(Fx.Str,3), E(Fx.DamagePct,5));
            C("Draugr_Ranged","Draugr Arqueiro","TrophyDraugr",   CardSlot.Weapon,3,
                E(Fx.Dex,3), E(Fx.RangedPct,8));
            C("Blob",        "Gosma",           "TrophyBlob",     CardSlot.Shield,3,
                E(Fx.ResistPoisonPct,20), E(Fx.ResistFactionPct,10,Character.Faction.Undead));
            C("BlobElite",   "Gosma Elite",     "TrophyBlob",     CardSlot.Weapon,3,
                E(Fx.AddPoisonPct,15));
            C("Leech",       "Sanguessuga",     "TrophyLeech",    CardSlot.Accessory,3,
                E(Fx.HpRegenPct,15), E(Fx.Vit,1));
            C("Wraith",      "Espectro",        "TrophyWraith",   CardSlot.Garment,3,
                E(Fx.FleePct,5), E(Fx.Agi,2));
            C("Surtling",    "Surtling",        "TrophySurtling", CardSlot.Weapon,3,
                E(Fx.AddFirePct,15));
            C("Abomination", "Abominação",      "TrophyAbomination",CardSlot.Shield,3,
                E(Fx.ResistFactionPct,15,Character.Faction.Undead), E(Fx.MaxHpFlat,30));
            C("Bonemass",    "Massa Óssea",     "TrophyBonemass", CardSlot.Armor,3, true,
                E(Fx.ResistPoisonPct,30), E(Fx.Vit,5), E(Fx.DamageReductionPct,5));
            C("Wolf",        "Lobo",            "TrophyWolf",     CardSlot.Weapon,4,
                E(Fx.Agi,2), E(Fx.CritPct,5));
            C("Fenring",     "Fenring",         "TrophyFenring",  CardSlot.Weapon,4,
                E(Fx.VsFactionPct,20,Character.Faction.MountainMonsters), E(Fx.Str,2));
            C("Fenring_Cultist","Cultista",     "TrophyCultist",  CardSlot.Helmet,4,
                E(Fx.Int,3), E(Fx.MagicPct,8));
            C("Hatchling",   "Draco",           "TrophyHatchling",CardSlot.Garment,4,
                E(Fx.ResistFrostPct,25));
            // A negative value lowers the stat. Describe(CardEffect) prints this one as
            // "Velocidade -3%", because the "+" is added only to values of zero or more.
            C("StoneGolem",  "Golem de Pedra",  "TrophySGolem",   CardSlot.Armor,4,
                E(Fx.DamageReductionPct,6), E(Fx.MoveSpeedPct,-3));
            C("Ulv",         "Ulv",             "TrophyUlv",      CardSlot.Shoes,4,
                E(Fx.Agi,3), E(Fx.MoveSpeedPct,4));
            C("Bat",         "Morcego",         "TrophyDeer",     CardSlot.Accessory,4,
                E(Fx.Agi,2), E(Fx.FleePct,2));
            C("Dragon",      "Moder",           "TrophyDragonQueen",CardSlot.Garment,4, true,
                E(Fx.ResistFrostPct,40), E(Fx.AddFrostPct,10), E(Fx.MaxSpPct,10));
            C("Goblin",      "Fuling",          "TrophyGoblin",   CardSlot.Weapon,5,
                E(Fx.VsFactionPct,20,Character.Faction.PlainsMonsters));
            C("GoblinBrute", "Fuling Berserker","TrophyGoblinBrute",CardSlot.Armor,5,
                E(Fx.Str,3), E(Fx.MaxHpPct,8));
            C("GoblinShaman","Fuling Xamã",     "TrophyGoblinShaman",CardSlot.Helmet,5,
                E(Fx.Int,3), E(Fx.SpCostPct,-10));
            C("Lox",         "Lox",             "TrophyLox",      CardSlot.Armor,5,
                E(Fx.MaxHpPct,12), E(Fx.CarryWeight,50));
            C("Deathsquito", "Mosquito da Morte","TrophyDeathsquito",CardSlot.Weapon,5,
                E(Fx.CritPct,8), E(Fx.Luk,2));
            C("BlobTar",     "Gosma de Piche",  "TrophyGrowth",   CardSlot.Shield,5,
                E(Fx.ResistFactionPct,15,Character.Faction.PlainsMonsters));
            C("GoblinKing",  "Yagluth",         "TrophyGoblinKing",CardSlot.Weapon,5, true,
                E(Fx.AddFirePct,15), E(Fx.MagicPct,10), E(Fx.VsFactionPct,15,Character.Faction.Boss));
            C("Seeker",      "Buscador",        "TrophySeeker",   CardSlot.Weapon,6,
                E(Fx.VsFactionPct,20,Character.Faction.MistlandsMonsters));
            C("SeekerBrute", "Buscador Soldado","TrophySeekerBrute",CardSlot.Armor,6,
                E(Fx.ResistFactionPct,15,Character.Faction.MistlandsMonsters), E(Fx.Vit,3));
            C("Tick",        "Carrapato",       "TrophyTick",     CardSlot.Accessory,6,
                E(Fx.HpRegenPct,20));
            C("Gjall",       "Gjall",           "TrophyGjall",    CardSlot.Garment,6,
                E(Fx.ResistFirePct,20), E(Fx.MaxSpPct,8));
            C("Dverger",     "Anão",            "TrophyDvergr",   CardSlot.Helmet,6,
                E(Fx.Int,4), E(Fx.SpRegenPct,15));
            C("Hare",        "Lebre",           "TrophyHare",     CardSlot.Shoes,6,
                E(Fx.MoveSpeedPct,6), E(Fx.Luk,2));
            C("SeekerQueen", "A Rainha",        "TrophySeekerQueen",CardSlot.Accessory,6, true,
                E(Fx.Dex,5), E(Fx.Int,5), E(Fx.SpCostPct,-10));
            C("Charred_Melee","Guerreiro Carbonizado","TrophyCharredMelee",CardSlot.Weapon,7,
                E(Fx.VsFactionPct,25,Character.Faction.Undead), E(Fx.Str,2));
            C("Charred_Archer","Atirador Carbonizado","TrophyCharredArcher",CardSlot.Weapon,7,
                E(Fx.Dex,4), E(Fx.RangedPct,10));
            C("Charred_Mage","Feiticeiro Carbonizado","TrophyCharredMage",CardSlot.Helmet,7,
                E(Fx.Int,4), E(Fx.MagicPct,10));
            C("Morgen",      "Morgen",          "TrophyMorgen",   CardSlot.Armor,7,
                E(Fx.MaxHpPct,15), E(Fx.Str,3));
            C("FallenValkyrie","Valquíria Caída","TrophyFallenValkyrie",CardSlot.Garment,7,
                E(Fx.FleePct,6), E(Fx.ResistFirePct,20));
            C("Asksvin",     "Asksvin",         "TrophyAsksvin",  CardSlot.Shoes,7,
                E(Fx.Agi,4), E(Fx.MoveSpeedPct,5));
            C("Volture",     "Abutre",          "TrophyVolture",  CardSlot.Accessory,7,
                E(Fx.Luk,4), E(Fx.CritPct,5));
            C("Fader",       "Fader",           "TrophyFader",    CardSlot.Weapon,7, true,
                E(Fx.DamagePct,12), E(Fx.AddFirePct,15), E(Fx.VsFactionPct,20,Character.Faction.Boss));
            // Listed after the tier 7 cards although its tier is 5. Registration position only
            // affects the order of All, not lookups.
            C("Serpent",     "Serpente Marinha","TrophySerpent",  CardSlot.Accessory,5,
                E(Fx.ExpPct,5), E(Fx.ZenyPct,10), E(Fx.VsFactionPct,20,Character.Faction.SeaMonsters));

            // ---- Cartas MVP -------------------------------------------------------
            M("meadows",  "Brutamontes Ancestral", "TrophyGreydwarfBrute", CardSlot.Accessory,1,
                E(Fx.Str,3), E(Fx.Agi,3), E(Fx.MaxHpPct,8));
            // MVP rows take a dungeon id instead of a monster id. M prefixes it with "MVP_" and
            // skips ByMonster, so a combo naming such a card would show the raw id in Describe.
            M("blackforest","Troll Ancestral","TrophyFrostTroll", CardSlot.Armor,2,
                E(Fx.Vit,5), E(Fx.MaxHpPct,15), E(Fx.DamageReductionPct,4));
            M("swamp",    "Draugr Ancestral","TrophyDraugrElite", CardSlot.Shield,3,
                E(Fx.ResistPoisonPct,30), E(Fx.ResistFactionPct,20,Character.Faction.Undead), E(Fx.HpRegenPct,25));
            M("mountain", "Fenrir Jovem",    "TrophyFenring",    CardSlot.Garment,4,
                E(Fx.DamageReductionPct,6), E(Fx.ResistFrostPct,25), E(Fx.Agi,3));
            M("plains",   "Chefe de Guerra Fuling","TrophyGoblinBrute", CardSlot.Weapon,5,
                E(Fx.DamagePct,12), E(Fx.CritPct,8));
            M("mistlands","Soldado Real da Colmeia","TrophySeekerBrute", CardSlot.Helmet,6,
                E(Fx.Int,6), E(Fx.MagicPct,12), E(Fx.SpCostPct,-10));
            M("ashlands", "Morgen Desperto", "TrophyMorgen",     CardSlot.Shoes,7,
                E(Fx.Agi,5), E(Fx.MoveSpeedPct,6), E(Fx.FleePct,5), E(Fx.AttackSpeedPct,8));
        }

        // ---- Construtores ---------------------------------------------------

        // MVP: registrada só pelo item, sem monstro próprio.
        private static void M(string dungeonId, string display, string trophy, CardSlot slot, int tier, params CardEffect[] fx)
        {
            // Unlike C, this also sets Source, so each MVP card carries a text about where it
            // drops. Mvp is forced to true regardless of the row.
            var c = new CardDef { Monster = "MVP_" + dungeonId, Display = display, Trophy = trophy,
                Slot = slot, Tier = tier, Mvp = true, Effects = fx, Source = "MVP da masmorra do bioma ou MVP errante" };
            // ByItem is the only index for MVP cards, so lookups for them must go by item name.
            All.Add(c); ByItem[c.ItemName] = c;
        }
        /// <summary>
        /// Keeps the table rows compact. The three-argument overload carries the faction that
        /// VsFactionPct and ResistFactionPct effects need.
        /// </summary>
        private static CardEffect E(Fx t, float v) { return new CardEffect(t, v); }
        private static CardEffect E(Fx t, float v, Character.Faction f) { return new CardEffect(t, v, f); }
        /// <summary>
        /// Defaults mvp to false. A bool cannot bind to params CardEffect[], so a call with true
        /// after the tier always resolves to the overload below.
        /// </summary>
        private static void C(string monster, string display, string trophy, CardSlot slot, int tier, params CardEffect[] fx) { C(monster, display, trophy, slot, tier, false, fx); }
        private static void C(string monster, string display, string trophy, CardSlot slot, int tier, bool mvp, params CardEffect[] fx)
        {
            var c = new CardDef { Monster = monster, Display = display, Trophy = trophy, Slot = slot, Tier = tier, Mvp = mvp, Effects = fx };
            // Registers the card in all three places. Any later row with the same monster id or
            // item name takes over that key, while All keeps both entries.
            All.Add(c); ByMonster[monster] = c; ByItem[c.ItemName] = c;
        }
        private static ComboDef Combo(string name, string[] monsters, params CardEffect[] fx)
        {
            // Monsters and Effects are kept as the arrays given. Entries in Monsters are not
            // checked against registered cards here.
            return new ComboDef { Name = name, Monsters = monsters, Effects = fx };
        }

        /// <summary>
        /// Joins member names with " + " and effects with ", ". For example, "Viajante" gives
        /// "Viajante (Neck + Cervo + Lebre): Velocidade +5%, Stamina máx. +15".
        /// </summary>
        public static string Describe(ComboDef c)
        {
            var names = new List<string>();
            // Any id missing from ByMonster, such as an "MVP_" id or a misspelled name, falls back
            // to the raw string instead of failing.
            foreach (var m in c.Monsters) { CardDef d; names.Add(ByMonster.TryGetValue(m, out d) ? d.Display : m); }
            var parts = new List<string>();
            // Effects keep their array order, so the first bonus listed in the combo row is
            // printed first.
            foreach (var ef in c.Effects) parts.Add(Describe(ef));
            return c.Name + " (" + string.Join(" + ", names.ToArray()) + "): " + string.Join(", ", parts.ToArray());
        }

        /// <summary>
        /// Gives the Portuguese label shown after "Equipamento:" in a card's description.
        /// </summary>
        public static string SlotName(CardSlot s)
        {
            switch (s)
            {
                case CardSlot.Weapon: return "Arma";
                case CardSlot.Shield: return "Escudo";
                case CardSlot.Armor: return "Armadura";
                case CardSlot.Helmet: return "Elmo";
                case CardSlot.Garment: return "Capa";
                case CardSlot.Shoes: return "Calçado";
                // Accessory and any slot value without its own case both end up here.
                default: return "Acessório";
            }
        }

        /// <summary>
        /// Gives the Portuguese names used in faction-based damage and resistance lines.
        /// </summary>
        public static string FactionName(Character.Faction f)
        {
            switch (f)
            {
                case Character.Faction.AnimalsVeg: return "Animais";
                case Character.Faction.ForestMonsters: return "Criaturas da Floresta";
                case Character.Faction.Undead: return "Mortos-vivos";
                case Character.Faction.Demon: return "Demônios";
                case Character.Faction.MountainMonsters: return "Criaturas da Montanha";
                case Character.Faction.SeaMonsters: return "Criaturas Marinhas";
                case Character.Faction.PlainsMonsters: return "Criaturas das Planícies";
                case Character.Faction.MistlandsMonsters: return "Criaturas das Brumas";
                case Character.Faction.Boss: return "Chefes (MVP)";
                case Character.Faction.Dverger: return "Anões";
                // Factions without a case are shown by their enum name rather than causing an
                // error.
                default: return f.ToString();
            }
        }

        /// <summary>
        /// Renders one effect as a single line. Both the card and combo descriptions use it.
        /// </summary>
        public static string Describe(CardEffect e)
        {
            // Only zero and positive values get a "+"; negative values already carry "-" from the
            // float's ToString. So 5 becomes "+5", 0 becomes "+0" and -10 becomes "-10". The text
            // follows the current culture, which affects only fractional values.
            string v = (e.Value >= 0 ? "+" : "") + e.Value;
            // Each case puts a label in front of the signed value, and percentage types add "%".
            // For example, SpCostPct with -10 gives "Custo de SP -10%", and CarryWeight with 50
            // gives "Peso máx. +50".
            switch (e.Type)
            {
                case Fx.Str: return "STR " + v;
                case Fx.Agi: return "AGI " + v;
                case Fx.Vit: return "VIT " + v;
                case Fx.Int: return "INT " + v;
                case Fx.Dex: return "DEX " + v;
                case Fx.Luk: return "LUK " + v;
                case Fx.MaxHpPct: return "HP máx. " + v + "%";
                case Fx.MaxSpPct: return "SP máx. " + v + "%";
                case Fx.MaxHpFlat: return "HP máx. " + v;
                case Fx.MaxSpFlat: return "SP máx. " + v;
                case Fx.StaminaFlat: return "Stamina máx. " + v;
                case Fx.DamagePct: return "Dano " + v + "%";
                case Fx.MeleePct: return "Dano corpo a corpo " + v + "%";
                case Fx.RangedPct: return "Dano à distância " + v + "%";
                case Fx.MagicPct: return "Dano mágico " + v + "%";
                // The faction cases read e.Faction, which is the third argument passed to E. Cards
                // like Greydwarf therefore read "Dano contra Criaturas da Floresta +20%".
                case Fx.VsFactionPct: return "Dano contra " + FactionName(e.Faction) + " " + v + "%";
                case Fx.ResistFactionPct: return "Resistência a " + FactionName(e.Faction) + " " + v + "%";
                case Fx.CritPct: return "Crítico " + v + "%";
                case Fx.FleePct: return "Esquiva " + v + "%";
                // The added-element cases say the value is a share of the damage dealt. For
                // example, AddFirePct 15 reads "Ataque de Fogo: +15% do dano".
                case Fx.AddFirePct: return "Ataque de Fogo: " + v + "% do dano";
                case Fx.AddFrostPct: return "Ataque de Gelo: " + v + "% do dano";
                case Fx.AddPoisonPct: return "Ataque de Veneno: " + v + "% do dano";
                case Fx.AddLightningPct: return "Ataque de Raio: " + v + "% do dano";
                case Fx.AddSpiritPct: return "Ataque Sagrado: " + v + "% do dano";
                case Fx.ResistFirePct: return "Resistência a Fogo " + v + "%";
                case Fx.ResistFrostPct: return "Resistência a Gelo " + v + "%";
                case Fx.ResistPoisonPct: return "Resistência a Veneno " + v + "%";
                case Fx.ResistLightningPct: return "Resistência a Raio " + v + "%";
                case Fx.HpRegenPct: return "Regeneração de HP " + v + "%";
                case Fx.SpRegenPct: return "Regeneração de SP " + v + "%";
                case Fx.MoveSpeedPct: return "Velocidade " + v + "%";
                case Fx.CarryWeight: return "Peso máx. " + v;
                case Fx.ExpPct: return "EXP " + v + "%";
                case Fx.ZenyPct: return "Zeny " + v + "%";
                case Fx.StaminaCostPct: return "Custo de stamina " + v + "%";
                case Fx.SpCostPct: return "Custo de SP " + v + "%";
                case Fx.DamageReductionPct: return "Redução de dano " + v + "%";
                // This is the only case that reads e.Weapon, and it turns the skill type into a
                // weapon word through WeaponName.
                case Fx.WeaponPct: return "Dano com " + WeaponName(e.Weapon) + " " + v + "%";
                case Fx.BlockPct: return "Chance de bloquear golpes " + v + "%";
                case Fx.CooldownPct: return "Recarga das habilidades " + v + "%";
                case Fx.PotionPct: return "Cura das poções " + v + "%";
                case Fx.RefinePct: return "Chance de refino " + v + "%";
                case Fx.DiscountPct: return "Desconto em lojas " + v + "%";
                case Fx.OverchargePct: return "Valor de venda " + v + "%";
                case Fx.DoubleAttackPct: return "Chance de dano dobrado com facas " + v + "%";
                case Fx.TripleAttackPct: return "Chance de Ataque Triplo (punhos/maças) " + v + "%";
                case Fx.CritDamagePct: return "Dano crítico " + v + "%";
                // AllStats prints without "%", because the value is a flat amount like the
                // single-stat cases above.
                case Fx.AllStats: return "Todos os atributos " + v;
                case Fx.SnatchPct: return "Chance de furtar ao golpear " + v + "%";
                case Fx.AttackSpeedPct: return "Velocidade de ataque " + v + "%";
                case Fx.DrawSpeedPct: return "Velocidade de puxar o arco " + v + "%";
                case Fx.HealPct: return "Cura das habilidades " + v + "%";
                case Fx.SongDurationPct: return "Duração das canções " + v + "%";
                case Fx.SkillDamagePct: return "Dano das habilidades " + v + "%";
                case Fx.MarkedDamagePct: return "Dano em alvos marcados (Lex Aeterna, Oratio, Provocar) " + v + "%";
                // Effect types without a case still produce a line: the enum name followed by the
                // signed value.
                default: return e.Type + " " + v;
            }
        }

        /// <summary>
        /// Maps a skill type to the lowercase weapon word used inside WeaponPct lines.
        /// </summary>
        public static string WeaponName(Skills.SkillType t)
        {
            switch (t)
            {
                case Skills.SkillType.Swords: return "espadas";
                case Skills.SkillType.Knives: return "facas";
                case Skills.SkillType.Clubs: return "maças";
                case Skills.SkillType.Polearms: return "atgeirs";
                case Skills.SkillType.Spears: return "lanças";
                case Skills.SkillType.Axes: return "machados";
                case Skills.SkillType.Bows: return "arcos";
                case Skills.SkillType.Crossbows: return "bestas";
                case Skills.SkillType.Unarmed: return "punhos";
                case Skills.SkillType.ElementalMagic: return "magia elemental";
                case Skills.SkillType.BloodMagic: return "magia de sangue";
                // Skill types without a case are shown by their enum name.
                default: return t.ToString();
            }
        }

        /// <summary>
        /// Builds a multi-line tooltip: a header line, one bullet per effect, then a closing
        /// instruction. The Neck card gives "Carta — Equipamento: Calçado", "• Velocidade +3%", "•
        /// Stamina máx. +10" and "Insira no Altar de Cartas.", separated by newlines.
        /// </summary>
        public static string Describe(CardDef c)
        {
            var b = new System.Text.StringBuilder();
            // Only MVP cards, whether made by M or by C with true, get the header wrapped in a
            // color tag; common cards get plain text.
            b.Append(c.Mvp ? "<color=#ff8040>Carta MVP</color> — " : "Carta — ");
            b.Append("Equipamento: ").Append(SlotName(c.Slot)).Append('\n');
            // Adds one bullet line per effect, each ending in a newline. An empty Effects array
            // leaves only the header and the closing line.
            foreach (var e in c.Effects) b.Append("• ").Append(Describe(e)).Append('\n');
            // The closing line has no trailing newline, so the text ends without a blank line.
            b.Append("Insira no Altar de Cartas.");
            return b.ToString();
        }

        /// <summary>Combo de cartas: um grupo de monstros que concede um bônus conjunto.</summary>
        public class ComboDef
        {
            public string Name;
            /// <summary>
            /// These strings must match the monster ids given to C, because Describe resolves them
            /// through ByMonster.
            /// </summary>
            public string[] Monsters;  // carta base de cada monstro do grupo
            /// <summary>
            /// Combo effects use the same CardEffect type as single cards, so Describe(CardEffect)
            /// renders them the same way.
            /// </summary>
            public CardEffect[] Effects;
        }
    }

    /// <summary>
    /// Runa com seus efeitos.
    /// </summary>
    public class RuneDef
    {
        public string Id;
        public string Name;
        public string Icon;
        /// <summary>
        /// Reuses CardEffect, so rune bonuses share the effect types and text formatting of cards.
        /// </summary>
        public CardEffect[] Effects;

        /// <summary>
        /// Derived on every read rather than stored: Id "X" gives "RO_Rune_X", so changing Id also
        /// changes the item name.
        /// </summary>
        public string ItemName { get { return "RO_Rune_" + Id; } }
    }
}
