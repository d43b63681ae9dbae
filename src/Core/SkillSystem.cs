/*
 * Tracks the local character's skills: levels, skill-point pools per job tier, the two-page
 * hotbar, casting and cooldowns, buffs, automatic buff and heal casting, and timed marks and
 * bonuses on monsters and the next hit. Learning goes through Level, Spent and Pools, and CanLearn
 * simulates a spend with Feasible before Learn commits it. Every activation passes through Use,
 * whether it comes from UseSlot, TickCast, TickAutoBuffs or TickAutoHeal, so the cast, SP,
 * cooldown and global-cooldown rules apply the same way to manual and automatic casts. All timers
 * are absolute Time.time deadlines held in static fields and dictionaries, and an entry counts as
 * active only while its deadline is in the future. Buff and mark RPCs are registered by a Harmony
 * postfix on Game.Start and must exist before SendBuff or BroadcastMarkKind reach other peers.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Content;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    public static class SkillSystem
    {
        /// <summary>
        /// The Hotbar array is indexed as PageOffset + slot, so with 8 slots and 2 pages the
        /// indices run from 0 to 15; for example, page 1, slot 3 is index 11.
        /// </summary>
        public const int HotbarSize = 8;
        public const int HotbarPages = 2;
        public static int Page;
        public static int PageOffset => Page * HotbarSize;

        public static void NextPage()
        {
            // Wraps the page 0 → 1 → 0; the notice shows the page 1-based.
            Page = (Page + 1) % HotbarPages;
            RoPlayer.Notify($"Barra de habilidades: página {Page + 1}/{HotbarPages}");
        }

        /// <summary>
        /// Skill id → Time.time at which its cooldown ends.
        /// </summary>
        static readonly Dictionary<string, float> Cooldowns = new();
        /// <summary>
        /// Buff id → (level, Time.time at which it expires); expired entries stay in the dictionary
        /// until replaced or ended, but read as inactive.
        /// </summary>
        static readonly Dictionary<string, KeyValuePair<int, float>> Buffs = new();
        /// <summary>
        /// Shared 0.4 s lockout set after every successful Use, blocking all skills.
        /// </summary>
        static float _globalCooldown;

        // ---- pontos: cada tier gasta o pool da classe da linhagem dele ----------
        public static int Level(string id)
        {
            // An explicitly learned positive level wins; otherwise an innate skill counts as level
            // 1 without being stored, which is why Spent discounts one level for innate skills.
            var d = RoPlayer.Data;
            if (d == null) return 0;
            if (d.Skills.TryGetValue(id, out var lv) && lv > 0) return lv;
            var sd = SkillDefs.Get(id);
            return sd != null && sd.Innate ? 1 : 0;
        }

        /// <summary>Linhagem inteira (classe atual até o Aprendiz), cada id uma vez.</summary>
        public static List<string> Lineage(string jobId)
        {
            // Walks only the first parent of each job, current job first, so a chain C → B → A
            // yields [C, B, A]; it stops at 6 entries or when a parent already listed would close
            // a loop.
            var l = new List<string>();
            var j = Jobs.Get(jobId);
            int guard = 0;
            while (j != null && guard++ < 6)
            {
                l.Add(j.Id);
                j = j.Parents.Length > 0 ? Jobs.Get(j.Parents[0]) : null;
                if (j != null && l.Contains(j.Id)) break;
            }
            return l;
        }

        public static List<SkillDef> AvailableSkills()
        {
            var lin = Lineage(RoPlayer.Data.JobId);
            lin.Reverse(); // raiz → especializada, para listar na ordem natural
            var list = new List<SkillDef>();
            // Skills come grouped by job in lineage order, keeping the order of SkillDefs.All
            // within each job.
            foreach (var id in lin)
                foreach (var s in SkillDefs.All)
                    if (s.Job == id) list.Add(s);
            return list;
        }

        /// <summary>
        /// Returns null when the skill can be learned, otherwise the message for the first failed
        /// check: character, lineage, max level, point pools, then prerequisites.
        /// </summary>
        public static string CanLearn(SkillDef def)
        {
            var d = RoPlayer.Data;
            if (d == null) return "Sem personagem.";
            if (!Lineage(d.JobId).Contains(def.Job)) return "Habilidade de outra classe.";
            int cur = Level(def.Id);
            if (cur >= def.MaxLevel) return "Nível máximo.";
            if (def.Innate && cur >= 1 && def.MaxLevel == 1) return "Já conhecida.";

            // simula gastar um ponto no tier da habilidade
            var spent = Spent();
            int tier = Jobs.Get(def.Job).Tier;
            spent[tier]++;
            // FreePoints sums every tier, so it can be positive while no tier that can pay for
            // this skill has points left; the message tells those two cases apart.
            if (!Feasible(spent, Pools()))
                return FreePoints() > 0
                    ? "Os pontos livres são de uma classe anterior e não podem ser usados em habilidades de " + TierName(tier) + "."
                    : "Sem pontos de habilidade.";

            foreach (var p in def.Prereq)
            {
                // Each prerequisite is written as id:level, e.g. "X:3" requires skill X at level 3
                // or more, read through Level so innate skills count as 1.
                var parts = p.Split(':');
                int need = int.Parse(parts[1]);
                if (Level(parts[0]) < need)
                {
                    var req = SkillDefs.Get(parts[0]);
                    return $"Requer {req?.Name ?? parts[0]} nv. {need}.";
                }
            }
            return null;
        }

        public static bool Learn(SkillDef def)
        {
            // All validation lives in CanLearn. The new level builds on Level, so an unstored
            // innate skill goes from 1 to 2 stored. SkillPoints is then refreshed from the pools
            // before save and recalculation.
            if (CanLearn(def) != null) return false;
            var d = RoPlayer.Data;
            d.Skills[def.Id] = Level(def.Id) + 1;
            d.SkillPoints = FreePoints();
            RoPlayer.Save();
            RoPlayer.Recalculate();
            return true;
        }

        public static void ResetSkills()
        {
            var d = RoPlayer.Data;
            // While TierPoints is still null, Pools derives it from free plus spent points;
            // clearing Skills first would drop the spent part from that total.
            Pools(); // fixa o pool atual antes de zerar os gastos
            d.Skills.Clear();
            // Clears the slots on both pages, since every bound skill is now unlearned.
            for (int i = 0; i < d.Hotbar.Length; i++) d.Hotbar[i] = null;
            d.SkillPoints = FreePoints();
            RoPlayer.Save();
            RoPlayer.Recalculate();
        }

        /// <summary>
        /// Any tier of 3 or above is named as third class.
        /// </summary>
        public static string TierName(int tier) => tier switch
        {
            0 => "Aprendiz", 1 => "1ª classe", 2 => "2ª classe", _ => "3ª classe",
        };

        /// <summary>Pontos de habilidade ganhos em cada tier. É a PRIMEIRA coisa que se
        /// computa: tudo derivado disso depende apenas da linhagem.</summary>
        public static int[] Pools()
        {
            // Derives the pools lazily, once, when TierPoints is absent, and then saves them. The
            // total (free plus spent) fills the current tier with JobLevel - 1 first, then each
            // ancestor up to its tier's maximum job level minus one, and any excess returns to the
            // current tier. Example: total 20, JobLevel 10 on tier 1, tier-0 maximum 10 gives tier
            // 1 = 9, tier 0 = min(11, 9) = 9, and the leftover 2 makes tier 1 = 11.
            var d = RoPlayer.Data;
            if (d.TierPoints == null)
            {
                int[] sp = Spent();
                int total = d.SkillPoints + sp[0] + sp[1] + sp[2] + sp[3];
                var pools = new int[4];
                var lin = Lineage(d.JobId);
                int ownTier = d.Job.Tier;
                int own = Math.Min(d.JobLevel - 1, total);
                pools[ownTier] = own;
                int rest = total - own;
                // Index 0 is the current job, already filled above, so only ancestors are visited.
                for (int i = 1; i < lin.Count && rest > 0; i++)
                {
                    int t = Jobs.Get(lin[i]).Tier;
                    int c = Math.Min(rest, Progression.MaxJobLevelByTier[t] - 1);
                    pools[t] += c;
                    rest -= c;
                }
                pools[ownTier] += rest; // excedente vai para o tier da classe atual
                d.TierPoints = pools;
                RoPlayer.Save();
            }
            return d.TierPoints;
        }

        /// <summary>
        /// Points spent per tier, where an innate skill's first level is free; for example, an
        /// innate skill at level 3 counts 2 points in its job's tier.
        /// </summary>
        public static int[] Spent()
        {
            var spent = new int[4];
            var d = RoPlayer.Data;
            foreach (var kv in d.Skills)
            {
                var sd = SkillDefs.Get(kv.Key);
                if (sd == null || kv.Value <= 0) continue;
                int n = kv.Value;
                if (sd.Innate) n--;
                if (n <= 0) continue;
                spent[Jobs.Get(sd.Job).Tier] += n;
            }
            return spent;
        }

        /// <summary>
        /// Compares cumulative sums from the highest tier down, so points from a higher tier may
        /// pay for lower-tier skills but never the reverse. Example: pools [5,0,0,0] with spent
        /// [0,1,0,0] fails at tier 1 (1 &gt; 0), while pools [0,5,0,0] with spent [1,0,0,0] passes.
        /// </summary>
        static bool Feasible(int[] spent, int[] pools)
        {
            long s = 0, p = 0;
            for (int t = 3; t >= 0; t--)
            {
                s += spent[t];
                p += pools[t];
                if (s > p) return false;
            }
            return true;
        }

        /// <summary>Total de pontos ainda não gastos, somando todos os tiers.</summary>
        public static int FreePoints()
        {
            // Plain sum of pools minus spent over all tiers, clamped at 0; it ignores which tier
            // may pay for what, which Feasible checks separately.
            var pools = Pools();
            var spent = Spent();
            int points = 0;
            for (int t = 0; t < 4; t++) points += pools[t] - spent[t];
            return Math.Max(0, points);
        }

        /// <summary>Recebeu um ponto de habilidade: entra no tier da sua classe.</summary>
        public static void AddTierPoint(RoData d)
        {
            // Makes sure TierPoints exists, deriving it if needed, before the increment; this
            // method does not save.
            Pools();
            d.TierPoints[d.Job.Tier]++;
            d.SkillPoints = FreePoints();
        }

        /// <summary>
        /// Overwrites the pools as if every ancestor had reached its tier's maximum job level,
        /// ignoring the previous SkillPoints; the caller is responsible for saving.
        /// </summary>
        public static void SetTierPointsAsIfMaxed()
        {
            var d = RoPlayer.Data;
            var pools = new int[4];
            var lin = Lineage(d.JobId);
            pools[d.Job.Tier] = d.JobLevel - 1;
            for (int i = 1; i < lin.Count; i++)
            {
                int t = Jobs.Get(lin[i]).Tier;
                pools[t] = Progression.MaxJobLevelByTier[t] - 1;
            }
            d.TierPoints = pools;
            d.SkillPoints = FreePoints();
        }

        // ---- hotbar -------------------------------------------------------
        public static void Bind(int slot, string skillId)
        {
            // Only slots 0–7 of the current page are valid, and any copy of the same id elsewhere
            // on that page is cleared first, so a skill appears at most once per page.
            var d = RoPlayer.Data;
            if (d == null || slot < 0 || slot >= HotbarSize) return;
            for (int i = 0; i < HotbarSize; i++)
                if (d.Hotbar[PageOffset + i] == skillId) d.Hotbar[PageOffset + i] = null;
            d.Hotbar[PageOffset + slot] = skillId;
            RoPlayer.Save();
        }

        // ---- uso ----------------------------------------------------------
        public static int SpCost(SkillDef def, int level)
        {
            // Example: base cost 20, config multiplier 1.0 and stat multiplier 0.85 give
            // RoundToInt(17) = 17; negative results become 0.
            float mul = RoConfig.SkillSpCostMultiplier.Value;
            if (RoPlayer.Stats != null) mul *= RoPlayer.Stats.SpCostMult;
            return Mathf.Max(0, Mathf.RoundToInt(def.SpCost(level) * mul));
        }

        public const string BuffRpc = "RO_Buff";

        public static float CooldownLeft(string id)
        {
            return Cooldowns.TryGetValue(id, out float until)
                ? Mathf.Max(0, until - Time.time) : 0f;
        }

        public static float CooldownTotal(SkillDef def)
        {
            // Unlearned skills report their level-1 cooldown so the UI still has a value to show.
            int lv = Mathf.Max(1, Level(def.Id));
            return def.Cooldown(lv);
        }

        public static void UseSlot(int slot)
        {
            var d = RoPlayer.Data;
            if (d == null || slot < 0 || slot >= HotbarSize) return;
            // Reads the slot on the current page only.
            var def = SkillDefs.Get(d.Hotbar[PageOffset + slot]);
            if (def != null) Use(def);
        }

        /// <summary>
        /// True only while TickCast finishes a cast, so that Use neither refuses because of the
        /// pending cast nor starts a new one.
        /// </summary>
        static bool _castBypass;

        /// <summary>Tempo de conjuração: 1,2s reduzido pela DES (mínimo de 30%).</summary>
        public static float CastTime()
        {
            // Example: DEX 60 gives 1.2 × (1 - 0.4) = 0.72 s; from DEX 105 upward the 0.3 floor
            // applies, giving 0.36 s.
            float dex = RoPlayer.Stats != null ? RoPlayer.Stats.Dex : 0;
            return 1.2f * Mathf.Max(0.3f, 1f - (dex / 150f));
        }

        /// <summary>
        /// Spell being cast, with the times the cast started and is due to finish; Casting is null
        /// when nothing is being cast.
        /// </summary>
        public static SkillDef Casting;
        public static float CastStart, CastEnd;
        /// <summary>
        /// Total delay added to the current cast, reset when a cast starts.
        /// </summary>
        static float _castExtra;

        public static void DelayCast()
        {
            // Each call adds 0.3 s while under 1 s of extra time, so at most four delays are
            // allowed, 1.2 s in total.
            if (Casting == null || _castExtra >= 1f) return;
            CastEnd += 0.3f;
            _castExtra += 0.3f;
        }

        /// <summary>Tick do feitiço em conjuração (chamado pela barra).</summary>
        public static void TickCast()
        {
            if (Casting == null) return;
            var me = Player.m_localPlayer;
            // Death or a missing local player cancels the cast without charging SP or cooldown.
            if (me == null || me.IsDead()) { Casting = null; return; }
            if (Time.time < CastEnd) return;
            var def = Casting;
            // Casting is cleared before Use runs, and the bypass is reset in finally so that an
            // exception from Use cannot leave it set.
            Casting = null;
            _castBypass = true;
            try { Use(def); } finally { _castBypass = false; }
        }

        public static bool Use(SkillDef def)
        {
            var me = Player.m_localPlayer;
            // Checks run in order: player alive, learned level, no other cast pending, global and
            // skill cooldowns, enough SP. Only then does the skill either start a gem cast or run
            // its effect.
            if (me == null || me.IsDead() || !def.IsActive || def.Use == null) return false;

            int lv = Level(def.Id);
            if (lv <= 0)
            {
                RoPlayer.Center($"Você ainda não aprendeu {def.Name}.");
                return false;
            }
            if (Casting != null && !_castBypass) return false; // já conjurando outra
            if (Time.time < _globalCooldown || CooldownLeft(def.Id) > 0f) return false;

            int sp = SpCost(def, lv);
            if (sp > 0 && !me.HaveEitr(sp))
            {
                RoPlayer.Center("<color=#80a0ff>SP insuficiente</color>");
                return false;
            }

            // cast time das magias de gema
            if (!_castBypass && GemSkills.Contains(def.Id) && RoConfig.CastTimes.Value)
            {
                // A gem spell only schedules its cast here and still returns true; SP, cooldown
                // and effects are charged when TickCast calls back into Use with the bypass set.
                Casting = def;
                CastStart = Time.time;
                CastEnd = Time.time + CastTime();
                _castExtra = 0f;
                return true;
            }

            bool ok;
            // A false result or an exception means nothing is charged and no cooldown starts.
            try { ok = def.Use(lv); }
            catch (Exception e)
            {
                Plugin.Log.LogWarning($"Erro na habilidade {def.Id}: {e}");
                ok = false;
            }
            if (!ok) return false;

            // SP is deducted only after the effect succeeds, although availability was checked
            // before it.
            if (sp > 0) me.UseEitr(sp);

            string fam = Synergy.FamilyOf(def.Job);
            // Any Archer-family skill from a job other than Archer opens a 4 s music boost window.
            if (fam == "Archer" && def.Job != "Archer") MusicBoostUntil = Time.time + 4f;

            // Bardo/Musa: músicas (buffs fora de Archer/Hunter/Ranger) contam no diário
            if (fam == "Archer" && def.Job != "Archer" && def.Job != "Hunter" && def.Job != "Ranger" && def.Kind == SkillKind.Buff)
                Journal.Add("song", 1);

            // registra a última habilidade usada
            LastSkillId = def.Id;
            // Recorded only for successful uses, together with LastSkillId.
            LastSkillTime = Time.time;
            SkillFx.OnUse(def);

            // Gema Azul: +25% na próxima habilidade de gema, 4s por gema
            if (GemSkills.Contains(def.Id) && WorldDrops.Remove(me, "RO_BlueGem", 1))
            {
                // The blue gem is consumed by this cast, but the boost window applies to gem
                // spells used during the next 4 s.
                GemBoostUntil = Time.time + 4f;
                RoPlayer.Notify("<color=#80b0ff>Gema Azul: " + def.Name + " +25%</color>");
            }

            // Example: a 5 s cooldown with CooldownMult 0.8 locks the skill for 4 s.
            float cdMul = RoPlayer.Stats != null ? RoPlayer.Stats.CooldownMult : 1f;
            Cooldowns[def.Id] = Time.time + def.Cooldown(lv) * cdMul;
            _globalCooldown = Time.time + 0.4f;
            return true;
        }

        // ---- buffs --------------------------------------------------------
        public static int BuffLevel(string id)
        {
            // Returns 0 once the buff's deadline has passed, even though the entry is still
            // stored.
            return Buffs.TryGetValue(id, out var b) && b.Value > Time.time ? b.Key : 0;
        }

        public static float BuffRemaining(string id)
        {
            return Buffs.TryGetValue(id, out var b) ? Mathf.Max(0f, b.Value - Time.time) : 0f;
        }

        // ---- auto buffs ---------------------------------------------------
        public static bool IsAuto(string id)
        {
            var d = RoPlayer.Data;
            return d != null && d.AutoBuffs.Contains(id);
        }

        public static void ToggleAuto(string id)
        {
            var d = RoPlayer.Data;
            if (d == null) return;
            // Remove reports whether the id was present, so one call toggles either way.
            if (!d.AutoBuffs.Remove(id)) d.AutoBuffs.Add(id);
            RoPlayer.Save();
        }

        static float _nextAutoCheck;

        /// <summary>Reaplica buffs marcados quando estão acabando, se couber no SP.</summary>
        public static void TickAutoBuffs()
        {
            var d = RoPlayer.Data;
            var me = Player.m_localPlayer;
            // The throttle is set only after a successful cast, so failed attempts are retried on
            // the next tick.
            if (d == null || me == null || d.AutoBuffs.Count == 0 || Time.time < _nextAutoCheck) return;
            // Automatic casting waits while the player is attacking, building, teleporting or has
            // a menu open.
            if (me.IsDead() || me.InPlaceMode() || me.InAttack() || me.IsTeleporting()
                || InventoryGui.IsVisible() || StoreGui.IsVisible() || Menu.IsVisible()) return;

            // Tries the marked buffs in stored order, refreshing one that has 2 s or less left,
            // casts at most one per tick, then waits 1.5 s.
            foreach (var id in d.AutoBuffs)
            {
                var def = SkillDefs.Get(id);
                if (def == null || def.Kind != SkillKind.Buff) continue;
                if (Level(id) <= 0 || BuffRemaining(id) > 2f || CooldownLeft(id) > 0f) continue;
                if (me.GetEitr() < SpCost(def, Level(id))) continue;
                if (Use(def)) { _nextAutoCheck = Time.time + 1.5f; break; }
            }
        }

        // ---- auto heal (heal, potions e First Aid) ------------------------
        public static bool IsAutoHeal(string id)
        {
            var d = RoPlayer.Data;
            return d != null && d.AutoHeals.Contains(id);
        }

        public static void ToggleAutoHeal(string id)
        {
            var d = RoPlayer.Data;
            if (d == null) return;
            if (!d.AutoHeals.Remove(id)) d.AutoHeals.Add(id);
            RoPlayer.Save();
        }

        public static void ChangeAutoHealThreshold(int delta)
        {
            var d = RoPlayer.Data;
            if (d == null) return;
            // Threshold is a health percentage kept between 10 and 95; for example, 90 + 10 gives
            // 95.
            d.AutoHealThreshold = Mathf.Clamp(d.AutoHealThreshold + delta, 10, 95);
            RoPlayer.Save();
        }

        public static void ToggleAutoHealAllies()
        {
            var d = RoPlayer.Data;
            if (d == null) return;
            d.AutoHealAllies = !d.AutoHealAllies;
            RoPlayer.Save();
        }

        /// <summary>
        /// Priority order for automatic healing; an entry is tried only if the player also marked
        /// it in AutoHeals.
        /// </summary>
        static readonly string[] HealOrder = { "Epiclesis", "Heal", "AidPotion", "FirstAid" };
        static float _nextAutoHeal;

        public static void TickAutoHeal()
        {
            var d = RoPlayer.Data;
            var me = Player.m_localPlayer;
            if (d == null || me == null || d.AutoHeals.Count == 0 || Time.time < _nextAutoHeal) return;
            if (me.IsDead() || me.InPlaceMode() || me.InAttack() || me.IsTeleporting()
                || InventoryGui.IsVisible() || StoreGui.IsVisible() || Menu.IsVisible()) return;

            // Example: a threshold of 40 means below 0.4 of max health.
            float threshold = d.AutoHealThreshold / 100f;
            bool lowSelf = me.GetHealthPercentage() < threshold;
            bool allyLow = false;
            if (d.AutoHealAllies)
            {
                // Looks for any living ally within heal range who is below the threshold, stopping
                // at the first one found.
                float range = ClassProgress.HealRange();
                foreach (var p in Player.GetAllPlayers())
                {
                    if (p == null || p == me || p.IsDead()) continue;
                    if (Vector3.Distance(p.transform.position, me.transform.position) > range) continue;
                    if (p.GetHealthPercentage() < threshold) { allyLow = true; break; }
                }
            }
            if (!lowSelf && !allyLow) return;

            foreach (var id in HealOrder)
            {
                if (!d.AutoHeals.Contains(id)) continue;
                var def = SkillDefs.Get(id);
                if (def == null || Level(id) <= 0) continue;
                // A self-only heal is skipped when only an ally needs healing.
                if (def.SelfOnly && !lowSelf) continue;
                if (CooldownLeft(id) > 0f) continue;
                if (me.GetEitr() < SpCost(def, Level(id))) continue;
                // One heal per tick, then a 0.8 s pause before the next check.
                if (Use(def)) { _nextAutoHeal = Time.time + 0.8f; break; }
            }
        }

        public static void ApplyBuff(string id, int level)
        {
            // A duration of -1 means the skill's own BuffDuration for that level, scaled by
            // SongMult for songs.
            ApplyBuff(id, level, -1f);
        }

        public static void ApplyBuff(string id, int level, float durationOverride)
        {
            var def = SkillDefs.Get(id);
            if (def == null || Player.m_localPlayer == null) return;

            // Detoxify only removes the Poison status effect and records no buff.
            if (id == "Detoxify")
            {
                Player.m_localPlayer.GetSEMan().RemoveStatusEffect(StringExtensionMethods.GetStableHashCode("Poison"), false);
                RoPlayer.Center("Veneno removido.");
                return;
            }

            // An explicit override is used as given; the song multiplier applies only to the
            // computed duration.
            float duration = durationOverride > 0f ? durationOverride : def.BuffDuration(level);
            if (durationOverride <= 0f && SongAura.IsSong(def) && RoPlayer.Stats != null)
                duration *= RoPlayer.Stats.SongMult;

            // Feasts are mutually exclusive: applying one ends any other feast still active.
            if (id.StartsWith("RO_Feast"))
                foreach (var other in Content.RoItems.Feasts)
                    if (other != id && BuffLevel(other) > 0) EndBuff(other);

            // An equal or higher level replaces the entry and restarts its duration.
            int cur = BuffLevel(id);
            if (cur > level) return; // não substituir por um mais fraco
            Buffs[id] = new KeyValuePair<int, float>(level, Time.time + duration);
            // Example: level 5 gives a shield of 0.20 × max HP, so 20 points on 100 HP.
            if (id == "Kyrie") KyriePool = Player.m_localPlayer.GetMaxHealth() * (0.10f + 0.02f * level);
            Content.SkillStatusEffects.Show(id, duration);
            RoPlayer.Recalculate();
        }

        public static void RegisterRpc()
        {
            // The handler runs on the receiving client for its own character. Songs from other
            // senders last only SongAura.AllySeconds, while the player's own songs use the normal
            // duration.
            ZRoutedRpc.instance.Register<string, int>(BuffRpc, (long sender, string id, int level) =>
            {
                var sDef = SkillDefs.Get(id);
                // músicas dos OUTROS jogadores: duração curta aqui — quem toca as renova
                if (sender != ZDOMan.GetSessionID() && SongAura.IsSong(sDef)) { ApplyBuff(id, level, SongAura.AllySeconds); return; }
                ApplyBuff(id, level);
            });
            ZRoutedRpc.instance.Register<ZDOID, string, float>(MarkKindRpc, OnMarkKind);
        }

        public static void SendBuff(Player target, string id, int level)
        {
            // The local player is buffed directly; any other player gets the RPC routed to the
            // owner of their character.
            if (target == Player.m_localPlayer)
                ApplyBuff(id, level);
            else
                // outro jogador: RPC roteado para o dono do personagem
                ZRoutedRpc.instance.InvokeRoutedRPC(target.GetOwner(), BuffRpc, id, level);
        }

        // ---- provocar / marcar / roubar ------------------------------------
        static readonly Dictionary<int, KeyValuePair<float, float>> Marked = new(); // instância → (bônus, até)
        /// <summary>
        /// Monsters already stolen from, keyed by network id so every client refers to the same
        /// one.
        /// </summary>
        public static readonly HashSet<ZDOID> Stolen = new(); // já roubaram deste monstro

        /// <summary>
        /// 5% bonus per level for 30 s; for example, level 4 gives a 0.2 bonus.
        /// </summary>
        public static void Provoke(Character c, int level) => Mark(c, level * 0.05f, 30f);

        public static void Mark(Character c, float bonus, float seconds)
        {
            int key = c.GetInstanceID();
            // A stronger active mark keeps its bonus, but the expiry always restarts at now +
            // seconds.
            if (Marked.TryGetValue(key, out var cur) && cur.Value > Time.time && cur.Key > bonus)
                bonus = cur.Key; // não piora a marca existente
            Marked[key] = new KeyValuePair<float, float>(bonus, Time.time + seconds);
        }

        static readonly Dictionary<string, float> MarkKinds = new(); // instância|tipo → até
        const string MarkKindRpc = "RO_MarkKind";

        /// <summary>
        /// Key is the Unity instance id, then "|", then the kind, so each monster can carry several
        /// kinds at once.
        /// </summary>
        static string KindKey(Character c, string kind) => c.GetInstanceID() + "|" + kind;

        /// <summary>Marca por tipo num monstro, válida até expirar; propagada a todos
        /// por RPC roteado.</summary>
        public static bool HasMarkKind(Character c, string kind)
            => c != null && MarkKinds.TryGetValue(KindKey(c, kind), out var until) && until > Time.time;
        /// <summary>
        /// Removes the mark on this client only; nothing is sent to other peers.
        /// </summary>
        public static void ClearMarkKind(Character c, string kind)
        { if (c != null) MarkKinds.Remove(KindKey(c, kind)); }

        /// <summary>
        /// Without a network object or RPC instance the mark is set locally only; otherwise it is
        /// routed with target 0 and OnMarkKind sets it on each receiving peer.
        /// </summary>
        public static void BroadcastMarkKind(Character c, string kind, float seconds)
        {
            var zdo = MonsterMods.Zdo(c);
            if (zdo == null || ZRoutedRpc.instance == null)
            { MarkKinds[KindKey(c, kind)] = Time.time + seconds; return; }
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, MarkKindRpc, zdo.m_uid, kind, seconds);
        }

        /// <summary>
        /// Resolves the network id to this client's instance and uses the receiver's own clock for
        /// the expiry.
        /// </summary>
        static void OnMarkKind(long sender, ZDOID id, string kind, float seconds)
        {
            if (ZNetScene.instance == null) return;
            var go = ZNetScene.instance.FindInstance(id);
            var c = go != null ? go.GetComponent<Character>() : null;
            if (c != null) MarkKinds[KindKey(c, kind)] = Time.time + seconds;
        }

        public static float ProvokeBonus(Character c)
        {
            return c != null && Marked.TryGetValue(c.GetInstanceID(), out var cur)
                && cur.Value > Time.time ? cur.Key : 0f;
        }

        /// <summary>Bônus pendente para o próximo golpe: multiplicador e dano adicional.</summary>
        public static float PendingMult = 1f, PendingPoison;
        /// <summary>
        /// Extra damage for the next hit, set together with PendingMult and PendingPoison by
        /// SetPending.
        /// </summary>
        public static HitData.DamageTypes PendingAdd;
        public static float PendingUntil;
        public static int Spheres;

        /// <summary>Kyrie: escudo de 10% + 2% por nível do HP máx.</summary>
        public static float KyriePool;

        /// <summary>
        /// Poison-only form: every other damage type in the added damage stays zero.
        /// </summary>
        public static void SetPending(float mult, float poison, float seconds)
        {
            HitData.DamageTypes t = default;
            t.m_poison = poison;
            SetPending(mult, t, seconds);
        }

        public static void SetPending(float mult, HitData.DamageTypes add, float seconds)
        {
            // Each call overwrites any earlier pending bonus; bonuses do not stack.
            PendingMult = mult;
            PendingPoison = add.m_poison;
            PendingAdd = add;
            PendingUntil = Time.time + seconds;
        }

        public static bool HasPending => Time.time < PendingUntil;
        /// <summary>
        /// Only the deadline is reset; PendingMult and PendingAdd keep their values but are ignored
        /// once HasPending is false.
        /// </summary>
        public static void ClearPending() { PendingUntil = 0f; }

        /// <summary>
        /// Unity instance id → (damage reduction fraction, Time.time at which it expires).
        /// </summary>
        static readonly Dictionary<int, KeyValuePair<float, float>> Weakened = new(); // red%, até

        public static void Weaken(Character c, float reduction, float seconds)
        {
            // Always overwrites any existing weaken on that monster, even a stronger one, unlike
            // Mark.
            Weakened[c.GetInstanceID()] = new KeyValuePair<float, float>(reduction, Time.time + seconds);
        }

        public static float WeakenFactor(Character c)
        {
            // Example: a reduction of 0.3 returns a factor of 0.7 while active, otherwise 1.
            return c != null && Weakened.TryGetValue(c.GetInstanceID(), out var w) && w.Value > Time.time
                ? 1f - w.Key : 1f;
        }

        public static void EndBuff(string id)
        {
            // Recalculates so stats derived from the removed buff drop right away.
            Buffs.Remove(id);
            RoPlayer.Recalculate();
        }

        /// <summary>
        /// Registers the RPC handlers as soon as Game.Start has run.
        /// </summary>
        [HarmonyPatch(typeof(Game), "Start")]
        static class GameStartPatch
        {
            static void Postfix() => RegisterRpc();
        }

        // ---- magias de gema (com tempo de conjuração) ----------------------
        public static readonly HashSet<string> GemSkills = new()
        {
            "JupitelThunder", "LordOfVermilion", "StormGust", "MeteorStorm", "HeavensDrive",
            "MagnusExorcismus", "Adoramus", "Judex",
            "CrimsonRock", "JackFrost", "ChainLightning", "Comet", "PsychicWave", "VarethYrpeng",
            "DiamondDust", "EarthGrave",
        };

        // ---- Gema Azul (+25% na próxima magia de gema) --------------------
        public static float GemBoostUntil = -1f;

        // ---- Tempo de Música (4s após habilidade da família Archer) -------
        public static float MusicBoostUntil = -1f;

        // ---- última habilidade usada --------------------------------------
        public static string LastSkillId = "";
        /// <summary>
        /// Starts at -1 and is updated only after each successful Use.
        /// </summary>
        public static float LastSkillTime = -1f;
    }
}
