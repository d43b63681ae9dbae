/*
 * Builds a fixed catalogue of job definitions once, in the static constructor, and answers lookups
 * against it. Each entry is created through Add, which stores it both in a dictionary keyed by id
 * and in a list that keeps declaration order. Get resolves an id and falls back to the Novice
 * entry for null or unknown ids. NextJobs scans the ordered list for entries whose Parents contain
 * a given id. The refine bonuses are assigned only after every Add call, because they index the
 * dictionary by id.
 */
using System;
using System.Collections.Generic;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Definição de uma classe e de onde ela evolui.
    /// </summary>
    public class JobDef
    {
        /// <summary>
        /// Key into Jobs.All, and the value that other entries' Parents arrays refer to.
        /// </summary>
        public string Id;
        public string Name;
        /// <summary>
        /// The constructor assigns 0 to Novice, 1 to first jobs, 2 to second jobs and 3 to advanced
        /// jobs.
        /// </summary>
        public int Tier;
        /// <summary>
        /// Add replaces a null value with an empty array, so NextJobs can search it without a null
        /// check.
        /// </summary>
        public string[] Parents;
        /// <summary>
        /// Per-job multipliers; the table uses values from 0.5 (Novice) up to 2.0 (RuneKnight).
        /// </summary>
        public float HpFactor;
        public float SpFactor;
        // Bônus máximo de status da classe (STR/AGI/VIT/INT/DEX/LUK).
        public int[] MaxJobBonus;
        /// <summary>
        /// Parsed by S from enum names; Novice gets an empty array, not null.
        /// </summary>
        public Skills.SkillType[] Weapons;
        public string Description;
        // Passivas dos trocadores (Mercador → Ferreiro/Alquimista etc.).
        public float ShopDiscount;    // -% ao comprar (Merchant Mastery)
        public float ShopOvercharge;  // +% ao vender (Overcharge)
        public float ExtraCarry;      // +peso (Pushcart)
        public float RefineBonus;     // sucesso extra de refino (Ferreiro)
    }

    /// <summary>
    /// Filled once by the static constructor on first access and then only read by Get and
    /// NextJobs.
    /// </summary>
    public static class Jobs
    {
        // Ordem dos status nas tabelas.
        public static readonly string[] StatNames = { "STR", "AGI", "VIT", "INT", "DEX", "LUK" };

        /// <summary>
        /// Uses the default case-sensitive string comparer, so "knight" does not find the "Knight"
        /// entry.
        /// </summary>
        public static readonly Dictionary<string, JobDef> All = new Dictionary<string, JobDef>();
        /// <summary>
        /// Holds entries in declaration order, tier by tier, and fixes the order of the list that
        /// NextJobs returns.
        /// </summary>
        public static readonly List<JobDef> Ordered = new List<JobDef>();

        /// <summary>
        /// Enum.Parse ignores case here. An unknown name throws ArgumentException, and inside the
        /// static constructor that surfaces as TypeInitializationException on every use of Jobs.
        /// </summary>
        static Skills.SkillType S(string id)
        {
            return (Skills.SkillType)Enum.Parse(typeof(Skills.SkillType), id, true);
        }

        /// <summary>
        /// Every Add call must come before the RefineBonus assignments at the end. Children are
        /// declared after their parents, but nothing here checks that a parent id exists.
        /// </summary>
        static Jobs()
        {
            // ---- Tronco 0 ----
            Add("Novice", "Aprendiz", 0, null, 0.5f, 0.5f, B(0, 0, 0, 0, 0, 0), new Skills.SkillType[0],
                "Todo aventureiro começa aqui. Chegue ao nível de classe 10 e derrote Eikthyr para escolher sua 1ª classe.");

            // ---- Tronco 1 ----
            Add("Swordman", "Espadachim", 1, Ps("Novice"), 1.1f, 0.3f, B(4, 1, 3, 0, 1, 1),
                new[] { S("Swords"), S("Axes"), S("Spears") },
                "Combatente corpo a corpo resistente. Afinidade com espadas, machados e lanças.");
            // The Mage has the table's only tier-1 SP factor (1.0) above its HP factor (0.6),
            // which matches its description.
            Add("Mage", "Mago", 1, Ps("Novice"), 0.6f, 1.0f, B(0, 1, 0, 5, 3, 1), new[] { S("ElementalMagic") },
                "Conjurador de magia elemental. SP alto, HP baixo.");
            Add("Archer", "Arqueiro", 1, Ps("Novice"), 0.7f, 0.5f, B(0, 2, 0, 1, 5, 2), new[] { S("Bows"), S("Crossbows") },
                "Especialista em arcos e bestas.");
            Add("Acolyte", "Noviço", 1, Ps("Novice"), 0.75f, 0.8f, B(1, 1, 2, 3, 2, 1), new[] { S("BloodMagic"), S("Clubs") },
                "Servo dos deuses. Magia de sangue e maças.");
            Add("Merchant", "Mercador", 1, Ps("Novice"), 0.9f, 0.4f, B(3, 0, 3, 0, 2, 2), new[] { S("Axes"), S("Clubs") },
                "Negociante: habilidades de desconto, sobrepreço e capacidade de carga.");
            Add("Thief", "Gatuno", 1, Ps("Novice"), 0.8f, 0.35f, B(2, 4, 0, 0, 2, 2), new[] { S("Knives"), S("Swords") },
                "Ágil e furtivo. Afinidade com adagas e espadas.");

            // ---- Tronco 2 ----
            Add("Knight", "Cavaleiro", 2, Ps("Swordman"), 1.5f, 0.4f, B(7, 3, 5, 0, 3, 2), new[] { S("Swords"), S("Polearms"), S("Spears") },
                "Mestre das armas de duas mãos, lanças e atgeirs.");
            // Crusader lists Blocking as a weapon skill, so S must find "Blocking" in SkillType,
            // or the whole class fails to initialise.
            Add("Crusader", "Templário", 2, Ps("Swordman"), 1.4f, 0.6f, B(5, 1, 7, 3, 2, 2), new[] { S("Swords"), S("Spears"), S("Blocking") },
                "Guerreiro sagrado: escudo, espada e lança.");
            Add("Wizard", "Bruxo", 2, Ps("Mage"), 0.65f, 1.3f, B(0, 2, 2, 9, 6, 1), new[] { S("ElementalMagic") },
                "Poder mágico destrutivo máximo.");
            Add("Sage", "Sábio", 2, Ps("Mage"), 0.75f, 1.15f, B(2, 3, 2, 7, 5, 1), new[] { S("ElementalMagic"), S("BloodMagic") },
                "Estudioso arcano, versátil entre magias.");
            Add("Hunter", "Caçador", 2, Ps("Archer"), 0.85f, 0.6f, B(2, 5, 1, 2, 8, 2), new[] { S("Bows"), S("Crossbows") },
                "Mestre arqueiro e caçador de feras.");
            Add("Bard", "Bardo", 2, Ps("Archer"), 0.75f, 0.7f, B(2, 4, 2, 3, 6, 3), new[] { S("Bows"), S("Clubs") },
                "Músico de apoio. Sem trava de gênero.");
            Add("Dancer", "Odalisca", 2, Ps("Archer"), 0.75f, 0.7f, B(1, 5, 2, 3, 6, 3), new[] { S("Bows"), S("Knives") },
                "Dançarina de apoio. Sem trava de gênero.");
            Add("Priest", "Sacerdote", 2, Ps("Acolyte"), 0.8f, 1.2f, B(2, 2, 4, 7, 4, 1), new[] { S("BloodMagic"), S("Clubs") },
                "Curandeiro e suporte divino.");
            Add("Monk", "Monge", 2, Ps("Acolyte"), 1.0f, 0.8f, B(6, 4, 3, 2, 4, 1), new[] { S("Unarmed"), S("Clubs") },
                "Lutador de punhos e combos.");
            Add("Blacksmith", "Ferreiro", 2, Ps("Merchant"), 1.1f, 0.5f, B(6, 2, 5, 0, 4, 3), new[] { S("Axes"), S("Clubs") },
                "Forjador: herda as vantagens de Mercador e +5% de chance de refino.");
            Add("Alchemist", "Alquimista", 2, Ps("Merchant"), 1.0f, 0.7f, B(4, 2, 4, 3, 5, 2), new[] { S("Clubs"), S("Swords") },
                "Criador de poções. Herda as vantagens de Mercador.");
            Add("Assassin", "Mercenário", 2, Ps("Thief"), 1.0f, 0.5f, B(5, 8, 1, 0, 3, 3), new[] { S("Knives"), S("Unarmed") },
                "Assassino de dano altíssimo com adagas e punhos.");
            Add("Rogue", "Arruaceiro", 2, Ps("Thief"), 1.0f, 0.55f, B(4, 5, 2, 1, 5, 3), new[] { S("Knives"), S("Bows"), S("Swords") },
                "Trapaceiro versátil: adagas, espadas e arco.");

            // ---- Tronco 3 (avançado) ----
            Add("RuneKnight", "Cavaleiro Rúnico", 3, Ps("Knight"), 2.0f, 0.55f, B(12, 5, 8, 2, 6, 3),
                new[] { S("Swords"), S("Polearms"), S("Spears") }, "Cavaleiro que domina runas e dragões.");
            Add("RoyalGuard", "Guardião Real", 3, Ps("Crusader"), 1.9f, 0.75f, B(9, 2, 12, 5, 4, 3),
                new[] { S("Swords"), S("Spears"), S("Blocking") }, "Defensor máximo com escudo.");
            Add("Warlock", "Arcano", 3, Ps("Wizard"), 0.85f, 1.7f, B(1, 3, 3, 15, 10, 2), new[] { S("ElementalMagic") },
                "Mago supremo da destruição.");
            Add("Sorcerer", "Feiticeiro", 3, Ps("Sage"), 0.95f, 1.5f, B(3, 5, 4, 12, 8, 2), new[] { S("ElementalMagic"), S("BloodMagic") },
                "Mestre elemental e de espíritos.");
            Add("Ranger", "Sentinela", 3, Ps("Hunter"), 1.1f, 0.8f, B(3, 7, 3, 4, 14, 3), new[] { S("Bows"), S("Crossbows") },
                "Atirador de elite com companheiros.");
            Add("Minstrel", "Trovador", 3, Ps("Bard"), 1.0f, 0.9f, B(3, 6, 4, 5, 10, 4),
                new[] { S("Bows"), S("Clubs") }, "Bardo lendário.");
            Add("Wanderer", "Musa", 3, Ps("Dancer"), 1.0f, 0.9f, B(2, 7, 4, 5, 10, 4), new[] { S("Bows"), S("Knives") },
                "Dançarina lendária.");
            Add("ArchBishop", "Arcebispo", 3, Ps("Priest"), 1.05f, 1.6f, B(3, 3, 6, 12, 6, 2), new[] { S("BloodMagic"), S("Clubs") },
                "Suporte divino supremo.");
            Add("Sura", "Shura", 3, Ps("Monk"), 1.4f, 1.0f, B(10, 6, 5, 3, 6, 2), new[] { S("Unarmed"), S("Clubs") },
                "Lutador de chi devastador.");
            Add("Mechanic", "Mecânico", 3, Ps("Blacksmith"), 1.5f, 0.7f, B(10, 3, 8, 1, 6, 4),
                new[] { S("Axes"), S("Clubs") }, "Engenheiro de batalha. +5% de chance de refino.");
            Add("Genetic", "Bioquímico", 3, Ps("Alchemist"), 1.3f, 0.9f, B(6, 3, 6, 6, 8, 3), new[] { S("Clubs"), S("Swords") },
                "Cientista de poções e plantas.");
            Add("GuillotineCross", "Sicário", 3, Ps("Assassin"), 1.35f, 0.7f, B(8, 12, 3, 1, 5, 4),
                new[] { S("Knives"), S("Unarmed") }, "Assassino supremo.");
            Add("ShadowChaser", "Renegado", 3, Ps("Rogue"), 1.3f, 0.75f, B(6, 8, 4, 3, 8, 4),
                new[] { S("Knives"), S("Bows"), S("Swords") }, "Ilusionista das sombras.");

            // Bônus de refino dos ferreiros.
            All["Blacksmith"].RefineBonus = 5f;
            // Indexing All throws KeyNotFoundException if the id is missing, which is why these
            // lines follow all the Add calls.
            All["Mechanic"].RefineBonus = 5f;
        }

        // Bônus de status na ordem STR/AGI/VIT/INT/DEX/LUK.
        static int[] B(int str, int agi, int vit, int intel, int dex, int luk)
        {
            // Argument order is the StatNames order. For example, B(4, 1, 3, 0, 1, 1) gives
            // Swordman STR 4, AGI 1, VIT 3, INT 0, DEX 1 and LUK 1.
            return new[] { str, agi, vit, intel, dex, luk };
        }

        /// <summary>
        /// The ShopDiscount, ShopOvercharge, ExtraCarry and RefineBonus fields are not parameters
        /// and stay zero.
        /// </summary>
        static void Add(string id, string name, int tier, string[] parents, float hp, float sp, int[] bonus,
            Skills.SkillType[] weapons, string desc)
        {
            // The bonus and weapons arrays are stored as they are passed, not copied.
            var d = new JobDef
            {
                Id = id,
                Name = name,
                Tier = tier,
                Parents = parents ?? new string[0],
                HpFactor = hp,
                SpFactor = sp,
                MaxJobBonus = bonus,
                Weapons = weapons,
                Description = desc
            };
            // A repeated id would replace the dictionary entry but still be appended to Ordered a
            // second time.
            All[id] = d;
            Ordered.Add(d);
        }

        /// <summary>
        /// Always returns a JobDef, as long as the Novice entry is present.
        /// </summary>
        public static JobDef Get(string id)
        {
            JobDef d;
            // A null id skips TryGetValue, which would otherwise throw ArgumentNullException.
            // Get("knight") or Get("Foo") returns the Novice entry.
            return id != null && All.TryGetValue(id, out d) ? d : All["Novice"];
        }

        // Classes que evoluem a partir da classe atual.
        public static List<JobDef> NextJobs(string currentId)
        {
            // A new list on every call, so callers can change it without affecting Ordered.
            var list = new List<JobDef>();
            foreach (var j in Ordered)
                if (Array.IndexOf(j.Parents, currentId) >= 0) list.Add(j);
            return list;
        }

        /// <summary>
        /// The params array is returned as it is, so each call, such as Ps("Swordman"), creates its
        /// own array.
        /// </summary>
        static string[] Ps(params string[] ids)
        {
            return ids;
        }
    }
}
