/*
 * Tracks a player's long-term progress: named counters in the player's data feed achievements,
 * daily Kafra quests and staged class-change quests, while a card album records every card seen.
 * Gameplay code raises counters through Add, OnKill or the routed count RPC. Tick, given a player,
 * runs at most every two seconds. It registers cards, grants each achievement's rewards once,
 * publishes the chosen title on the player's ZDO and, when anything changed, saves and
 * recalculates. Kill, elite and dungeon quests measure counter growth since a Base snapshot taken
 * when they start; delivery quests count items in the inventory.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.UI;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    // ------------------------------------------------------------------
    // Jornada / Conquistas
    // ------------------------------------------------------------------
    public class AchievementDef
    {
        /// <summary>
        /// Key added to the player's achievement set once earned; Tick skips ids already present,
        /// so each reward is paid only once.
        /// </summary>
        public string Id;
        public string Name;
        public string Desc;
        public string Title;        // título liberado (null = nenhum)
        /// <summary>
        /// Checked on every Tick pass until it first returns true; an exception thrown inside it
        /// counts as not done for that pass.
        /// </summary>
        public System.Func<bool> Done;
        /// <summary>
        /// Zeny paid on unlock; zero pays nothing.
        /// </summary>
        public long Zeny;
        public string ItemReward;   // prefab bonus opcional
        /// <summary>
        /// Count given with ItemReward; ignored when ItemReward is null.
        /// </summary>
        public int ItemAmount;
    }

    /// <summary>
    /// All state is static and reads the current RoPlayer.Data, so every method acts on whichever
    /// character is loaded at the moment it runs.
    /// </summary>
    public static class Journal
    {
        /// <summary>
        /// Name under which GameStartPatch registers the nearby-count handler and CountNear invokes
        /// it; both sides must use this same string.
        /// </summary>
        public const string CountRpc = "RO_Count";
        /// <summary>
        /// ZDO key holding the player's chosen title; Tick writes it only when it differs from the
        /// saved title.
        /// </summary>
        public const string TitleZdoKey = "ro_ttl";

        /// <summary>
        /// Filled once by the static constructor; its order is the order Tick checks achievements
        /// and UnlockedTitles lists their titles.
        /// </summary>
        public static readonly List<AchievementDef> Achievements = new List<AchievementDef>();

        /// <summary>
        /// Returns 0 both for a key never counted and when no player data is loaded, so achievement
        /// and quest checks read an absent counter as zero.
        /// </summary>
        public static long Get(string key)
        {
            var d = RoPlayer.Data;
            return d != null && d.Counters.TryGetValue(key, out var v) ? v : 0;
        }

        /// <summary>
        /// A missing key starts from 0, since TryGetValue leaves v at its default. Only marks the
        /// data dirty; the next Tick does the save.
        /// </summary>
        public static void Add(string key, long n = 1)
        {
            var d = RoPlayer.Data;
            if (d == null) return;
            d.Counters.TryGetValue(key, out var v);
            d.Counters[key] = v + n;
            _dirty = true;
        }

        /// <summary>
        /// Keeps a running best: the counter is raised to n only when n is higher, and equal or
        /// lower values leave it untouched.
        /// </summary>
        public static void SetMax(string key, long n)
        {
            if (Get(key) < n) { RoPlayer.Data.Counters[key] = n; _dirty = true; }
        }

        // Conta para os jogadores RO próximos de uma posição (party sem mod de party):
        // o RPC é roteado para todos.
        public static void CountNear(Vector3 pos, float radius, string key)
        {
            // Before the routed RPC system exists, the count is dropped.
            if (ZRoutedRpc.instance == null) return;
            // Target 0 sends to every peer; each receiver's handler decides by its own position
            // whether to count, so the caller does not need to know who is nearby.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, CountRpc, pos, radius, key);
        }

        // Chamado quando um monstro morre.
        public static void OnKill(string prefab, int affix, string kind)
        {
            // Every kill raises the total and a per-prefab counter; killing a Boar raises "kill"
            // and "kill:Boar", which is the key kill quests read.
            Add("kill", 1);
            Add("kill:" + prefab, 1);
            // Any positive affix counts as an elite kill.
            if (affix > 0) Add("elite", 1);
            if (kind == "wmvp") Add("wmvp", 1);
        }

        /// <summary>
        /// Appends one definition; item and amount default to no item reward.
        /// </summary>
        private static void A(string id, string name, string desc, string title,
            System.Func<bool> done, long zeny, string item = null, int amount = 0)
        {
            Achievements.Add(new AchievementDef
            {
                Id = id, Name = name, Desc = desc, Title = title,
                Done = done, Zeny = zeny, ItemReward = item, ItemAmount = amount
            });
        }

        /// <summary>
        /// Runs once before Journal is first used, so Achievements is complete before Tick or
        /// UnlockedTitles reads it. Each Done lambda runs later, at tick time, against whatever
        /// data is loaded then.
        /// </summary>
        static Journal()
        {
            A("kill1", "Primeiro Sangue", "Derrote um monstro.", null,
                () => Get("kill") >= 1, 100);
            A("kill500", "Caçador", "Derrote 500 monstros.", null,
                () => Get("kill") >= 500, 3000, "RO_Oridecon", 2);
            A("kill5000", "Exterminador", "Derrote 5.000 monstros.", "Exterminador",
                () => Get("kill") >= 5000, 30000, "RO_YggSeed", 1);
            A("elite10", "Caça-Elite", "Derrote 10 monstros elite.", null,
                () => Get("elite") >= 10, 3000, "RO_BlueGem", 3);
            A("elite100", "Caçador de Elites", "Derrote 100 monstros elite.", "Caçador de Elites",
                () => Get("elite") >= 100, 25000, "RO_YggLeaf", 2);
            A("wmvp1", "Lenda Errante", "Derrote um MVP errante.", null,
                () => Get("wmvp") >= 1, 5000);
            A("wmvp10", "Matador de MVPs", "Derrote 10 MVPs errantes.", "Matador de MVPs",
                () => Get("wmvp") >= 10, 40000, "RO_YggSeed", 2);
            A("eikthyr", "O Cervo Caiu", "Derrote Eikthyr no seu mundo.", null,
                () => Data.Progression.HasKey("defeated_eikthyr"), 1000);
            A("dragon", "Asas Partidas", "Derrote Moder no seu mundo.", null,
                () => Data.Progression.HasKey("defeated_dragon"), 10000);
            A("fader", "Destruidor de Deuses", "Derrote Fader no seu mundo.", "Destruidor de Deuses",
                () => Data.Progression.HasKey("defeated_fader"), 50000);
            A("dg1", "Explorador de Masmorras", "Conclua uma masmorra.", null,
                () => Get("dg") >= 1, 1000);
            A("dg25", "Veterano de Masmorras", "Conclua 25 masmorras.", "Veterano",
                () => Get("dg") >= 25, 15000, "RO_Elunium", 3);
            A("dglv5", "Desafiante", "Libere o nível +5 em uma masmorra.", null,
                () => MaxDungeonLevel() >= 5, 8000);
            A("dglv10", "Implacável", "Libere o nível +10 em uma masmorra.", "Implacável",
                () => MaxDungeonLevel() >= 10, 25000, "RO_YggSeed", 1);
            A("rift", "Mestre do Tempo", "Feche uma Fenda do Tempo com medalha de Ouro.", "Mestre do Tempo",
                () => Get("riftgold") >= 1, 8000);
            A("tower10", "Escalador", "Chegue ao andar 10 da Torre sem Fim.", null,
                () => DungeonSystem.TowerBest() >= 10, 5000);
            A("tower30", "Senhor da Torre", "Chegue ao andar 30 da Torre sem Fim.", "Senhor da Torre",
                () => DungeonSystem.TowerBest() >= 30, 30000, "RO_YggSeed", 1);
            A("raid", "Matador de Lordes", "Derrote o Lorde Fuling na raide.", "Matador de Lordes",
                () => Get("raid") >= 1, 20000);
            A("inv1", "Guardião da Base", "Repila uma invasão noturna.", null,
                () => Get("inv") >= 1, 2000);
            A("inv10", "Defensor", "Repila 10 invasões noturnas.", "Defensor",
                () => Get("inv") >= 10, 15000, "RO_BlueGem", 5);
            A("food1", "Paladar Apurado", "Prove todos os alimentos de um bioma.", null,
                () => FoodBiomesComplete() >= 1, 2000);
            A("foodall", "Gourmet de Midgard", "Prove todos os alimentos da coleção.", "Gourmet",
                () => { int t; return FoodSystem.Count(0, out t) >= t && t > 0; }, 50000, "RO_YggSeed", 3);
            A("album25", "Colecionador Iniciante", "Registre 25 cartas no álbum.", null,
                () => RoPlayer.Data.CardsSeen.Count >= 25, 5000);
            A("albumall", "Colecionador", "Registre todas as cartas comuns no álbum.", "Colecionador",
                () => AlbumComplete(0), 50000, "RO_YggSeed", 2);
            A("quest10", "Prestativo", "Conclua 10 missões da Kafra.", null,
                () => Get("quest") >= 10, 3000);
            A("quest100", "Agente Kafra", "Conclua 100 missões da Kafra.", "Agente Kafra",
                () => Get("quest") >= 100, 30000, "RO_BattleManual", 2);
            A("treasure1", "Mapa na Mão", "Encontre um tesouro.", null,
                () => Get("treasure") >= 1, 2000);
            A("treasure10", "Caçador de Tesouros", "Encontre 10 tesouros.", "Caçador de Tesouros",
                () => Get("treasure") >= 10, 20000);
            A("camp1", "Posto Avançado", "Conquiste um acampamento inimigo.", null,
                () => Get("camp") >= 1, 3000);
            A("camp7", "Conquistador", "Conquiste 7 acampamentos inimigos.", "Conquistador",
                () => Get("camp") >= 7, 30000, "RO_YggLeaf", 2);
            A("blood", "Sobrevivente da Lua de Sangue", "Esteja vivo quando uma Lua de Sangue terminar.", "Filho da Lua",
                () => Get("bloodmoon") >= 1, 5000);
            A("feast", "Anfitrião", "Sirva um banquete para o grupo.", null,
                () => Get("feast") >= 1, 1000);
            A("lv50", "Aventureiro", "Chegue ao nível de base 50.", null,
                () => RoPlayer.Data.BaseLevel >= 50, 5000);
            A("lv99", "Herói de Midgard", "Chegue ao nível de base 99.", "Herói de Midgard",
                () => RoPlayer.Data.BaseLevel >= 99, 50000);
            A("job2", "Segunda Classe", "Mude para uma classe de 2ª.", null,
                () => RoPlayer.Data.Job.Tier >= 2, 5000);
            A("job3", "Terceira Classe", "Mude para uma classe de 3ª.", "Lenda",
                () => RoPlayer.Data.Job.Tier >= 3, 30000);
            A("refine10", "Obra-Prima", "Tenha um equipamento +10.", "Mestre Ferreiro",
                () => MaxRefine() >= 10, 20000);
            A("heal10k", "Mãos que Curam", "Cure 10.000 de HP (somando todos os aliados).", null,
                () => Get("heal") >= 10000, 5000);
            A("heal100k", "Santo de Midgard", "Cure 100.000 de HP.", "Santo",
                () => Get("heal") >= 100000, 40000, "RO_YggSeed", 2);
            A("crit1k", "Golpe Certeiro", "Acerte 1.000 golpes críticos.", null,
                () => Get("crit") >= 1000, 5000);
            A("crit10k", "Lâmina Implacável", "Acerte 10.000 golpes críticos.", "Lâmina Implacável",
                () => Get("crit") >= 10000, 30000);
            A("arrow2k", "Olho de Falcão", "Acerte 2.000 ataques à distância.", null,
                () => Get("rangedhit") >= 2000, 5000);
            A("arrow20k", "Chuva de Flechas", "Acerte 20.000 ataques à distância.", "Mestre Arqueiro",
                () => Get("rangedhit") >= 20000, 30000);
            A("song100", "Menestrel", "Cante 100 canções para o grupo.", null,
                () => Get("song") >= 100, 5000);
            A("song1k", "Voz de Bragi", "Cante 1.000 canções para o grupo.", "Voz de Bragi",
                () => Get("song") >= 1000, 30000);
            A("twch1", "Prova da Torre", "Cumpra um desafio de classe da Torre sem Fim.", null,
                () => Get("twch") >= 1, 5000);
            A("twch5", "Desafiante da Torre", "Cumpra 5 desafios de classe da Torre.", "Desafiante",
                () => Get("twch") >= 5, 20000, "RO_YggLeaf", 1);
            A("twch10", "Mestre da Torre", "Cumpra 10 desafios de classe da Torre.", "Mestre da Torre",
                () => Get("twch") >= 10, 50000, "RO_YggSeed", 2);
            A("forge6", "Arma Lendária", "Forje um equipamento de classe VI.", "Forjador de Lendas",
                () => ClassProgress.ForgeStage() >= 6, 50000);
            A("relic3", "Herança de Classe", "Tenha a relíquia da sua 3ª classe.", null,
                () => RoPlayer.Stats != null && RoPlayer.Stats.Relic != null && RoPlayer.Stats.Relic.JobTier >= 3, 10000);
            // Grants a title only; its zeny reward is zero.
            A("zeny1m", "Magnata", "Junte 1.000.000 de zeny.", "Magnata",
                () => RoPlayer.Data.Zeny >= 1000000, 0);
        }

        /// <summary>
        /// Highest value DungeonSystem.Unlocked returns over all dungeons; 0 when none report more.
        /// </summary>
        private static int MaxDungeonLevel()
        {
            int m = 0;
            foreach (var d in Dungeons.All) m = Math.Max(m, DungeonSystem.Unlocked(d));
            return m;
        }

        /// <summary>
        /// Scans the whole local inventory for the highest refine; with no local player it returns
        /// 0, so refine achievements wait until one exists.
        /// </summary>
        private static int MaxRefine()
        {
            int m = 0;
            var p = Player.m_localPlayer;
            if (p == null) return 0;
            foreach (var it in p.GetInventory().GetAllItems())
                m = Math.Max(m, EquipData.GetRefine(it));
            return m;
        }

        private static int FoodBiomesComplete()
        {
            return FoodSystem.CompleteBiomes();
        }

        // ------------------------------------------------------------------
        // Álbum de cartas
        // ------------------------------------------------------------------
        public static List<CardDef> AlbumCards(int tier)
        {
            // Tier 0 selects every non-MVP card; any other tier selects the non-MVP cards of that
            // tier. MVP cards are never in these lists.
            var list = new List<CardDef>();
            foreach (var c in Cards.All)
                if (!c.Mvp && (tier == 0 || c.Tier == tier)) list.Add(c);
            return list;
        }
        public static bool AlbumComplete(int tier)
        {
            var d = RoPlayer.Data;
            var cards = AlbumCards(tier);
            // An empty tier is never complete, so a tier with no cards adds no album bonus.
            if (d == null || cards.Count == 0) return false;
            foreach (var c in cards)
                if (!d.CardsSeen.Contains(c.ItemName)) return false;
            return true;
        }
        public static bool MvpAlbumComplete()
        {
            var d = RoPlayer.Data;
            if (d == null) return false;
            foreach (var c in Cards.All)
                if (c.Mvp && c.Source != null && !d.CardsSeen.Contains(c.ItemName)) return false;
            return true;
        }
        // bônus do álbum
        public static List<CardEffect> AlbumBonus()
        {
            var list = new List<CardEffect>();
            if (RoPlayer.Data == null) return list;
            int tiers = 0;
            // Each complete tier from 1 to 7 adds one point: tiers 1, 2 and 5 complete give a
            // single effect of +3 to all stats.
            for (int t = 1; t <= 7; t++) if (AlbumComplete(t)) tiers++;
            if (tiers > 0) list.Add(new CardEffect(Fx.AllStats, tiers));
            // The MVP album adds a flat 5 percent damage on top of the tier bonus.
            if (MvpAlbumComplete()) list.Add(new CardEffect(Fx.DamagePct, 5));
            return list;
        }

        /// <summary>
        /// Registers cards from two places: loose card items, by drop prefab name, and cards
        /// socketed in items, via EquipData.GetCards. Player data must be loaded; Tick checks Ready
        /// before calling.
        /// </summary>
        private static void ScanCards(Player p)
        {
            var d = RoPlayer.Data;
            foreach (var it in p.GetInventory().GetAllItems())
            {
                if (it.m_dropPrefab != null && Cards.ByItem.ContainsKey(it.m_dropPrefab.name))
                {
                    // Add returns true only the first time a name is seen, so the message and
                    // dirty flag fire once per card.
                    if (d.CardsSeen.Add(it.m_dropPrefab.name))
                    {
                        var card = Cards.ByItem[it.m_dropPrefab.name];
                        RoPlayer.Notify($"<color=#e0a0ff>Álbum: Carta {card.Display} registrada</color>");
                        _dirty = true;
                        // Re-checks only the new card's tier; MVP cards belong to no tier album
                        // and skip the completion message.
                        if (!card.Mvp && AlbumComplete(card.Tier))
                            RoPlayer.Center($"<color=#ffd700>Álbum do bioma {card.Tier} completo! +1 em todos os atributos.</color>");
                    }
                }
                var cards = EquipData.GetCards(it);
                foreach (var c in cards)
                {
                    // Socketed cards are registered silently, with no message and no tier check.
                    if (d.CardsSeen.Add(c)) _dirty = true;
                }
            }
        }

        // ------------------------------------------------------------------
        // Missões da Kafra: missões diárias que acompanham o bioma do mundo.
        // ------------------------------------------------------------------
        public static string Today()
        {
            // UTC day as yyyyMMdd, so the daily reset happens at UTC midnight for every player,
            // and the string parses as an integer for the quest seed.
            return DateTime.UtcNow.ToString("yyyyMMdd");
        }

        public static List<QuestState> Daily()
        {
            var d = RoPlayer.Data;
            if (d == null) return new List<QuestState>();
            // Quests are rebuilt when the saved day differs from today or the list is empty;
            // otherwise the same list, with its Done flags, is returned.
            if (d.QuestDay != Today() || d.Quests.Count == 0)
            {
                d.QuestDay = Today();
                d.Quests.Clear();
                int tier = WorldContent.WorldTier();
                // Mixes the day number with the world UID masked to a non-negative int, so players
                // in the same world draw the same quests on the same day. Without ZNet only the
                // day is used.
                int seed = int.Parse(Today()) ^ (ZNet.instance != null ? (int)(ZNet.instance.GetWorldUID() & 0x7fffffff) : 0);
                // The draws below must keep their order: adding or reordering any rng call changes
                // every quest picked for a given seed.
                var rng = new System.Random(seed);

                string[] waves = Dungeons.ByTier(tier).Waves;
                string monsterPrefab = waves[rng.Next(waves.Length)];
                // Need is 12 to 20, since Next(9) returns 0 to 8. Base snapshots the current kill
                // count so only kills after generation count.
                d.Quests.Add(new QuestState { Type = "kill", Target = monsterPrefab,
                    Need = 12 + rng.Next(9), Base = Get("kill:" + monsterPrefab) });

                var pool = new List<string>();
                // Starts at the world tier and steps down until a tier has an item ObjectDB knows.
                // If none of the tier-7 prefabs exist, the pick comes from tier 6.
                for (int t = tier; t >= 1 && pool.Count == 0; t--)
                    foreach (var it in DeliverPools[t])
                        if (ObjectDB.instance != null && ObjectDB.instance.GetItemPrefab(it) != null) pool.Add(it);
                // If no tier yields an item, the day has no delivery quest. The amount uses the
                // world tier clamped to 1..7, so tier 3 asks for 12.
                if (pool.Count > 0)
                    d.Quests.Add(new QuestState { Type = "deliver", Target = pool[rng.Next(pool.Count)], Need = DeliverAmounts[Mathf.Clamp(tier, 1, 7)] });

                // A coin flip picks the third quest: two elite kills or one finished dungeon.
                if (rng.Next(2) == 0)
                    d.Quests.Add(new QuestState { Type = "elite", Target = "", Need = 2, Base = Get("elite") });
                else
                    d.Quests.Add(new QuestState { Type = "dungeon", Target = "", Need = 1, Base = Get("dg") });
                // Saved at once so a reload on the same day keeps the same quests and Base values.
                RoPlayer.Save();
            }
            return d.Quests;
        }

        // itens de entrega por bioma e quantidade pedida
        private static readonly string[][] DeliverPools = new string[][]
        {
            new string[0],
            new[]{ "Wood","Resin","LeatherScraps","Flint","DeerHide" },
            new[]{ "Copper","Tin","TrollHide","FineWood","GreydwarfEye" },
            new[]{ "Iron","Guck","Bloodbag","Chitin","Ooze" },
            new[]{ "Silver","WolfPelt","FreezeGland","Obsidian","WolfFang" },
            new[]{ "BlackMetal","Needle","LinenThread","Barley","LoxPelt" },
            new[]{ "Sap","Carapace","Eitr","BlackCore","YggdrasilWood" },
            new[]{ "Flametal","FlametalNew","AskHide","CharredBone","SulfurStone","Grausten" }
        };
        /// <summary>
        /// Indexed by world tier like DeliverPools; index 0 is never read because the tier is
        /// clamped to at least 1.
        /// </summary>
        private static readonly int[] DeliverAmounts = { 0, 30, 15, 12, 10, 12, 8, 8 };

        /// <summary>
        /// Counter quests report growth since Base, capped at Need: Base 40 and a current count of
        /// 47 give 7 of 12. Delivery quests report the items held right now, so dropping items
        /// lowers progress. Unknown types report 0.
        /// </summary>
        public static int Progress(QuestState q)
        {
            switch (q.Type)
            {
                case "kill": return (int)Math.Min(q.Need, Get("kill:" + q.Target) - q.Base);
                case "elite": return (int)Math.Min(q.Need, Get("elite") - q.Base);
                case "dungeon": return (int)Math.Min(q.Need, Get("dg") - q.Base);
                case "deliver":
                    return Math.Min(q.Need, WorldDrops.Count(Player.m_localPlayer, q.Target));
            }
            return 0;
        }

        public static string Describe(QuestState q)
        {
            switch (q.Type)
            {
                case "kill": return $"Derrote {q.Need}× {Equipment.MonsterName(q.Target)}";
                case "elite": return $"Derrote {q.Need} monstros elite";
                case "dungeon": return $"Conclua {q.Need} masmorra (qualquer uma, inclusive Fenda ou Torre)";
                case "deliver": return $"Entregue {q.Need}× {ItemName(q.Target)}";
            }
            // Unknown types are shown by their raw type string.
            return q.Type;
        }

        public static string ItemName(string prefab)
        {
            var go = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = go != null ? go.GetComponent<ItemDrop>() : null;
            // Falls back to the prefab name when ObjectDB or the item is missing.
            return drop != null ? Localization.instance.Localize(drop.m_itemData.m_shared.m_name) : prefab;
        }

        /// <summary>
        /// 250 per world tier, so tier 4 pays 1000 zeny.
        /// </summary>
        public static long DailyZeny() { return 250L * WorldContent.WorldTier(); }

        /// <summary>
        /// Refuses quests already done, quests below Need, and any call without a local player. A
        /// delivery takes the items first and pays nothing if that fails. Each completion pays
        /// DailyZeny plus one refine material at even odds. When this completion leaves no quest
        /// open, it also pays twice DailyZeny, two gems and a 30 percent chance of a treasure map,
        /// and shows that message instead of the single-quest one.
        /// </summary>
        public static bool Complete(QuestState q)
        {
            var p = Player.m_localPlayer;
            if (q.Done || p == null || Progress(q) < q.Need) return false;
            if (q.Type == "deliver" && !WorldDrops.Remove(p, q.Target, q.Need)) return false;
            q.Done = true;
            RoPlayer.AddZeny(DailyZeny());
            WorldDrops.Give(p, UnityEngine.Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1);
            // Feeds the quest10 and quest100 achievements.
            Add("quest", 1);
            bool all = true;
            foreach (var x in RoPlayer.Data.Quests) if (!x.Done) all = false;
            if (all)
            {
                RoPlayer.AddZeny(DailyZeny() * 2);
                WorldDrops.Give(p, "RO_BlueGem", 2);
                if (UnityEngine.Random.value < 0.3f) WorldDrops.Give(p, "RO_TreasureMap");
                RoPlayer.Center("<color=#ffd700>Todas as missões do dia concluídas! Bônus da Kafra recebido.</color>");
            }
            else RoPlayer.Center($"<color=#90ff90>Missão concluída!</color> +{DailyZeny()} zeny");
            // Saves now so the Done flag and rewards persist without waiting for Tick.
            RoPlayer.Save();
            return true;
        }

        // missões de troca de classe: uma por classe
        private static readonly Dictionary<string, QuestState> JobQuests = new Dictionary<string, QuestState>
        {
            { "Swordman", new QuestState { Type = "kill", Target = "Boar", Need = 10 } },
            { "Mage", new QuestState { Type = "deliver", Target = "GreydwarfEye", Need = 5 } },
            { "Archer", new QuestState { Type = "deliver", Target = "Feathers", Need = 10 } },
            { "Acolyte", new QuestState { Type = "deliver", Target = "Dandelion", Need = 5 } },
            { "Merchant", new QuestState { Type = "deliver", Target = "Wood", Need = 40 } },
            { "Thief", new QuestState { Type = "kill", Target = "Neck", Need = 8 } },
            { "Knight", new QuestState { Type = "kill", Target = "Greydwarf_Elite", Need = 8 } },
            { "Crusader", new QuestState { Type = "kill", Target = "Skeleton", Need = 15 } },
            { "Wizard", new QuestState { Type = "deliver", Target = "SurtlingCore", Need = 8 } },
            { "Sage", new QuestState { Type = "deliver", Target = "GreydwarfEye", Need = 20 } },
            { "Hunter", new QuestState { Type = "deliver", Target = "TrollHide", Need = 6 } },
            { "Bard", new QuestState { Type = "deliver", Target = "Honey", Need = 10 } },
            { "Dancer", new QuestState { Type = "deliver", Target = "Blueberries", Need = 15 } },
            { "Priest", new QuestState { Type = "kill", Target = "Skeleton", Need = 20 } },
            { "Monk", new QuestState { Type = "kill", Target = "Greydwarf_Elite", Need = 10 } },
            { "Blacksmith", new QuestState { Type = "deliver", Target = "Bronze", Need = 15 } },
            { "Alchemist", new QuestState { Type = "deliver", Target = "MushroomYellow", Need = 10 } },
            { "Assassin", new QuestState { Type = "kill", Target = "Greydwarf_Shaman", Need = 10 } },
            { "Rogue", new QuestState { Type = "kill", Target = "Greydwarf", Need = 20 } },
            { "RuneKnight", new QuestState { Type = "kill", Target = "Fenring", Need = 10 } },
            { "RoyalGuard", new QuestState { Type = "kill", Target = "GoblinBrute", Need = 8 } },
            { "Warlock", new QuestState { Type = "deliver", Target = "Eitr", Need = 15 } },
            { "Sorcerer", new QuestState { Type = "deliver", Target = "Sap", Need = 15 } },
            { "Ranger", new QuestState { Type = "kill", Target = "Lox", Need = 6 } },
            { "Minstrel", new QuestState { Type = "deliver", Target = "LinenThread", Need = 20 } },
            { "Wanderer", new QuestState { Type = "deliver", Target = "Cloudberry", Need = 20 } },
            { "ArchBishop", new QuestState { Type = "kill", Target = "Draugr_Elite", Need = 15 } },
            { "Sura", new QuestState { Type = "kill", Target = "GoblinBrute", Need = 10 } },
            { "Mechanic", new QuestState { Type = "deliver", Target = "BlackMetal", Need = 20 } },
            { "Genetic", new QuestState { Type = "deliver", Target = "Bloodbag", Need = 15 } },
            { "GuillotineCross", new QuestState { Type = "kill", Target = "Seeker", Need = 12 } },
            { "ShadowChaser", new QuestState { Type = "kill", Target = "Goblin", Need = 20 } },
        };

        /// <summary>
        /// Returns the dictionary's own template, or null for jobs without a quest; JobSteps copies
        /// its fields, so saved progress never touches the entry.
        /// </summary>
        public static QuestState JobQuestTemplate(string jobId)
        {
            return JobQuests.TryGetValue(jobId, out var q) ? q : null;
        }

        // Todas as etapas da jornada de uma classe (a partir da 2ª classe
        // exige também elite e masmorra além da tarefa principal)
        public static List<QuestState> JobSteps(string jobId)
        {
            var steps = new List<QuestState>();
            var t = JobQuestTemplate(jobId);
            if (t == null) return steps;
            // A new object, so setting Base or Done on a step never alters the template.
            steps.Add(new QuestState { Type = t.Type, Target = t.Target, Need = t.Need });
            var job = Jobs.Get(jobId);
            // An unknown job counts as tier 1 and gets only the main task.
            int tier = job != null ? job.Tier : 1;
            if (tier >= 2)
            {
                // Tier 2 adds one elite kill and one dungeon; tier 3 and above add three elites
                // and two dungeons. Both cases give three steps.
                steps.Add(new QuestState { Type = "elite", Target = "", Need = tier >= 3 ? 3 : 1 });
                steps.Add(new QuestState { Type = "dungeon", Target = "", Need = tier >= 3 ? 2 : 1 });
            }
            return steps;
        }

        /// <summary>
        /// Snapshot of the counter a step measures, taken when the step starts; delivery steps get
        /// 0 because their progress is read from the inventory.
        /// </summary>
        private static long BaseFor(QuestState q)
        {
            switch (q.Type)
            {
                case "kill": return Get("kill:" + q.Target);
                case "elite": return Get("elite");
                case "dungeon": return Get("dg");
            }
            return 0;
        }

        private static void SaveJobQuest(string jobId, int step, QuestState q)
        {
            // Stored as job=step@quest, so a Knight on its second step saves "Knight=1@" followed
            // by the serialized quest. Only one class quest is kept; saving another job's quest
            // overwrites it.
            RoPlayer.Data.JobQuest = jobId + "=" + step + "@" + q.Serialize();
            RoPlayer.Save();
        }

        // Retrocompatível: "classe=missão" (antigo) ou "classe=etapa@missão"
        public static QuestState ActiveJobQuest(string jobId)
        {
            int step;
            // Discards the step index for callers that only need the quest.
            return ActiveJobQuest(jobId, out step);
        }

        public static QuestState ActiveJobQuest(string jobId, out int step)
        {
            step = 0;
            var d = RoPlayer.Data;
            if (d == null || string.IsNullOrEmpty(d.JobQuest)) return null;
            int eq = d.JobQuest.IndexOf('=');
            // Null when nothing is saved or the saved quest belongs to another job, so switching
            // jobs hides the old quest without deleting it.
            if (eq <= 0 || d.JobQuest.Substring(0, eq) != jobId) return null;
            string rest = d.JobQuest.Substring(eq + 1);
            int at = rest.IndexOf('@');
            // Without '@', step stays 0 and the whole remainder is parsed as the quest; an
            // unreadable step number also leaves step at 0.
            if (at > 0)
            {
                int.TryParse(rest.Substring(0, at), out step);
                rest = rest.Substring(at + 1);
            }
            var q = QuestState.Parse(rest);
            var steps = JobSteps(jobId);
            // avança para a próxima etapa sozinho quando a atual termina
            if (q != null && q.Done && step + 1 < steps.Count)
            {
                step++;
                q = steps[step];
                // The new step gets a fresh Base so only work from now on counts. This means a
                // plain read can advance and save the quest.
                q.Base = BaseFor(q);
                SaveJobQuest(jobId, step, q);
            }
            return q;
        }

        /// <summary>
        /// Jobs without a template need no quest and report done. Otherwise the saved quest must be
        /// done and on the last step; a tier-1 job has one step, so step 0 suffices.
        /// </summary>
        public static bool JobQuestDone(string jobId)
        {
            if (JobQuestTemplate(jobId) == null) return true;
            int step;
            var q = ActiveJobQuest(jobId, out step);
            return q != null && q.Done && step >= JobSteps(jobId).Count - 1;
        }

        /// <summary>
        /// Always restarts at step 0 with a fresh Base, replacing any saved class quest; jobs
        /// without a template do nothing.
        /// </summary>
        public static void StartJobQuest(string jobId)
        {
            var steps = JobSteps(jobId);
            if (steps.Count == 0) return;
            var q = steps[0];
            q.Base = BaseFor(q);
            SaveJobQuest(jobId, 0, q);
            RoPlayer.Center("Missão de classe (etapa 1/" + steps.Count + "): " + Describe(q));
        }

        public static bool FinishJobQuest(string jobId)
        {
            int step;
            var q = ActiveJobQuest(jobId, out step);
            var p = Player.m_localPlayer;
            // Returns false without changes when no quest is active for this job, it is already
            // done, or progress is short.
            if (q == null || q.Done || Progress(q) < q.Need) return false;
            if (q.Type == "deliver" && !WorldDrops.Remove(p, q.Target, q.Need)) return false;
            var steps = JobSteps(jobId);
            // Intermediate steps are not marked Done; the next step replaces them in the save. The
            // shown number is step + 2 because steps count from zero: finishing step 0 of 3 shows
            // 2/3.
            if (step + 1 < steps.Count)
            {
                var next = steps[step + 1];
                next.Base = BaseFor(next);
                SaveJobQuest(jobId, step + 1, next);
                RoPlayer.Center("<color=#90ff90>Etapa concluída!</color> Próxima (" + (step + 2) + "/" + steps.Count + "): " + Describe(next));
                return true;
            }
            // Only the last step is marked Done, which is what JobQuestDone checks.
            q.Done = true;
            SaveJobQuest(jobId, step, q);
            RoPlayer.Center("<color=#90ff90>Missão de classe concluída!</color> Você já pode mudar de classe.");
            return true;
        }

        // ------------------------------------------------------------------
        // Títulos desbloqueados
        // ------------------------------------------------------------------
        public static List<string> UnlockedTitles()
        {
            // Titles from earned achievements come first, in definition order, then ClassProgress
            // titles not already listed.
            var list = new List<string>();
            var d = RoPlayer.Data;
            if (d == null) return list;
            foreach (var a in Achievements)
                if (a.Title != null && d.Achievements.Contains(a.Id)) list.Add(a.Title);
            foreach (var t in ClassProgress.Titles())
                if (!list.Contains(t)) list.Add(t);
            return list;
        }

        // ------------------------------------------------------------------
        // Tick: álbum, conquistas e título (a cada 2s)
        // ------------------------------------------------------------------
        private static bool _dirty;
        /// <summary>
        /// Time.time before which Tick does nothing; it starts at 0, so the first call runs.
        /// </summary>
        private static float _next;

        public static void Tick(Player p)
        {
            // Waiting for RoPlayer.Ready means the direct uses of Data below have data to read.
            if (p == null || !RoPlayer.Ready || Time.time < _next) return;
            // Set before the work, so even if a later step throws, the next pass is still two
            // seconds away.
            _next = Time.time + 2f;
            var d = RoPlayer.Data;
            ScanCards(p);
            foreach (var a in Achievements)
            {
                if (d.Achievements.Contains(a.Id)) continue;
                // A check that throws counts as not done this pass and is tried again on the next
                // one.
                bool done; try { done = a.Done(); } catch (Exception) { done = false; }
                if (!done) continue;
                // Recorded before paying, and the Contains check above skips it from then on, so
                // each reward is paid once.
                d.Achievements.Add(a.Id);
                _dirty = true;
                if (a.Zeny > 0) RoPlayer.AddZeny(a.Zeny);
                if (a.ItemReward != null) WorldDrops.Give(p, a.ItemReward, a.ItemAmount);
                RoPlayer.Center("<color=#ffd700>Conquista: " + a.Name + "!</color>" +
                    (a.Title != null ? " Título: " + a.Title : ""));
            }
            // Class progress errors are logged and do not stop the title sync or the save below.
            try { ClassProgress.Tick(p); } catch (Exception ex) { Plugin.Log.LogWarning("Jornada: " + ex.Message); }
            var zdo = MonsterMods.Zdo(p);
            // A null title is stored as an empty string; the ZDO is written only when the value
            // differs.
            if (zdo != null && zdo.GetString(TitleZdoKey, "") != (d.Title ?? ""))
                zdo.Set(TitleZdoKey, d.Title ?? "");
            // Changes from Add, SetMax, card scans and new achievements are batched into one save
            // and one stat recalculation per pass.
            if (_dirty) { _dirty = false; RoPlayer.Save(); RoPlayer.Recalculate(); }
        }

        // Registra o RPC de contagem quando o jogo inicia.
        [HarmonyPatch(typeof(Game), "Start")]
        private static class GameStartPatch
        {
            /// <summary>
            /// Registers the handler when the game starts. Each receiving client counts only for
            /// its own local player, and only if that player is ready, alive and within radius of
            /// pos, so one CountNear call credits every nearby player once.
            /// </summary>
            private static void Postfix()
            {
                ZRoutedRpc.instance.Register<Vector3, float, string>(CountRpc, (s, pos, radius, key) =>
                {
                    var p = Player.m_localPlayer;
                    if (p != null && RoPlayer.Ready && !p.IsDead() && Vector3.Distance(p.transform.position, pos) <= radius)
                        Journal.Add(key, 1);
                });
            }
        }
    }
}
