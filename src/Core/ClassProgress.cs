/*
 * Drives class progression for the local player, mostly by reading and writing counters and flags
 * in Journal. Chapter quests are built once in the static constructor; each task holds a delegate
 * that reads live game state. Tick grants each level milestone once and claims the current chapter
 * when all of its tasks are done. Tower challenges need OnTowerFloorStart and then
 * OnTowerFloorClear for the same floor, because the clear compares counters against the snapshot
 * taken at the start. The emblem exchange lists offers with blocking reasons and spends emblems,
 * and relic heal regen runs as a coroutine on Plugin.Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Class progression: chapter quests, base-level milestone gifts, class presents on job change,
    /// recommended-level guidance for dungeons, tower floor class challenges and the emblem exchange.
    /// </summary>
    public static class ClassProgress
    {
        /// <summary>
        /// Filled only by Ch, in the static constructor. A chapter's position in this list is its
        /// number in the "jrny:" Journal keys, so reordering chapters changes which saved claims
        /// belong to which chapter.
        /// </summary>
        public static readonly List<Chapter> Chapters = new List<Chapter>();
        /// <summary>
        /// NextObjective caches its last result here and keeps it until Time.time reaches _nextAt.
        /// </summary>
        private static string _nextCache;
        private static float _nextAt;
        /// <summary>
        /// Each value is granted at most once, guarded by a "lvms:&lt;level&gt;" Journal flag in
        /// Tick.
        /// </summary>
        public static readonly int[] LevelMilestones = { 30, 50, 70, 90, 120, 150 };

        /// <summary>
        /// One quest objective: Have reads the current progress and the task is met once that
        /// reaches Need.
        /// </summary>
        public class JTask
        {
            public string Text;
            public Func<long> Have;
            public long Need;
            /// <summary>
            /// If the probe throws, for example when RoPlayer.Data is null, the task is judged on
            /// zero progress, so only a task with Need of 0 or less counts as done.
            /// </summary>
            public bool Done { get { try { return Have() >= Need; } catch (Exception) { return 0 >= Need; } } }
            /// <summary>
            /// Same fallback as Done, so the progress display shows 0 instead of failing.
            /// </summary>
            public long Value { get { try { return Have(); } catch (Exception) { return 0; } } }
        }

        public class Chapter
        {
            public string Name, Title;
            public int Essences, Emblems;
            public long Zeny;
            public string Item;
            public int ItemAmount;
            public List<JTask> Tasks = new List<JTask>();

            /// <summary>
            /// Builds the reward summary shown when a chapter is claimed. Essences and Zeny are
            /// always listed, emblems only when above zero and the item only when set; Zeny uses
            /// the current culture's "N0" grouping.
            /// </summary>
            public string RewardText()
            {
                var parts = new List<string> { Essences + " Essências da sua família" };
                if (Emblems > 0) parts.Add(Emblems + " Emblemas de Classe");
                parts.Add(Zeny.ToString("N0") + "z");
                if (Item != null) parts.Add(ItemAmount + "× " + Journal.ItemName(Item));
                parts.Add("título \"" + Title + "\"");
                return string.Join(", ", parts.ToArray());
            }
        }

        public const string AuraHideKey = "ro_aurahide";
        /// <summary>
        /// Null whenever stats are not loaded, which removes every relic bonus below.
        /// </summary>
        private static RelicDef Relic { get { return RoPlayer.Stats == null ? null : RoPlayer.Stats.Relic; } }

        // ---- support extras from relics ----

        public static float HealRange() { return RoConfig.SupportRange.Value + (Relic == null ? 0f : Relic.HealRange); }
        /// <summary>
        /// Both ranges are the configured support range plus the relic's bonus, or the plain
        /// configured range without a relic.
        /// </summary>
        public static float SongRange() { return RoConfig.SupportRange.Value + (Relic == null ? 0f : Relic.SongRange); }

        /// <summary>Relic heal regen: targets heal over 5 s following the caster's healing skill.</summary>
        public static void AfterHeal(Player target, float amount)
        {
            var relic = Relic;
            // Needs a running Plugin.Instance to host the coroutine; nothing happens without a
            // relic heal-regen factor or a positive heal.
            if (relic == null || relic.HealRegen <= 0f || target == null || amount <= 0f || Plugin.Instance == null) return;
            // The regen total is the heal amount times the relic factor, for example 200 × 0.25 =
            // 50.
            Plugin.Instance.StartCoroutine(Regen(target, amount * relic.HealRegen));
        }

        /// <summary>
        /// Spreads the total over five ticks one second apart, so a total of 50 heals 10 per
        /// second.
        /// </summary>
        private static IEnumerator Regen(Player target, float total)
        {
            float tick = total / 5f;
            for (int i = 0; i < 5; i++)
            {
                yield return new WaitForSeconds(1f);
                // Stops early if the target is destroyed or dies, so the remaining ticks are lost.
                if (target == null || target.IsDead()) yield break;
                // Logs only the part of the tick that fills missing health, measured before
                // healing, so overheal is not counted in the "heal" counter used by tower
                // challenges.
                Journal.Add("heal", (long)Mathf.Min(tick, target.GetMaxHealth() - target.GetHealth()));
                // True is passed as Heal's second argument only on the fifth and last tick.
                target.Heal(tick, i == 4);
            }
        }

        /// <summary>
        /// Hands out the job-change gift for the local player; nothing is given when the job has no
        /// class family.
        /// </summary>
        public static void OnJobChange(JobDef job)
        {
            Player p = Player.m_localPlayer;
            if (p == null || job == null) return;
            string fam = Synergy.FamilyOf(job.Id);
            if (fam == null) return;
            var given = new List<string>();
            if (job.Tier == 1)
            {
                foreach (ClassLine line in Equipment.Lines)
                {
                    // A first-tier change gives the stage-1 item of each weapon line in the family
                    // that the player has no stage of yet.
                    if (line.Family != fam || !line.Weapon || Equipment.OwnedStage(p, line) != 0) continue;
                    WorldDrops.Give(p, line.ItemId(1), 1);
                    given.Add(Equipment.ById[line.ItemId(1)].Name);
                }
                WorldDrops.Give(p, ClassGear.Essence(fam), 3);
                given.Add("3× " + ClassGear.EssenceNames[fam]);
            }
            else
            {
                RelicDef relic = Relics.ForJob(job.Id);
                if (relic != null)
                {
                    // The relic is only given when none is held, but the notice lists it either
                    // way.
                    if (WorldDrops.Count(p, relic.Id) == 0) WorldDrops.Give(p, relic.Id, 1);
                    given.Add("<color=#ffd700>" + relic.Name + "</color> (relíquia)");
                }
                else
                {
                    // Jobs without a relic get an MVP core instead.
                    WorldDrops.Give(p, "RO_MvpCore", 1);
                    given.Add("Núcleo de MVP");
                }
                // Tier 2 gives 6 essences and 2 emblems; every other tier that reaches this branch
                // gives 10 and 4.
                int essences = job.Tier == 2 ? 6 : 10, emblems = job.Tier == 2 ? 2 : 4;
                WorldDrops.Give(p, ClassGear.Essence(fam), essences);
                WorldDrops.Give(p, "RO_ClassEmblem", emblems);
                given.Add(essences + "× " + ClassGear.EssenceNames[fam]);
                given.Add(emblems + "× Emblema de Classe");
            }
            RoPlayer.Notify("<color=#ffd780>Presente de " + job.Name + ": " + string.Join(", ", given.ToArray()) + "</color>");
        }

        // ---- class chapter quests ----

        private static Chapter Ch(string name, string title, int ess, int emb, long zeny, string item, int amount)
        {
            // Every call appends, so the order of Ch calls in the static constructor sets the
            // chapter indices.
            var c = new Chapter { Name = name, Title = title, Essences = ess, Emblems = emb, Zeny = zeny, Item = item, ItemAmount = amount };
            Chapters.Add(c);
            return c;
        }

        private static JTask T(string text, long need, Func<long> have)
        {
            return new JTask { Text = text, Need = need, Have = have };
        }

        /// <summary>
        /// Need equals the target level or tier, so progress reads naturally, for example "22/30".
        /// </summary>
        private static JTask Lv(int n) { return T("Chegue ao nível de base " + n, n, delegate { return RoPlayer.Data.BaseLevel; }); }
        private static JTask Job(int tier) { return T("Mude para uma classe de " + tier + "ª", tier, delegate { return RoPlayer.Data.Job.Tier; }); }
        /// <summary>
        /// Boss tasks are binary: 1 once the global progression key is set, otherwise 0.
        /// </summary>
        private static JTask Boss(string key, string name) { return T("Derrote " + name, 1, delegate { return Progression.HasKey(key) ? 1L : 0L; }); }

        private static JTask Forge(int stage)
        {
            return T("Tenha um equipamento de classe " + Equipment.Roman(stage) + " (Forja Ragnarok)", stage, delegate { return ForgeStage(); });
        }
        private static JTask Food(int n)
        {
            return T("Prove todos os alimentos de " + n + (n == 1 ? " bioma" : " biomas"), n,
                delegate { return FoodSystem.CompleteBiomes(); });
        }
        private static JTask DgLv(int n)
        {
            return T("Libere o nível +" + n + " em uma masmorra", n, delegate { return MaxDungeonLevel(); });
        }
        private static JTask Tower(int n)
        {
            return T("Chegue ao andar " + n + " da Torre sem Fim", n, delegate { return DungeonSystem.TowerBest(); });
        }
        private static JTask MidSet(int n)
        {
            return T("Tenha " + n + " peças do conjunto de classe intermediário", n, delegate { return SetPieces(true); });
        }
        private static JTask LateSet(int n)
        {
            return T("Tenha " + n + " peças do conjunto de classe final", n, delegate { return SetPieces(false); });
        }
        /// <summary>
        /// Met when the dungeon is unlocked at level 1 or higher, or when its "dg:" Journal counter
        /// is positive. An unknown id is shown by its raw id and can then only be met through the
        /// Journal counter.
        /// </summary>
        private static JTask Dg(string id)
        {
            DungeonDef d = Dungeons.Get(id);
            string title = d != null ? d.Name : id;
            return T("Conclua " + title, 1, delegate { return (d != null && DungeonSystem.Unlocked(d) >= 1) || Journal.Get("dg:" + id) > 0 ? 1L : 0L; });
        }

        /// <summary>
        /// Builds eight chapters, indices 0 to 7, each ending in a boss or endgame task.
        /// </summary>
        static ClassProgress()
        {
            Chapter c1 = Ch("Campos", "Desbravador dos Campos", 3, 0, 1000, "RO_BattleManual", 1);
            c1.Tasks.Add(Lv(15));
            c1.Tasks.Add(Job(1));
            c1.Tasks.Add(Dg("meadows"));
            c1.Tasks.Add(Food(1));
            c1.Tasks.Add(Boss("defeated_eikthyr", "Eikthyr"));

            Chapter c2 = Ch("Floresta Negra", "Andarilho da Floresta", 5, 1, 3000, "RO_YggLeaf", 1);
            c2.Tasks.Add(Lv(30));
            c2.Tasks.Add(Forge(1));
            c2.Tasks.Add(Dg("blackforest"));
            c2.Tasks.Add(Dg("guild"));
            c2.Tasks.Add(Boss("defeated_gdking", "O Ancião"));

            Chapter c3 = Ch("Pântano", "Purificador do Pântano", 6, 2, 8000, "RO_BlueGem", 3);
            c3.Tasks.Add(Lv(45));
            c3.Tasks.Add(Job(2));
            c3.Tasks.Add(Forge(2));
            c3.Tasks.Add(Dg("swamp"));
            c3.Tasks.Add(Dg("sewer"));
            c3.Tasks.Add(Dg("cathedral"));
            c3.Tasks.Add(Boss("defeated_bonemass", "Massa Óssea"));

            Chapter c4 = Ch("Montanhas", "Escalador de Picos", 8, 3, 15000, "RO_MvpCore", 1);
            c4.Tasks.Add(Lv(60));
            c4.Tasks.Add(Dg("mountain"));
            c4.Tasks.Add(Dg("glacial"));
            c4.Tasks.Add(Dg("theater"));
            c4.Tasks.Add(MidSet(2));
            c4.Tasks.Add(Boss("defeated_dragon", "Moder"));

            Chapter c5 = Ch("Planícies", "Conquistador das Planícies", 10, 4, 25000, "RO_YggLeaf", 2);
            c5.Tasks.Add(Lv(75));
            c5.Tasks.Add(Forge(3));
            c5.Tasks.Add(Dg("plains"));
            c5.Tasks.Add(Dg("raid"));
            c5.Tasks.Add(DgLv(5));
            c5.Tasks.Add(Boss("defeated_goblinking", "Yagluth"));

            Chapter c6 = Ch("Terras Nebulosas", "Vidente da Névoa", 12, 5, 40000, "RO_YggSeed", 1);
            c6.Tasks.Add(Lv(94));
            c6.Tasks.Add(Job(3));
            c6.Tasks.Add(Forge(4));
            c6.Tasks.Add(Dg("mistlands"));
            c6.Tasks.Add(MidSet(4));
            c6.Tasks.Add(Boss("defeated_queen", "A Rainha"));

            Chapter c7 = Ch("Cinzas", "Senhor das Cinzas", 15, 6, 60000, "RO_YggSeed", 2);
            c7.Tasks.Add(Lv(115));
            c7.Tasks.Add(Forge(5));
            c7.Tasks.Add(Dg("ashlands"));
            c7.Tasks.Add(LateSet(2));
            c7.Tasks.Add(Boss("defeated_fader", "Fader"));

            Chapter c8 = Ch("Lenda de Midgard", "Lenda de Midgard", 20, 10, 100000, "RO_YggSeed", 3);
            c8.Tasks.Add(Lv(145));
            c8.Tasks.Add(Forge(6));
            c8.Tasks.Add(LateSet(4));
            c8.Tasks.Add(Tower(50));
            c8.Tasks.Add(DgLv(10));
            // Met only while the equipped relic belongs to a third-tier job or higher.
            c8.Tasks.Add(T("Tenha a relíquia da sua 3ª classe", 1, delegate { return Relic != null && Relic.JobTier >= 3 ? 1L : 0L; }));
        }

        /// <summary>
        /// Highest unlocked level across all dungeons; 0 if none is unlocked.
        /// </summary>
        private static int MaxDungeonLevel()
        {
            int best = 0;
            foreach (DungeonDef d in Dungeons.All) best = Math.Max(best, DungeonSystem.Unlocked(d));
            return best;
        }

        /// <summary>
        /// Takes the larger of the "forge" Journal value and the highest stage owned in any of the
        /// current family's lines. A recorded stage therefore still counts after the gear is gone,
        /// and without a player or family only the Journal value is used.
        /// </summary>
        public static int ForgeStage()
        {
            Player p = Player.m_localPlayer;
            string fam = RoPlayer.Data != null ? Synergy.FamilyOf(RoPlayer.Data.JobId) : null;
            int best = (int)Journal.Get("forge");
            if (p != null && fam != null)
                foreach (ClassLine line in Equipment.Lines)
                    if (line.Family == fam) best = Math.Max(best, Equipment.OwnedStage(p, line));
            return best;
        }

        /// <summary>Class-set pieces owned; mid = intermediate sets, else final sets.</summary>
        public static int SetPieces(bool mid)
        {
            Player p = Player.m_localPlayer;
            string fam = RoPlayer.Data != null ? Synergy.FamilyOf(RoPlayer.Data.JobId) : null;
            if (p == null || fam == null) return 0;
            int n = 0;
            foreach (SetDef set in Equipment.ClassSetsOf(fam))
                if (Equipment.IsMidSet(set.Id) == mid)
                    foreach (string piece in set.Pieces) if (WorldDrops.Count(p, piece) > 0) n++;
            return n;
        }

        /// <summary>
        /// A chapter counts as claimed once Tick has set its "jrny:&lt;index&gt;" flag.
        /// </summary>
        public static bool ChapterClaimed(int i) { return Journal.Get("jrny:" + i) > 0; }

        /// <summary>First unfinished chapter, or -1 when all are done.</summary>
        public static int CurrentChapter()
        {
            // Chapters are claimed strictly in list order, because Tick only ever checks the
            // chapter returned here.
            for (int i = 0; i < Chapters.Count; i++) if (!ChapterClaimed(i)) return i;
            return -1;
        }

        /// <summary>Class-quest objective line for the planner header; cached, recomputed at most every 2 s.</summary>
        public static string NextObjective()
        {
            // On the first call _nextAt is 0, so the text is computed at once; a null result is
            // cached too.
            if (Time.time < _nextAt) return _nextCache;
            _nextAt = Time.time + 2f;
            _nextCache = ComputeNextObjective();
            return _nextCache;
        }

        private static string ComputeNextObjective()
        {
            if (RoPlayer.Data == null) return null;
            int ci = CurrentChapter();
            if (ci < 0) return null;
            Chapter ch = Chapters[ci];
            foreach (JTask t in ch.Tasks)
            {
                if (t.Done) continue;
                // The count is shown only for tasks needing more than 1 and is clamped to Need,
                // for example Forge(3) at stage 1 gives " 1/3".
                string extra = t.Need > 1 ? " " + Math.Min(t.Value, t.Need) + "/" + t.Need : "";
                return "Jornada — " + ch.Name + ": " + t.Text + extra;
            }
            // Reached when every task is done but Tick has not yet claimed the chapter.
            return "Jornada — " + ch.Name + ": concluído!";
        }

        /// <summary>
        /// Titles of claimed chapters, in chapter order.
        /// </summary>
        public static List<string> Titles()
        {
            var list = new List<string>();
            for (int i = 0; i < Chapters.Count; i++) if (ChapterClaimed(i)) list.Add(Chapters[i].Title);
            return list;
        }

        // ---- level milestones (30/50/70/90/120/150) ----

        public static string MilestoneReward(int lv)
        {
            return (lv * 150).ToString("N0") + "z, " + (lv / 10) + " Essências"
                + (lv >= 50 ? ", " + (lv >= 90 ? 3 : 1) + " Emblemas" : "")
                + (lv == 70 || lv == 120 ? ", Folha de Yggdrasil" : "")
                + (lv == 150 ? ", 3 Sementes de Yggdrasil" : "");
        }

        private static void GiveMilestone(Player p, int lv, string fam)
        {
            RoPlayer.AddZeny(lv * 150L, true);
            // Essences are skipped when the job has no family, although the notice text still
            // lists them.
            if (fam != null) WorldDrops.Give(p, ClassGear.Essence(fam), lv / 10);
            if (lv >= 50) WorldDrops.Give(p, "RO_ClassEmblem", lv >= 90 ? 3 : 1);
            if (lv == 70 || lv == 120) WorldDrops.Give(p, "RO_YggLeaf", 1);
            if (lv == 150) WorldDrops.Give(p, "RO_YggSeed", 3);
            WorldEvents.Message(p.transform.position, 60f, "<color=#ffd780>" + p.GetPlayerName() + " alcançou o marco do nível " + lv + "!</color>");
            WorldEvents.Fx(WorldEvents.FxHoly, p.transform.position + Vector3.up);
            RoPlayer.Notify("<color=#ffd780>Marco do nível " + lv + ": " + MilestoneReward(lv) + "</color>");
        }

        public static void Tick(Player p)
        {
            RoData data = RoPlayer.Data;
            if (p == null || data == null) return;
            string fam = Synergy.FamilyOf(data.JobId);

            // If the level jumps past several milestones at once, all of them are granted in the
            // same call.
            foreach (int lv in LevelMilestones)
                if (data.BaseLevel >= lv && Journal.Get("lvms:" + lv) <= 0)
                {
                    // The flag is written before the reward so a milestone is not granted twice.
                    Journal.Add("lvms:" + lv, 1);
                    GiveMilestone(p, lv, fam);
                }

            int ci = CurrentChapter();
            // Chapters are only claimed while the job has a family, since the reward includes
            // family essences.
            if (ci < 0 || fam == null) return;
            Chapter ch = Chapters[ci];
            // Any unfinished task stops the claim; at most one chapter is claimed per call, and
            // the next one is checked on a later call.
            foreach (JTask t in ch.Tasks) if (!t.Done) return;
            Journal.Add("jrny:" + ci, 1);
            WorldDrops.Give(p, ClassGear.Essence(fam), ch.Essences);
            if (ch.Emblems > 0) WorldDrops.Give(p, "RO_ClassEmblem", ch.Emblems);
            if (ch.Item != null) WorldDrops.Give(p, ch.Item, ch.ItemAmount);
            RoPlayer.AddZeny(ch.Zeny, true);
            RoPlayer.Center("<color=#ffd700>Jornada: capítulo \"" + ch.Name + "\" concluído!</color>  Título: " + ch.Title);
            RoPlayer.Notify("<color=#ffd780>Recompensa da Jornada: " + ch.RewardText() + "</color>");
            WorldEvents.Message(p.transform.position, 60f, "<color=#ffd780>" + p.GetPlayerName() + " concluiu o capítulo \"" + ch.Name + "\" da Jornada!</color>");
            WorldEvents.Fx(WorldEvents.FxHoly, p.transform.position + Vector3.up);
        }

        // ---- recommended level ----

        public static int RecommendedLevel(DungeonDef d, int level = 0)
        {
            if (d == null) return 1;
            int tier = Mathf.Clamp(d.Tier, 1, Progression.Milestones.Length);
            int rec = tier <= 1 ? 10 : Progression.Milestones[tier - 1].BaseCap - 15;
            if (d.Kind == DungeonKind.Raid) rec += 5;
            rec += 2 * Mathf.Max(0, level);
            return Mathf.Clamp(rec, 1, Progression.MaxBaseLevel);
        }

        public static string RecommendedText(DungeonDef d, int level)
        {
            int rec = RecommendedLevel(d, level);
            int lv = RoPlayer.Data != null ? RoPlayer.Data.BaseLevel : 1;
            // Green at or above the recommendation, gold up to 10 levels below it, red beyond
            // that. With rec 20, level 12 is gold and level 9 is red.
            string color = lv >= rec ? "#90ff90" : lv >= rec - 10 ? "#ffd700" : "#ff7060";
            return "Nível recomendado: <color=" + color + ">" + rec + "</color> (você: " + lv + ")";
        }

        public static void WarnIfUnderLevel(DungeonDef d, int level)
        {
            // The tower is exempt from the warning.
            if (d == null || d.Kind == DungeonKind.Tower || RoPlayer.Data == null) return;
            int rec = RecommendedLevel(d, level);
            // Warns only when more than 10 levels under, matching the red band of RecommendedText.
            if (RoPlayer.Data.BaseLevel < rec - 10)
                RoPlayer.Center("<color=#ff9a80>Cuidado: " + d.Name + " é recomendada para nível " + rec
                    + " (você está no " + RoPlayer.Data.BaseLevel + ").</color>");
        }

        // ---- tower: class floor challenges ----

        public static string ChallengeText(string fam, int floor)
        {
            switch (fam)
            {
                case "Acolyte": return "cure " + HealNeed(floor) + " de HP do grupo";
                case "Archer": return "acerte " + RangedNeed(floor) + " ataques à distância (ou cante uma canção)";
                case "Thief": return "acerte " + CritNeed(floor) + " golpes críticos";
                default: return "derrote 4 inimigos";
            }
        }

        private static int HealNeed(int floor) { return 300 + 30 * floor; }
        /// <summary>
        /// Integer division, so the ranged and crit targets only rise every 2 and every 5 floors.
        /// </summary>
        private static int RangedNeed(int floor) { return 20 + floor / 2; }
        private static int CritNeed(int floor) { return 10 + floor / 5; }

        /// <summary>
        /// Growth of a Journal counter since the floor-start snapshot. A key that was never
        /// snapshotted yields 0.
        /// </summary>
        private static long Delta(string key)
        {
            long before;
            return Journal.Get(key) - (_snap.TryGetValue(key, out before) ? before : Journal.Get(key));
        }

        /// <summary>
        /// -1 means no challenge is active; otherwise it holds the floor whose snapshot is in
        /// _snap.
        /// </summary>
        private static int _chFloor = -1;
        private static readonly Dictionary<string, long> _snap = new Dictionary<string, long>();
        private static readonly string[] SnapKeys = { "heal", "rangedhit", "song", "crit", "kill" };

        /// <summary>
        /// Only floors divisible by 10 start a challenge. A new start replaces any earlier
        /// snapshot, so an unfinished earlier challenge is dropped.
        /// </summary>
        public static void OnTowerFloorStart(int floor)
        {
            if (floor % 10 != 0 || RoPlayer.Data == null) return;
            _chFloor = floor;
            _snap.Clear();
            foreach (string k in SnapKeys) _snap[k] = Journal.Get(k);
            string fam = Synergy.FamilyOf(RoPlayer.Data.JobId);
            RoPlayer.Notify("<color=#d0a0ff>Desafio de classe (andar " + floor + "): " + ChallengeText(fam, floor) + " neste andar.</color>");
        }

        /// <summary>
        /// Counts only if this exact floor was started, and _chFloor is reset before judging, so
        /// each challenge can be evaluated once.
        /// </summary>
        public static void OnTowerFloorClear(int floor)
        {
            Player p = Player.m_localPlayer;
            if (floor % 10 != 0 || _chFloor != floor || p == null || RoPlayer.Data == null) return;
            _chFloor = -1;
            string fam = Synergy.FamilyOf(RoPlayer.Data.JobId);
            bool done;
            switch (fam)
            {
                case "Acolyte": done = Delta("heal") >= HealNeed(floor); break;
                // Archers pass with enough ranged hits or with any song played on the floor.
                case "Archer": done = Delta("rangedhit") >= RangedNeed(floor) || Delta("song") >= 1; break;
                case "Thief": done = Delta("crit") >= CritNeed(floor); break;
                default: done = Delta("kill") >= 4; break;
            }
            if (!done)
            {
                RoPlayer.Notify("<color=#a0a0a0>Desafio de classe do andar " + floor + " não cumprido.</color>");
                return;
            }
            // "twch" counts completed challenges. The notices at 1, 5 and 10 line up with the
            // thresholds in AuraLevel.
            Journal.Add("twch", 1);
            WorldDrops.Give(p, "RO_ClassEmblem", 2);
            if (fam != null) WorldDrops.Give(p, ClassGear.Essence(fam), 3);
            RoPlayer.Center("<color=#d0a0ff>Desafio de classe cumprido!</color> +2 Emblemas de Classe" + (fam != null ? ", +3 Essências" : ""));
            if (Journal.Get("twch") == 1 || Journal.Get("twch") == 5 || Journal.Get("twch") == 10)
                RoPlayer.Notify("<color=#d0a0ff>Sua Aura da Torre ficou mais forte (" + Journal.Get("twch") + " desafios).</color>");
        }

        /// <summary>Aura level 0-3 from completed tower-floor challenges (1, 5 and 10 challenges).</summary>
        public static int AuraLevel()
        {
            long n = Journal.Get("twch");
            if (n >= 10) return 3;
            if (n >= 5) return 2;
            if (n >= 1) return 1;
            return 0;
        }

        public static bool AuraHidden()
        {
            Player p = Player.m_localPlayer;
            string v;
            // Hidden only when the player's custom data holds exactly "1" under AuraHideKey; a
            // missing key means shown.
            return p != null && p.m_customData.TryGetValue(AuraHideKey, out v) && v == "1";
        }

        public static void ToggleAura()
        {
            Player p = Player.m_localPlayer;
            if (p == null) return;
            // Flips the stored flag, which is kept in the player's custom data.
            p.m_customData[AuraHideKey] = AuraHidden() ? "0" : "1";
        }

        // ---- Class Emblem exchange ----

        public class Offer
        {
            public string Item, Name, Note;
            public int Cost;
            public string Blocked;
        }

        /// <summary>
        /// Lists the current family's class-set pieces and relics. Offers that cannot be taken are
        /// still listed, with a reason in Blocked. The list is empty without a local player or
        /// family.
        /// </summary>
        public static List<Offer> EmblemOffers()
        {
            var list = new List<Offer>();
            Player p = Player.m_localPlayer;
            RoData data = RoPlayer.Data;
            string fam = data != null ? Synergy.FamilyOf(data.JobId) : null;
            if (p == null || fam == null) return list;
            foreach (SetDef set in Equipment.ClassSetsOf(fam))
            {
                bool mid = Equipment.IsMidSet(set.Id);
                // Intermediate pieces unlock after defeating the Elder; final pieces unlock after
                // Moder.
                string boss = mid ? "defeated_gdking" : "defeated_dragon";
                foreach (string piece in set.Pieces)
                {
                    var o = new Offer { Item = piece, Name = Equipment.ById[piece].Name, Cost = mid ? ClassGear.EmblemCostMid : ClassGear.EmblemCostLate, Note = set.Name };
                    if (!Progression.HasKey(boss)) o.Blocked = "derrote " + (mid ? "O Ancião" : "Moder");
                    else if (WorldDrops.Count(p, piece) > 0) o.Blocked = "você já tem";
                    list.Add(o);
                }
            }
            foreach (RelicDef r in Relics.All)
            {
                if (r.Family != fam) continue;
                var o = new Offer { Item = r.Id, Name = r.Name, Cost = ClassGear.EmblemCostRelic, Note = "relíquia de " + Jobs.Get(r.JobId).Name };
                // A relic needs the player's tier to reach the relic's tier and its job to be in
                // the current job's lineage. Data is non-null here because a family was found.
                if (data.Job.Tier < r.JobTier || !InLineage(data.JobId, r.JobId)) o.Blocked = "precisa ser " + Jobs.Get(r.JobId).Name;
                else if (WorldDrops.Count(p, r.Id) > 0) o.Blocked = "você já tem";
                list.Add(o);
            }
            return list;
        }

        /// <summary>
        /// True when target is one of the ids that SkillSystem.Lineage returns for current.
        /// </summary>
        private static bool InLineage(string current, string target)
        {
            foreach (string id in SkillSystem.Lineage(current)) if (id == target) return true;
            return false;
        }

        /// <summary>
        /// Trusts Blocked as it was computed when the offer was built and only rechecks the emblem
        /// count. Emblems are removed before the item is given. Returns whether the trade happened.
        /// </summary>
        public static bool Exchange(Offer o)
        {
            Player p = Player.m_localPlayer;
            if (p == null || o == null || o.Blocked != null) return false;
            if (WorldDrops.Count(p, "RO_ClassEmblem") < o.Cost)
            {
                RoPlayer.Center("Emblemas de Classe insuficientes.");
                return false;
            }
            WorldDrops.Remove(p, "RO_ClassEmblem", o.Cost);
            WorldDrops.Give(p, o.Item, 1);
            RoPlayer.Center("<color=#ffd780>Troca: " + o.Name + "!</color>");
            return true;
        }
    }
}
