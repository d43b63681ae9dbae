using System.Collections.Generic;
using RagnarokValheim.Core;

namespace RagnarokValheim.Data
{
    public class RelicDef
    {
        /// <summary>
        /// Key in ById, and the item id that ActiveFor counts in the inventory.
        /// </summary>
        public string Id;       // PrefabName do orbe (RO_Relic_*)
        public string Name;
        public string Icon;     // prefab de vanilla usado como ícone
        /// <summary>
        /// ActiveFor compares this by exact string with Synergy.FamilyOf of the player's job.
        /// </summary>
        public string Family;   // "Acolyte", "Archer", "Thief"
        public string JobId;    // classe mínima da relíquia
        public string Desc;
        /// <summary>
        /// Compared with the player's job tier: a tier-2 relic also works for tier-3 jobs of its
        /// family, but a tier-3 relic never works for tier-2 jobs.
        /// </summary>
        public int JobTier;     // tier 2 = base, tier 3 = evoluído

        // Efeitos passivos. Valem por estar no inventário, para qualquer classe da mesma
        // família com tier >= o da relíquia.
        public CardEffect[] Effects;

        // Efeitos extras:
        public float HealRegen;     // fração da cura regenerada ao longo de 5s (Sacerdote/Arcebispo)
        public float HealRange;     // m a mais no raio das curas em área
        public float SanctuaryRange; // m a mais só no Santuário
        public float SongRange;     // m a mais na aura das canções (Bardo/Trovador)
        /// <summary>
        /// A value of 0.3 adds 30% of the hit as damage over time.
        /// </summary>
        public float Bleed;         // sangramento ao usar (fração do golpe) — Assassino/Sicário
        public bool VolleySlow;     // Vulcão/Chuva/Severa/Tripla deixam o alvo lento (Trovador)
        public bool ShadowCrit;     // golpe de habilidade saindo das sombras sempre crita — Sicário
    }

    public static class Relics
    {
        /// <summary>
        /// Registration order decides ties. ForJob returns the first match, and ActiveFor keeps the
        /// earlier of two equal-tier relics.
        /// </summary>
        public static readonly List<RelicDef> All = new List<RelicDef>();
        public static readonly Dictionary<string, RelicDef> ById = new Dictionary<string, RelicDef>();

        // Habilidades de lâminas que carregam o sangramento.
        public static readonly HashSet<string> BladeSkills = new HashSet<string>
        {
            "SonicBlow", "Grimtooth", "CrossImpact", "RollingCutter", "CrossRipperSlasher",
            "CounterSlash", "LowStrike"
        };

        // Habilidades de flecha que deixam o alvo lento com a relíquia do Trovador.
        public static readonly HashSet<string> VolleySkills = new HashSet<string>
        {
            "ArrowVulcan", "ArrowShower", "SevereRainstorm", "TripleArrow"
        };

        static CardEffect E(Fx t, float v)
        {
            return new CardEffect(t, v);
        }

