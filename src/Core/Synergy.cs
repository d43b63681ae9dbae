/*
 * Computes passive bonuses from nearby players' job families. A family is the tier-1 job found in
 * a job's lineage, and each nearby player's job is read from the "ro_job" string on their ZDO
 * within the support range. For adds each distinct ally family's bonus once. It adds the trio
 * bonus when the own family together with ally families makes three or more distinct families.
 */
using System.Collections.Generic;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    // Nearby allies from other root families give small passive bonuses;
    // three distinct families (own included) add the trio bonus.
    public static class Synergy
    {
        public static readonly string[] Families = { "Swordman", "Mage", "Archer", "Acolyte", "Merchant", "Thief" };
        // Trio: +5% EXP, +3% damage.
        public static readonly CardEffect[] TrioBonus = { new CardEffect(Fx.ExpPct, 5), new CardEffect(Fx.DamagePct, 3) };

        // Family of a job = its tier-1 ancestor in the lineage.
        public static string FamilyOf(string jobId)
        {
            // The first tier-1 job in lineage order is the family; null when the lineage has none.
            foreach (var id in SkillSystem.Lineage(jobId))
            {
                var j = Jobs.Get(id);
                if (j != null && j.Tier == 1) return j.Id;
            }
            return null;
        }
        public static string FamilyName(string family)
        {
            var j = Jobs.Get(family);
            return j != null ? j.Name : family;
        }
        public static CardEffect[] FamilyBonus(string family)
        {
            switch (family)
            {
                case "Swordman": return new[] { new CardEffect(Fx.DamageReductionPct, 4f) };
                case "Mage": return new[] { new CardEffect(Fx.SpRegenPct, 15f), new CardEffect(Fx.MagicPct, 3f) };
                case "Archer": return new[] { new CardEffect(Fx.AttackSpeedPct, 4f), new CardEffect(Fx.DrawSpeedPct, 4f) };
                case "Acolyte": return new[] { new CardEffect(Fx.MaxHpPct, 5f), new CardEffect(Fx.HpRegenPct, 15f) };
                case "Merchant": return new[] { new CardEffect(Fx.ZenyPct, 5f), new CardEffect(Fx.CarryWeight, 50f) };
                case "Thief": return new[] { new CardEffect(Fx.CritPct, 3f), new CardEffect(Fx.FleePct, 2f) };
                // An unknown family yields an empty array rather than null, so AddRange in For
                // stays valid.
                default: return new CardEffect[0];
            }
        }

        // Distinct families of allies around me (not me).
        public static List<string> NearbyFamilies(Player me, out bool trio)
        {
            var allyFamilies = new List<string>();
            var unique = new HashSet<string>(); // incl. own
            // The own family counts toward the trio only; an ally of the same family still adds
            // that family's bonus.
            string own = RoPlayer.Data != null ? FamilyOf(RoPlayer.Data.JobId) : null;
            if (own != null) unique.Add(own);
            var near = new List<Player>();
            Player.GetPlayersInRange(me.transform.position, RoConfig.SupportRange.Value, near);
            foreach (var p in near)
            {
                if (p == null || p == me || p.IsDead()) continue;
                var z = MonsterMods.Zdo(p);
                // Players with no published job, or whose job has no tier-1 ancestor, are ignored.
                string job = z != null ? z.GetString("ro_job", "") : "";
                string fam = job != "" ? FamilyOf(job) : null;
                if (fam == null) continue;
                unique.Add(fam);
                // Two allies of one family add its bonus once.
                if (!allyFamilies.Contains(fam)) allyFamilies.Add(fam);
            }
            // Own Mage with allies Thief and Mage gives {Mage, Thief}, two families and no trio,
            // yet both bonuses apply.
            trio = unique.Count >= 3; // three distinct families, own included
            return allyFamilies;
        }

        // Effects of the synergy around me.
        public static List<CardEffect> For(Player me)
        {
            var eff = new List<CardEffect>();
            bool trio;
            var fams = NearbyFamilies(me, out trio);
            foreach (var fam in fams) eff.AddRange(FamilyBonus(fam));
            if (trio) eff.AddRange(TrioBonus);
            return eff;
        }
    }
}
