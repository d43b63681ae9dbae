using System;
using UnityEngine;

namespace RagnarokValheim.Data
{
    /// <summary>
    /// Progressão: limites de nível base/classe conforme o último chefe derrotado, curvas de
    /// EXP base e de classe, pontos de status por nível e o custo para aumentar um status
    /// (alocar um stat consome mais pontos conforme o valor atual).
    /// </summary>
    public class Milestone
    {
        /// <summary>
        /// A null key means no key is needed, because HasKey treats null or empty as reached. That
        /// makes the first entry always current.
        /// </summary>
        public string GlobalKey;
        public string BossName;
        public int BaseCap;       // limite de nível base
        /// <summary>
        /// Four entries, one per tier 0–3. A 0 means that tier cannot be chosen yet.
        /// </summary>
        public int[] JobCapByTier; // limites da classe (índice = tronco)
    }

    public static class Progression
    {
        public const int MaxBaseLevel = 150;
        public const int StartingStatPoints = 48;  // pontos de status iniciais

        // Ordem dos chefes: Eikthyr → O Ancião → Massa Óssea → Moder → Yagluth → A Rainha → Fader.
        public static readonly Milestone[] Milestones =
        {
            new Milestone { GlobalKey = null,                BossName = "Início",        BaseCap = 20,  JobCapByTier = new[] { 10, 0,  0,  0 } },
            new Milestone { GlobalKey = "defeated_eikthyr",  BossName = "Eikthyr",       BaseCap = 35,  JobCapByTier = new[] { 10, 40, 0,  0 } },
            new Milestone { GlobalKey = "defeated_gdking",   BossName = "O Ancião",      BaseCap = 50,  JobCapByTier = new[] { 10, 50, 0,  0 } },
            new Milestone { GlobalKey = "defeated_bonemass", BossName = "Massa Óssea",   BaseCap = 65,  JobCapByTier = new[] { 10, 50, 40, 0 } },
            new Milestone { GlobalKey = "defeated_dragon",   BossName = "Moder",         BaseCap = 80,  JobCapByTier = new[] { 10, 50, 50, 0 } },
            new Milestone { GlobalKey = "defeated_goblinking", BossName = "Yagluth",     BaseCap = 99,  JobCapByTier = new[] { 10, 50, 50, 40 } },
            new Milestone { GlobalKey = "defeated_queen",    BossName = "A Rainha",      BaseCap = 120, JobCapByTier = new[] { 10, 50, 50, 55 } },
            new Milestone { GlobalKey = "defeated_fader",    BossName = "Fader",         BaseCap = MaxBaseLevel, JobCapByTier = new[] { 10, 50, 50, 70 } },
        };

        // Teto de nível de classe por tronco.
        public static readonly int[] MaxJobLevelByTier = { 10, 50, 50, 70 };
        // Teto de status por tronco.
        public static readonly int[] StatCapByTier = { 99, 99, 99, 120 };

        // Requisito para escolher cada troca de classe (nível de classe / nível base mínimos):
        // Aprendiz→1ª 10/1, →2ª 40/1, →3ª 45/90.
        public static readonly int[] ChangeMinJobLevel = { 0, 10, 40, 45 };
        /// <summary>
        /// Both arrays are indexed by the tier being entered. Entering tier 3 needs job level 45
        /// and base level 90.
        /// </summary>
        public static readonly int[] ChangeMinBaseLevel = { 0, 1, 1, 90 };

        public static bool HasKey(string key)
        {
            if (string.IsNullOrEmpty(key)) return true;
            // Without a ZoneSystem, every keyed milestone counts as not reached.
            return ZoneSystem.instance != null && ZoneSystem.instance.GetGlobalKey(key);
        }

        // Último marco alcançado; começa em Início e nunca retorna null.
        public static Milestone Current()
        {
            // Takes the last milestone in array order whose key is set, so a later boss killed out
            // of order still raises the caps.
            var cur = Milestones[0];
            foreach (var m in Milestones)
                if (HasKey(m.GlobalKey)) cur = m;
            return cur;
        }

        public static Milestone Next()
        {
            // Returns the first milestone whose key is missing, or null once every key is set. It
            // is never the first entry, since its null key counts as reached.
            foreach (var m in Milestones)
                if (!HasKey(m.GlobalKey)) return m;
            return null;
        }

        public static int BaseCap()
        {
            return Current().BaseCap;
        }

        public static int JobCap(int tier)
        {
            // Out-of-range tiers are clamped, so tier 5 reads tier 3's cap.
            return Current().JobCapByTier[Mathf.Clamp(tier, 0, 3)];
        }

        public static Milestone UnlockFor(int tier)
        {
            foreach (var m in Milestones)
                if (m.JobCapByTier[Mathf.Clamp(tier, 0, 3)] > 0) return m;
            return null;
        }

        // ---------- EXP ----------
        static double CumBase(int level)
        {
            // Cumulative curve: level 10 gives 0.08 × 10^3.3 ≈ 159.6.
            return 0.08 * Math.Pow(level, 3.3);
        }

        public static long BaseExpToNext(int level)
        {
            double v = (CumBase(level + 1) - CumBase(level)) * RoConfig.ExpCurveMultiplier.Value;
            // Going from level 10 to 11 costs about 218.6 − 159.6 ≈ 59 at multiplier 1. The floor
            // of 10 covers level 1, which rounds to 1, and any zero or negative multiplier.
            return Math.Max(10, (long)Math.Round(v));
        }

        // Coeficiente da curva de EXP de classe por tronco.
        static readonly double[] JobCoef = { 3.5, 3.0, 5.5, 16.0 };

        public static long JobExpToNext(int tier, int jobLevel)
        {
            double a = JobCoef[Mathf.Clamp(tier, 0, 3)];
            double v = a * (Math.Pow(jobLevel + 1, 2.5) - Math.Pow(jobLevel, 2.5)) * RoConfig.ExpCurveMultiplier.Value;
            // Tier 1 at job level 10 costs 3.0 × (401.3 − 316.2) ≈ 255 at multiplier 1, and the
            // result is never below 5.
            return Math.Max(5, (long)Math.Round(v));
        }

        // ---------- stats ----------
        public static int StatPointsForLevelUp(int newLevel)
        {
            // Integer division: levels 1–5 give 3, levels 6–10 give 4, and level 11 gives 5.
            return (newLevel - 1) / 5 + 3; // 3 pontos até o nível 5, +1 a cada 5 níveis
        }

        /// <summary>
        /// Worked costs: 1 costs 2, 11 costs 3 and 99 costs 11. Then 100 jumps to 16 and 105 to 20.
        /// </summary>
        public static int StatRaiseCost(int current)
        {
            // Valor 1–99: (i−1)/10+2; 100+: 4*((i−100)/5)+16.
            if (current < 100)
                return (current - 1) / 10 + 2;
            return 4 * ((current - 100) / 5) + 16;
        }
    }
}