        static Relics()
        {
            Add(new RelicDef
            {
                Id = "RO_Relic_Priest", Name = "Livro da Absolvição", Icon = "DragonTear",
                Family = "Acolyte", JobId = "Priest", JobTier = 2,
                Effects = new[] { E(Fx.HealPct, 5), E(Fx.SpCostPct, -3) },
                HealRegen = 0.25f,
                Desc = "As curas em área deixam regeneração: o alvo recupera mais 25% da cura ao longo de 5 s."
            });
            Add(new RelicDef
            {
                Id = "RO_Relic_ArchBishop", Name = "Relicário de Odin", Icon = "YagluthDrop",
                Family = "Acolyte", JobId = "ArchBishop", JobTier = 3,
                Effects = new[] { E(Fx.HealPct, 10), E(Fx.MaxSpPct, 5) },
                HealRegen = 0.4f, HealRange = 3f, SanctuaryRange = 3f,
                Desc = "As curas em área deixam regeneração de 40% em 5 s e alcançam 3 m a mais; o Santuário fica 3 m maior."
            });
            Add(new RelicDef
            {
                Id = "RO_Relic_Bard", Name = "Alaúde do Trovador", Icon = "Wishbone",
                Family = "Archer", JobId = "Bard", JobTier = 2,
                Effects = new[] { E(Fx.SongDurationPct, 10), E(Fx.Dex, 2) },
                SongRange = 3f,
                Desc = "A aura das canções fica 3 m maior."
            });
            Add(new RelicDef
            {
                Id = "RO_Relic_Minstrel", Name = "Harpa de Bragi", Icon = "QueenDrop",
                Family = "Archer", JobId = "Minstrel", JobTier = 3,
                Effects = new[] { E(Fx.SongDurationPct, 15), E(Fx.RangedPct, 5) },
                SongRange = 5f, VolleySlow = true,
                Desc = "A aura das canções fica 5 m maior. Vulcão de Flechas, Chuva de Flechas, Tempestade Severa e Rajada Tripla deixam o alvo lento (−50% de velocidade por 3 s)."
            });
            Add(new RelicDef
            {
                Id = "RO_Relic_Assassin", Name = "Katar de Sangue", Icon = "TrophyDeathsquito",
                Family = "Thief", JobId = "Assassin", JobTier = 2,
                Effects = new[] { E(Fx.CritDamagePct, 5) },
                Bleed = 0.3f,
                Desc = "Golpes de habilidade de lâmina (Lâminas Destruidoras, Dentes Afiados, Impacto Cruzado, Lâmina Giratória...) causam sangramento: +30% do golpe como dano contínuo."
            });
            Add(new RelicDef
            {
                Id = "RO_Relic_GuillotineCross", Name = "Lâminas da Guilhotina", Icon = "TrophySeekerBrute",
                Family = "Thief", JobId = "GuillotineCross", JobTier = 3,
                Effects = new[] { E(Fx.CritDamagePct, 10), E(Fx.CritPct, 2) },
                Bleed = 0.5f, ShadowCrit = true,
                Desc = "Sangramento de 50% nas habilidades de lâmina, e o golpe saindo das sombras (Esconderijo, Furtividade, Ocultação Avançada) é sempre crítico."
            });
        }

        /// <summary>
        /// A repeated Id replaces the ById entry, but both relics stay in All.
        /// </summary>
        static void Add(RelicDef r)
        {
            All.Add(r);
            ById[r.Id] = r;
        }

        /// <summary>
        /// Matches the exact job, not the family, and returns null for jobs without a relic, such
        /// as Knight.
        /// </summary>
        public static RelicDef ForJob(string jobId)
        {
            foreach (var r in All)
                if (r.JobId == jobId) return r;
            return null;
        }

        // Maior relíquia ativa para o jogador: está no inventário e a classe atual é da mesma
        // família e tier >= o mínimo dela.
        public static RelicDef ActiveFor(Player p, RoData d)
        {
            // No player or no data means no relic.
            if (p == null || d == null) return null;
            string family = Synergy.FamilyOf(d.JobId);
            int tier = d.Job.Tier;
            RelicDef best = null;
            foreach (var r in All)
            {
                // An ArchBishop may use the Priest relic, while a Priest skips the ArchBishop one.
                if (r.Family != family || r.JobTier > tier) continue;
                // The inventory is counted only when the relic would beat the current best by
                // tier. An ArchBishop carrying both Acolyte relics therefore gets the ArchBishop
                // one.
                if (best == null || best.JobTier < r.JobTier)
                    if (WorldDrops.Count(p, r.Id) > 0) best = r;
            }
            return best;
        }

        public static string Describe(RelicDef r)
        {
            // r must not be null. An unknown JobId shows the Novice name through the fallback in
            // Jobs.Get.
            return r.Desc
                + " Bônus: " + Equipment.DescribeEffects(r.Effects, ", ") + "."
                + " Só para " + Synergy.FamilyName(r.Family) + " a partir de " + Jobs.Get(r.JobId).Name + "; basta estar no inventário.";
        }
    }
}
