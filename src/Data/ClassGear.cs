/*
 * Static catalog and helpers for class essences, relic refinement and rune and enchant bonuses,
 * keyed by the six family names in Families. Refinement data lives in parallel arrays indexed by
 * stage 0–6, where slot 0 is an empty placeholder, and StageMaterial resolves the material id
 * against ObjectDB at call time. Runes is built by field initializers and then indexed by item
 * name in the static constructor. Enchant bonuses are rolled from the per-family pools by
 * RollEnchant, turned into text by Serialize and read back by Parse.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Essências de classe por família RO (Bélica, Arcana, Melódica, Sagrada...), custos de refinamento de relíquias, runas e encantamentos.
    /// </summary>
    public static class ClassGear
    {
        /// <summary>
        /// Shares its six keys with EssenceIcons and Families; a family added to one of them needs
        /// an entry in all three.
        /// </summary>
        public static readonly Dictionary<string, string> EssenceNames = new Dictionary<string, string>
        {
            { "Swordman", "Essência Bélica" },
            { "Mage", "Essência Arcana" },
            { "Archer", "Essência Melódica" },
            { "Acolyte", "Essência Sagrada" },
            { "Merchant", "Essência Mercantil" },
            { "Thief", "Essência Sombria" }
        };

        public static readonly Dictionary<string, string> EssenceIcons = new Dictionary<string, string>
        {
            { "Swordman", "Ruby" },
            { "Mage", "AmberPearl" },
            { "Archer", "Amber" },
            { "Acolyte", "Crystal" },
            { "Merchant", "SilverNecklace" },
            { "Thief", "Obsidian" }
        };

        /// <summary>
        /// RandomFamily draws uniformly from these entries, so each family has a 1 in 6 chance.
        /// </summary>
        public static readonly string[] Families = { "Swordman", "Mage", "Archer", "Acolyte", "Merchant", "Thief" };

        public const string MvpCore = "RO_MvpCore";

        public const string ReturnScroll = "RO_ReturnScroll";

        public const string Emblem = "RO_ClassEmblem";

        public const int EmblemCostMid = 4;

        public const int EmblemCostLate = 10;

        public const int EmblemCostRelic = 6;

        public const string RuneKey = "ro_rune";

        public const string EnchantKey = "ro_ench";

        /// <summary>
        /// The family is not validated: Essence("Mage") gives "RO_Ess_Mage", and any other text is
        /// appended the same way.
        /// </summary>
        public static string Essence(string family) { return "RO_Ess_" + family; }

        public static string RandomFamily() { return Families[UnityEngine.Random.Range(0, Families.Length)]; }

        // ---------- Refinamento de reliquias ----------

        public static readonly string[] StageKey = { "", "defeated_eikthyr", "defeated_gdking", "defeated_dragon", "defeated_goblinking", "defeated_queen", "defeated_fader" };

        /// <summary>
        /// StageBoss, StageEssence, StageCore and StageZeny run parallel to StageKey, so one index
        /// selects one refinement stage from 1 to 6, and index 0 holds only empty or zero values.
        /// For example, stage 3 pairs defeated_dragon with Moder, essence 8, core 1 and zeny 8000.
        /// </summary>
        public static readonly string[] StageBoss = { "", "Eikthyr", "O Ancião", "Moder", "Yagluth", "A Rainha", "Fader" };

        public static readonly int[] StageEssence = { 0, 3, 5, 8, 12, 16, 20 };

        public static readonly int[] StageCore = { 0, 0, 0, 1, 2, 3, 4 };

        public static readonly long[] StageZeny = { 0, 500, 2000, 8000, 20000, 40000, 80000 };

        /// <summary>
        /// Candidate ids per stage in order of preference; stages 5 and 6 list two, so
        /// StageMaterial can use whichever one exists in ObjectDB.
        /// </summary>
        private static readonly string[][] StageMaterialIds =
        {
            new[] { "" },
            new[] { "Flint" },
            new[] { "Bronze" },
            new[] { "Silver" },
            new[] { "BlackMetal" },
            new[] { "FlametalNew", "Flametal" },
            new[] { "FlametalNew", "Flametal" }
        };

        private static readonly int[] StageMaterialAmount = { 0, 10, 10, 10, 15, 10, 25 };

        /// <summary>
        /// stage must be 0–6 or the array lookup throws; stage 0 gives an empty id with amount 0.
        /// </summary>
        public static KeyValuePair<string, int> StageMaterial(int stage)
        {
            string[] ids = StageMaterialIds[stage];
            string id = ids[0];
            if (ObjectDB.instance != null)
            {
                // Takes the first candidate whose prefab exists, and id keeps ids[0] if none does.
                // Stage 5 returns FlametalNew if that prefab exists, otherwise Flametal if that
                // one exists, otherwise FlametalNew.
                foreach (string candidate in ids)
                {
                    if (ObjectDB.instance.GetItemPrefab(candidate) != null)
                    {
                        id = candidate;
                        break;
                    }
                }
            }
            return new KeyValuePair<string, int>(id, StageMaterialAmount[stage]);
        }

        // ---------- Runas e encantamento ----------

        public static readonly List<RuneDef> Runes = new List<RuneDef>
        {
            R("Faith", "Runa da Fé", "Crystal", E(Fx.HealPct, 10f), E(Fx.HpRegenPct, 10f)),
            R("Melody", "Runa da Melodia", "Feathers", E(Fx.SongDurationPct, 15f), E(Fx.Dex, 2f)),
            R("Shadow", "Runa da Sombra", "Obsidian", E(Fx.CritPct, 4f), E(Fx.CritDamagePct, 6f)),
            R("Wind", "Runa do Vento", "Feathers", E(Fx.MoveSpeedPct, 4f), E(Fx.AttackSpeedPct, 4f)),
            R("Stone", "Runa da Pedra", "Stone", E(Fx.DamageReductionPct, 4f), E(Fx.Vit, 2f)),
            R("Arcane", "Runa Arcana", "AmberPearl", E(Fx.MagicPct, 6f), E(Fx.SpCostPct, -4f)),
            R("Hunter", "Runa do Caçador", "ArrowFlint", E(Fx.RangedPct, 6f), E(Fx.DrawSpeedPct, 4f)),
            R("Fury", "Runa da Fúria", "Ruby", E(Fx.MeleePct, 6f), E(Fx.SkillDamagePct, 4f))
        };

        public static readonly Dictionary<string, RuneDef> RuneByItem = new Dictionary<string, RuneDef>();
        /// <summary>
        /// C# runs every static field initializer, Runes included, before this body, so the loop
        /// sees the full list. A later rune with the same ItemName replaces an earlier one.
        /// </summary>
        static ClassGear()
        {
            foreach (RuneDef r in Runes) { RuneByItem[r.ItemName] = r; }
        }

        private static RuneDef R(string id, string name, string icon, params CardEffect[] fx) { return new RuneDef { Id = id, Name = name, Icon = icon, Effects = fx }; }

        private static CardEffect E(Fx t, float v) { return new CardEffect(t, v); }

        // Pools harmonizados com os bônus de classe (mesmo estilo, valores um pouco menores; o tier da arma amplifica os sorteados).
        public static readonly Dictionary<string, CardEffect[]> EnchantPools = new Dictionary<string, CardEffect[]>
        {
            { "Swordman", new[] { E(Fx.Str, 4f), E(Fx.Vit, 4f), E(Fx.MeleePct, 6f), E(Fx.MaxHpPct, 6f), E(Fx.DamageReductionPct, 3f), E(Fx.SkillDamagePct, 6f) } },
            { "Mage", new[] { E(Fx.Int, 4f), E(Fx.Dex, 4f), E(Fx.MagicPct, 6f), E(Fx.SpRegenPct, 12f), E(Fx.SpCostPct, -5f), E(Fx.CooldownPct, -5f) } },
            { "Archer", new[] { E(Fx.Dex, 4f), E(Fx.Agi, 4f), E(Fx.RangedPct, 6f), E(Fx.DrawSpeedPct, 5f), E(Fx.SongDurationPct, 12f), E(Fx.CritPct, 3f) } },
            { "Acolyte", new[] { E(Fx.Int, 4f), E(Fx.Vit, 4f), E(Fx.HealPct, 8f), E(Fx.MaxSpPct, 6f), E(Fx.HpRegenPct, 12f), E(Fx.CooldownPct, -5f) } },
            { "Merchant", new[] { E(Fx.Str, 4f), E(Fx.Luk, 4f), E(Fx.MeleePct, 6f), E(Fx.ZenyPct, 6f), E(Fx.CarryWeight, 60f), E(Fx.DiscountPct, 4f) } },
            { "Thief", new[] { E(Fx.Agi, 4f), E(Fx.Luk, 4f), E(Fx.CritPct, 3f), E(Fx.CritDamagePct, 8f), E(Fx.FleePct, 2f), E(Fx.MarkedDamagePct, 8f) } }
        };

        /// <summary>
        /// A tier below 1 is charged as tier 1: tier 0 costs 1500 and tier 3 costs 4500.
        /// </summary>
        public static long EnchantCost(int tier) { return 1500L * Math.Max(1, tier); }

        public static long RuneRemoveCost(int tier) { return 800L * Math.Max(1, tier); }

        /// <summary>
        /// Writes each effect as Type:Value and joins them with commas, so Str 4 and MagicPct 6.5
        /// become "Str:4,MagicPct:6.5". The invariant culture keeps the decimal mark a dot, which
        /// Parse needs because it splits on commas.
        /// </summary>
        public static string Serialize(List<CardEffect> fx)
        {
            var parts = new List<string>();
            foreach (CardEffect f in fx)
            {
                parts.Add(f.Type + ":" + f.Value.ToString(CultureInfo.InvariantCulture));
            }
            return string.Join(",", parts.ToArray());
        }

        /// <summary>
        /// Reverse of Serialize. Null or empty input gives an empty list, a piece that doesn't
        /// split into exactly two parts on ':' is skipped, and a case-sensitive type name or a
        /// number that fails to parse is dropped by the catch. Bad data therefore loses entries
        /// instead of throwing.
        /// </summary>
        public static List<CardEffect> Parse(string s)
        {
            var list = new List<CardEffect>();
            if (string.IsNullOrEmpty(s))
            {
                return list;
            }
            foreach (string part in s.Split(','))
            {
                string[] kv = part.Split(':');
                if (kv.Length != 2)
                {
                    continue;
                }
                try
                {
                    var type = (Fx)Enum.Parse(typeof(Fx), kv[0]);
                    float value = float.Parse(kv[1], CultureInfo.InvariantCulture);
                    list.Add(new CardEffect(type, value));
                }
                catch (Exception) { }
            }
            return list;
        }

        /// <summary>Sorteia encantamentos (1-3): tier maior puxa valores mais altos.</summary>
        public static List<CardEffect> RollEnchant(string family, int tier)
        {
            CardEffect[] pool;
            // A null family is replaced by "" because TryGetValue throws on a null key; an unknown
            // family falls back to the Swordman pool.
            if (!EnchantPools.TryGetValue(family ?? "", out pool))
            {
                pool = EnchantPools["Swordman"];
            }
            // Two separate draws: 15% gives three effects, then half of the remaining 85% gives
            // two. Counts 1, 2 and 3 come out at about 42.5%, 42.5% and 15%.
            int count = UnityEngine.Random.value < 0.15f ? 3 : (UnityEngine.Random.value < 0.5f ? 2 : 1);
            // Works on a copy so that removing picks leaves the shared pool array intact and no
            // pool entry is drawn twice in one roll.
            List<CardEffect> src = new List<CardEffect>(pool);
            var result = new List<CardEffect>();
            // The tier is clamped to 1–7, which gives a multiplier from 0.5 to 1.1: tier 3 gives
            // 0.7, and tier 9 counts as 7.
            float mult = 0.4f + 0.1f * UnityEngine.Mathf.Clamp(tier, 1, 7);
            for (int i = 0; i < count && src.Count > 0; i++)
            {
                int idx = UnityEngine.Random.Range(0, src.Count);
                CardEffect pick = src[idx];
                src.RemoveAt(idx);
                // The value is base × tier multiplier × a random factor from 0.4 to 1. For
                // example, SpRegenPct 12 at tier 3 lands between 3.36 and 8.4.
                float v = pick.Value * mult * UnityEngine.Random.Range(0.4f, 1f);
                // Types whose enum value is 5 or less, or whose base magnitude is at least 10,
                // round to whole numbers; the rest keep one decimal. Math.Round sends halves to
                // the even number, so 8.5 becomes 8.
                bool whole = (int)pick.Type <= 5 || Math.Abs(pick.Value) >= 10f;
                v = whole ? (float)Math.Round(v) : (float)Math.Round(v, 1);
                // A roll that rounds to zero becomes 1 or -1 with the sign of the base value, so
                // every drawn effect keeps a nonzero value.
                if (Math.Abs(v) < 0.1f)
                {
                    v = pick.Value > 0 ? 1f : -1f;
                }
                result.Add(new CardEffect(pick.Type, v));
            }
            return result;
        }
    }
}
