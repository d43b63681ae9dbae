/*
 * Keeps the local player's Ragnarök-mode progression (levels, experience, zeny, attributes and
 * job) as a serialized string under the "ro_data" key of the player's custom data. The
 * deserialized RoData and the derived RoStats are cached in static fields. Data re-reads that
 * string whenever the local player reference changes or the cache has been cleared, and it also
 * drops the cached Stats. Each mutating method edits the cached RoData, calls Save to write it
 * back, calls Recalculate to rebuild stats, and then shows HUD messages or effects. Save writes to
 * the owner captured by the last Data read.
 */
using System;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Estado do personagem em Ragnarök mode, guardado em Player.m_customData.
    /// O Data é desserializado e mantido em cache (revalidado por referência do Player).
    /// </summary>
    public static class RoPlayer
    {
        /// <summary>
        /// The Player the cached data came from; Data compares it by reference, and Save writes to
        /// it.
        /// </summary>
        private static Player _owner;
        private static RoData _data;
        private static RoStats _stats;

        public static bool Ready => Player.m_localPlayer != null && Data != null;

        public static RoData Data
        {
            get
            {
                var p = Player.m_localPlayer;
                if (p == null) return null;
                // Reloads when another Player object becomes local or when Reload cleared the
                // cache; the old stats are dropped because they were derived from the previous
                // data.
                if (_owner != p || _data == null)
                {
                    _owner = p;
                    // If the key is missing, s stays null and is passed to Deserialize as is.
                    p.m_customData.TryGetValue("ro_data", out var s);
                    _data = RoData.Deserialize(s);
                    _stats = null;
                }
                return _data;
            }
        }

        public static RoStats Stats
        {
            get
            {
                if (Data == null) return null;
                // Stats are computed lazily on first access; reading Data first ensures _data and
                // _owner belong to the current player.
                if (_stats == null) _stats = RoStats.Compute(_data, _owner);
                return _stats;
            }
        }

        public static void Reload()
        {
            // Clearing the cache makes the Data getter re-read the stored string, so any in-memory
            // changes that were not saved are discarded.
            _data = null;
            _stats = null;
            var d = Data; // força releitura
            if (d != null) Recalculate();
        }

        public static void Recalculate()
        {
            // Unlike the lazy Stats getter, this rebuilds the stats immediately, after every
            // change to the data.
            if (Data == null) return;
            _stats = RoStats.Compute(_data, _owner);
        }

        public static void Save()
        {
            // Save does nothing until Data has been read at least once.
            if (_owner == null || _data == null) return;
            _owner.m_customData["ro_data"] = _data.Serialize();
        }

        public static void Wipe()
        {
            if (Data == null) return;
            // Replaces all progression with a fresh RoData and persists it at once.
            _data = new RoData();
            Save();
            Recalculate();
        }

        public static bool IsLocal(Character c) => c != null && c == Player.m_localPlayer;

        // ---- Experiência --------------------------------------------------

        public static void GainExp(long baseExp, long jobExp, bool silent = false)
        {
            var d = Data;
            if (d == null) return;
            // Both amounts are scaled and then truncated; for example, 100 with ExpMult 1.5 and
            // ExpRate 2 becomes 300.
            float rate = Stats.ExpMult * RoConfig.ExpRate.Value;
            baseExp = (long)(baseExp * rate);
            jobExp = (long)(jobExp * rate);

            int capB = Progression.BaseCap();
            int capJ = Progression.JobCap(d.Job.Tier);
            int lvlB0 = d.BaseLevel, lvlJ0 = d.JobLevel;

            d.BaseExp += baseExp;
            // The leftover experience carries across several levels. If the threshold is 10 at
            // level 1 and 20 at level 2, gaining 35 yields level 3 with 5 left over. Stat points
            // use the newly reached level.
            while (d.BaseLevel < capB && d.BaseExp >= Progression.BaseExpToNext(d.BaseLevel))
            {
                d.BaseExp -= Progression.BaseExpToNext(d.BaseLevel);
                d.BaseLevel++;
                d.StatPoints += Progression.StatPointsForLevelUp(d.BaseLevel);
            }
            // At the cap, experience is clamped to one below the threshold, so the bar stays just
            // short of full.
            if (d.BaseLevel >= capB)
                d.BaseExp = System.Math.Min(d.BaseExp, Progression.BaseExpToNext(d.BaseLevel) - 1);

            d.JobExp += jobExp;
            // Each job level gained grants one tier point through SkillSystem.
            while (d.JobLevel < capJ && d.JobExp >= Progression.JobExpToNext(d.Job.Tier, d.JobLevel))
            {
                d.JobExp -= Progression.JobExpToNext(d.Job.Tier, d.JobLevel);
                d.JobLevel++;
                SkillSystem.AddTierPoint(d);
            }
            if (d.JobLevel >= capJ)
                d.JobExp = System.Math.Min(d.JobExp, Progression.JobExpToNext(d.Job.Tier, d.JobLevel) - 1);

            // The message reports the scaled amounts, not the amounts passed in.
            if (!silent && (baseExp > 0 || jobExp > 0))
                Notify($"<color=#ffe680>+{baseExp} EXP</color>  <color=#a0d0ff>+{jobExp} EXP de classe</color>");

            if (d.BaseLevel > lvlB0)
            {
                Center($"<color=yellow>Nível de base {d.BaseLevel}!</color>");
                LevelUpEffect();
                Celebrate($"{Player.m_localPlayer.GetPlayerName()} chegou ao nível de base {d.BaseLevel}!", 1);
            }
            if (d.JobLevel > lvlJ0)
            {
                Center($"<color=#80c0ff>Nível de classe {d.JobLevel}!</color>");
                // Avoids playing the effect twice when both base and job levels rose in the same
                // gain.
                if (d.BaseLevel == lvlB0) LevelUpEffect();
            }

            // Save and Recalculate run even when nothing leveled.
            Save();
            Recalculate();
        }

        public static float BaseExpPercent()
        {
            var d = Data;
            // Returns the progress within the current level as a fraction clamped to 0..1, or 0
            // with no data.
            return d == null ? 0 : Mathf.Clamp01((float)d.BaseExp / Progression.BaseExpToNext(d.BaseLevel));
        }

        public static float JobExpPercent()
        {
            var d = Data;
            return d == null ? 0 : Mathf.Clamp01((float)d.JobExp / Progression.JobExpToNext(d.Job.Tier, d.JobLevel));
        }

        // ---- Zeny ---------------------------------------------------------

        public static void AddZeny(long amount, bool silent = false)
        {
            var d = Data;
            if (d == null || amount == 0) return;
            // The balance is floored at zero, so a deduction larger than the balance leaves 0
            // instead of failing; TrySpendZeny is the call that requires enough funds.
            d.Zeny = System.Math.Max(0, d.Zeny + amount);
            if (!silent) Notify(amount > 0 ? $"<color=#ffd700>+{amount:N0} z</color>" : $"<color=#ff9060>{amount:N0} z</color>");
            Save();
        }

        public static bool TrySpendZeny(long amount)
        {
            var d = Data;
            // This is all-or-nothing: the balance is untouched and nothing is saved when funds are
            // short.
            if (d == null || d.Zeny < amount) return false;
            d.Zeny -= amount;
            Save();
            return true;
        }

        // ---- Atributos ----------------------------------------------------

        public static int StatCap() => Progression.StatCapByTier[Data.Job.Tier];

        public static bool CanRaise(int stat)
        {
            var d = Data;
            if (d == null) return false;
            int v = d.Stats[stat];
            // The raise cost depends on the attribute's current value v, and the tier cap blocks
            // raising beyond it.
            return v < StatCap() && d.StatPoints >= Progression.StatRaiseCost(v);
        }

        public static bool RaiseStat(int stat)
        {
            if (!CanRaise(stat)) return false;
            var d = Data;
            d.StatPoints -= Progression.StatRaiseCost(d.Stats[stat]);
            d.Stats[stat]++;
            Save();
            Recalculate();
            return true;
        }

        /// <summary>Pontos de status totais acumulados até o nível informado (base 48 + pontos de cada nível).</summary>
        public static int TotalStatPointsForLevel(int level)
        {
            // Level 3 gives StartingStatPoints plus the points for levels 2 and 3; levels 1 and
            // below give only the starting points. This mirrors the per-level grants in GainExp.
            int total = Progression.StartingStatPoints;
            for (int l = 2; l <= level; l++) total += Progression.StatPointsForLevelUp(l);
            return total;
        }

        /// <summary>Custo de redefinir atributos: 500 × nível de base.</summary>
        public static long StatResetCost() => 500L * Data.BaseLevel;

        /// <summary>Redefine todos os atributos a 1 e devolve os pontos acumulados (cobra zeny se <paramref name="free"/> == false).</summary>
        public static void ResetStats(bool free)
        {
            var d = Data;
            if (d == null) return;
            // A paid reset goes through TrySpendZeny, which saves; with too little zeny, the
            // method returns with nothing reset.
            if (!free && !TrySpendZeny(StatResetCost())) return;
            // Indexes 0 through 5 are the six attributes.
            for (int i = 0; i < 6; i++) d.Stats[i] = 1;
            // The refund is rebuilt from the base level rather than from the costs spent, so it
            // replaces any unspent points as well.
            d.StatPoints = TotalStatPointsForLevel(d.BaseLevel);
            Save();
            Recalculate();
            Center("Atributos redefinidos.");
        }

        // ---- Troca de classe ---------------------------------------------

        /// <summary>Retorna null se pode trocar; senão o motivo legível.</summary>
        public static string CanChangeTo(JobDef target)
        {
            var d = Data;
            if (d == null) return "Sem personagem.";
            // The checks run in order, and the first failing reason is returned; the target must
            // list the current job among its parents.
            if (Array.IndexOf(target.Parents, d.JobId) < 0) return "Não evolui da sua classe atual.";
            // A job cap of zero or less marks the tier as still locked.
            if (Progression.JobCap(target.Tier) <= 0)
            {
                var m = Progression.UnlockFor(target.Tier);
                return "Derrote " + (m != null ? m.BossName : "o próximo chefe") + " para liberar.";
            }
            int minJ = Progression.ChangeMinJobLevel[target.Tier];
            if (d.JobLevel < minJ) return $"Requer nível de classe {minJ}.";
            // Novices have an additional requirement on the BasicSkill level.
            if (d.JobId == "Novice" && SkillSystem.Level("BasicSkill") < 9)
                return "Requer Habilidades Básicas nv. 9 (aba Habilidades).";
            int minB = Progression.ChangeMinBaseLevel[target.Tier];
            if (d.BaseLevel < minB) return $"Requer nível de base {minB}.";
            if (!Journal.JobQuestDone(target.Id)) return "Conclua a missão de classe.";
            return null;
        }

        public static bool ChangeJob(JobDef target, bool force = false)
        {
            var d = Data;
            if (d == null) return false;
            // force skips every CanChangeTo requirement.
            if (!force && CanChangeTo(target) != null) return false;
            d.JobId = target.Id;
            // The job quest, job level and job experience restart; base level and attributes are
            // kept.
            d.JobQuest = "";
            d.JobLevel = 1;
            d.JobExp = 0;
            Save();
            Recalculate();
            Center($"<color=#ffcc00>Você agora é {target.Name}!</color>");
            LevelUpEffect();
            Celebrate($"{Player.m_localPlayer.GetPlayerName()} agora é {target.Name}!", 3);
            // A failure in the class gift is only logged and does not undo the job change.
            try { ClassProgress.OnJobChange(target); } catch (Exception e) { Plugin.Log.LogWarning("Presente de classe: " + e.Message); }
            Recalculate(); // o presente pode ter mudado módulos/atributos
            return true;
        }

        // ---- utilitários de apresentação ----------------------------------

        public static void Notify(string msg)
        {
            // Skipped silently when the HUD does not exist.
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, msg);
        }

        public static void Center(string msg)
        {
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.Center, msg);
        }

        /// <summary>Efeito forte de nível: mensagem no mundo + rajadas de partículas ao redor do jogador.</summary>
        private static void Celebrate(string text, int bursts)
        {
            var p = Player.m_localPlayer;
            if (p == null) return;
            WorldEvents.Message(p.transform.position, 60f, $"<color=#ffd780>{text}</color>");
            // The coroutine runs on the plugin instance.
            Plugin.Instance.StartCoroutine(Bursts(bursts));
        }

        private static System.Collections.IEnumerator Bursts(int n)
        {
            for (int i = 0; i < n; i++)
            {
                var p = Player.m_localPlayer;
                if (p == null) break;
                // Each burst is 0.6 higher than the last, starting 1 unit up; three bursts appear
                // at 1, 1.6 and 2.2, spaced 0.35 s apart.
                WorldEvents.Fx(WorldEvents.FxHoly, p.transform.position + Vector3.up * (1f + i * 0.6f));
                yield return new WaitForSeconds(0.35f);
            }
        }

        /// <summary>Efeito do levelup nativo (se houver no objeto de efeitos do jogador).</summary>
        private static void LevelUpEffect()
        {
            var p = Player.m_localPlayer;
            // Plays only if the player has skill level-up effects set.
            if (p != null && p.m_skillLevelupEffects != null)
                p.m_skillLevelupEffects.Create(p.GetHeadPoint(), p.transform.rotation, p.transform, 1f);
        }
    }
}
