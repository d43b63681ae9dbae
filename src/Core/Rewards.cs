/*
 * Turns the death of a non-player, untamed creature into rewards. A Harmony prefix on
 * Character.OnDeath calls HandleDeath, which checks that the last hitter was a player or a tamed
 * creature. It then computes experience, rolls card, equipment and refine-material drops, and
 * broadcasts one routed RPC. Each client's OnKillReward decides by distance whether its local
 * player shares the kill, then grants split base experience, job experience and zeny. Drops go
 * through Spawn, which can divert items into DirectLoot.Pending while a kill is being resolved and
 * records names in Collector when that list is set. The RPC is registered from the Game.Start
 * postfix.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.Data;
using RagnarokValheim.Patches;

namespace RagnarokValheim.Core
{
    public static class Rewards
    {
        /// <summary>
        /// Shared by sender and receivers; the fields HandleDeath writes into the package must be
        /// read back in the same order in OnKillReward.
        /// </summary>
        public const string RpcName = "RO_KillReward";

        // When set, Spawn also records each spawned prefab name here.
        public static List<string> Collector;

        /// <summary>
        /// Reflection handle to the game's private last-hit record; if the field is not found this
        /// stays null, LastHit returns null and no kill pays out.
        /// </summary>
        static readonly FieldInfo LastHitField = AccessTools.Field(typeof(Character), "m_lastHit");

        public static void RegisterRpc()
        {
            // Needs ZRoutedRpc.instance to exist, which is why this runs from the Game.Start
            // postfix below.
            ZRoutedRpc.instance.Register<ZPackage>(RpcName, OnKillReward);
        }

        static HitData LastHit(Character c)
        {
            return LastHitField == null ? null : LastHitField.GetValue(c) as HitData;
        }

        // Only kills by a player or a tamed creature give rewards.
        static void HandleDeath(Character c)
        {
            if (c == null || c.IsPlayer() || c.IsTamed()) return;
            if (ZRoutedRpc.instance == null) return;

            HitData hit = LastHit(c); // last one to hit it
            Character attacker = hit != null ? hit.GetAttacker() : null;
            // Tamed attackers count as the player side, so kills by pets still reward nearby
            // players.
            bool byPlayer = attacker != null && (attacker.IsPlayer() || attacker.IsTamed());
            if (!byPlayer) return;

            string prefab = Utils.GetPrefabName(c.gameObject);
            bool isBoss = c.IsBoss();

            // Experience comes from max health with the star scaling divided back out, so a
            // starred creature pays roughly like its base form; the 0.1 floor keeps a tiny or zero
            // scale from inflating the division. Example: 1000 max HP at scale 2 with ExpPerHp 0.5
            // gives 1000 / 2 * 0.5 = 250 before the boss, modifier, difficulty and blood moon
            // multipliers.
            float starScale = Mathf.Max(0.1f, EnemyScaling.ForCharacter(c).x);
            float expValue = c.GetMaxHealth() / starScale * RoConfig.ExpPerHp.Value;
            if (isBoss) expValue *= RoConfig.BossExpMultiplier.Value;
            expValue *= MonsterMods.ExpMult(c) * Data.WorldContent.Difficulty.Exp * (WorldEvents.BloodMoon ? 1.25f : 1f);
            // The cast truncates; every qualifying kill is worth at least 1 experience.
            long exp = Math.Max(1, (long)expValue);
            var pos = c.transform.position;
            Data.EliteAffix aff = MonsterMods.Affix(c);
            string kind = MonsterMods.Kind(c);
            string title = MonsterMods.Title(c);

            // Direct loot: items rolled for this kill are collected into a pending list
            // instead of spawning, then handed to the killing player.
            Player dlKiller = DirectLoot.Killer(c);
            ZDO dlZdo = dlKiller != null ? MonsterMods.Zdo(dlKiller) : null;
            // KillerFamily is set before any roll so the world drop rolls in WorldDrops.OnKill can
            // read the killer's family.
            WorldDrops.KillerFamily = dlZdo != null ? Synergy.FamilyOf(dlZdo.GetString("ro_job", "")) : null;
            // A non-null Pending is the signal Spawn checks to collect instead of spawning; it is
            // only created when there is a direct-loot killer.
            if (dlKiller != null) DirectLoot.Pending = new List<KeyValuePair<string, int>>();
            try
            {
                RollDrops(prefab, c.GetLevel(), isBoss, pos, aff != EliteAffix.None);
                WorldDrops.OnKill(c, prefab, aff, kind, pos);
            }
            finally
            {
                // Running in finally clears Pending even if a roll throws, so Spawn calls outside
                // a kill go back to dropping on the ground; whatever was collected is still sent.
                var items = DirectLoot.Pending;
                DirectLoot.Pending = null;
                if (dlKiller != null) DirectLoot.Send(dlKiller, pos, items);
            }
            if (aff == EliteAffix.Explosivo) WorldEvents.Explode(pos, c.GetMaxHealth());

            // A wandering MVP is reported as a boss so receivers show the MVP banner.
            if (kind == "wmvp") { isBoss = true; WorldEvents.WanderingDefeated(c, title); }

            ZPackage pkg = new ZPackage();
            pkg.Write(pos);
            pkg.Write(exp);
            pkg.Write(isBoss);
            pkg.Write(title != "" ? title : (c.m_name ?? prefab)); // custom name / wanderer title
            pkg.Write(prefab);
            pkg.Write((int)aff);
            pkg.Write(kind);
            // Target 0 sends to every peer; each receiver filters by its own distance to the
            // corpse.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, RpcName, pkg);
        }

        // Runs on every client in range. Distance = share range.
        static void OnKillReward(long sender, ZPackage pkg)
        {
            // Runs separately on each client for its own player; nothing is granted if that player
            // is missing or dead, or if RoPlayer is not ready.
            Player local = Player.m_localPlayer;
            if (local == null || local.IsDead() || !RoPlayer.Ready) return;

            Vector3 pos = pkg.ReadVector3();
            long exp = pkg.ReadLong();
            bool isBoss = pkg.ReadBool();
            string name = pkg.ReadString();
            string srcPrefab = pkg.ReadString();
            int aff = pkg.ReadInt();
            string kind = pkg.ReadString();

            if (Vector3.Distance(local.transform.position, pos) > RoConfig.ShareRange.Value) return;

            // Party split: count players within share range (we're included).
            List<Player> near = new List<Player>();
            Player.GetPlayersInRange(pos, RoConfig.ShareRange.Value, near);
            near.RemoveAll(p => p == null || p.IsDead());
            int n = Mathf.Max(1, near.Count);
            // Each nearby living player gets this fraction of the full experience, plus a bonus
            // per extra member. Example: 3 players with PartyExpBonus 0.2 each get (1 + 0.2 * 2) /
            // 3 ≈ 0.467, so the group earns 1.4 times a solo kill. Alone, n is 1 and share is 1.
            float share = (1f + RoConfig.PartyExpBonus.Value * (n - 1)) / n;

            long shareExp = Math.Max(1, (long)(exp * share));
            // Job experience has no floor and can truncate to 0 for small kills.
            long jobExp = (long)(shareExp * RoConfig.JobExpRatio.Value);
            RoPlayer.GainExp(shareExp, jobExp, false);
            Journal.OnKill(srcPrefab, aff, kind);

            // Zeny: according to XP, random 80–120%, rate + player multiplier.
            float zsplit = RoConfig.SplitZeny.Value ? share : 1f;
            float zrand = UnityEngine.Random.Range(0.8f, 1.2f);
            // Zeny starts from the unsplit experience and is scaled by the party share only when
            // SplitZeny is on; the 0.8 to 1.2 roll can land on either side of the average.
            long zeny = (long)(exp * RoConfig.ZenyPerExp.Value * RoConfig.ZenyRate.Value * RoPlayer.Stats.ZenyMult * zrand * zsplit);
            if (zeny > 0) RoPlayer.AddZeny(zeny, false);

            if (isBoss)
                RoPlayer.Center($"<color=#ff6040>MVP!</color> {Localization.instance.Localize(name)} foi derrotado!");
        }

        static void RollDrops(string prefab, int starLevel, bool boss, Vector3 pos, bool elite)
        {
            // The card drop
            if (Cards.ByMonster.TryGetValue(prefab, out var card))
            {
                // Boss and MVP cards use the flat MVP chance; other cards gain 50% per star above
                // the first, so star level 3 doubles CardDropChance. Difficulty, elite (×3) and
                // blood moon (×1.5) then multiply either one, and a chance of 1 or more always
                // drops.
                float chance = card.Mvp || boss ? RoConfig.MvpCardDropChance.Value : RoConfig.CardDropChance.Value * (1f + 0.5f * Mathf.Max(0, starLevel - 1));
                chance *= Data.WorldContent.Difficulty.Card * (elite ? 3f : 1f) * (WorldEvents.BloodMoon ? 1.5f : 1f);
                if (UnityEngine.Random.value < chance)
                    Spawn(card.ItemName, 1, pos);
            }

            // Rare equipment (explicit per-monster table)
            foreach (var drop in Equipment.Drops)
            {
                // The whole table is scanned; a monster can have several entries, and each is
                // rolled independently.
                if (drop.Monster != prefab) continue;
                float chance = drop.Chance * RoConfig.EquipDropMultiplier.Value * (1f + 0.5f * Mathf.Max(0, starLevel - 1));
                if (UnityEngine.Random.value >= chance) continue;
                Spawn(drop.Item, 1, pos);
                // The indexer throws if the dropped item id is missing from ById, and the
                // exception reaches the OnDeath prefix's catch.
                var eq = Equipment.ById[drop.Item];
                if (MessageHud.instance != null)
                {
                    MessageHud.instance.ShowMessage(MessageHud.MessageType.Center,
                        $"<color=#ffcc66>Item raro: {eq.Name}!</color>");
                }
            }

            // Refine materials: boss = 3, otherwise a chance for 1
            int mats = boss ? 3 : (UnityEngine.Random.value < RoConfig.RefineMaterialDropChance.Value ? 1 : 0);
            // A boss always gives three materials, each picked 50/50 between the two refine items.
            for (int i = 0; i < mats; i++)
                Spawn(UnityEngine.Random.value < 0.5f ? "RO_Oridecon" : "RO_Elunium", 1, pos);
        }

        public static void Spawn(string itemPrefab, int amount, Vector3 pos)
        {
            // Collector gets up to 5000 entries per call, whether the items then go to Pending or
            // the ground.
            if (Collector != null)
                for (int k = 0; k < amount && k < 5000; k++) Collector.Add(itemPrefab);
            // Direct loot active (a kill is being resolved for this player): route into the pending
            // list instead of spawning on the ground.
            if (DirectLoot.Pending != null)
            {
                DirectLoot.Pending.Add(new KeyValuePair<string, int>(itemPrefab, amount));
                return;
            }
            SpawnRaw(itemPrefab, amount, pos);
        }

        /// <summary>
        /// Bypasses Collector and Pending; does nothing without a scene or for an unknown prefab
        /// name.
        /// </summary>
        public static void SpawnRaw(string itemPrefab, int amount, Vector3 pos)
        {
            if (ZNetScene.instance == null) return;
            var prefab = ZNetScene.instance.GetPrefab(itemPrefab);
            if (prefab == null) return;

            // Spawned a little above the point with a small random offset so several drops don't
            // land in one spot.
            var go = UnityEngine.Object.Instantiate(prefab,
                pos + Vector3.up * 0.8f + UnityEngine.Random.insideUnitSphere * 0.4f, Quaternion.identity);
            var drop = go.GetComponent<ItemDrop>();
            if (drop != null) drop.SetStack(amount);
            var rb = go.GetComponent<Rigidbody>();
            // A random upward pop scatters the items.
            if (rb != null) rb.linearVelocity = Vector3.up * 4f + UnityEngine.Random.insideUnitSphere;
        }

        [HarmonyPatch(typeof(Game), "Start")]
        static class GameStartPatch
        {
            static void Postfix() => RegisterRpc();
        }

        [HarmonyPatch(typeof(Character), "OnDeath")]
        static class OnDeathPatch
        {
            static void Prefix(Character __instance)
            {
                // Errors are logged and swallowed so the game's own OnDeath still runs.
                try { HandleDeath(__instance); }
                catch (Exception e) { Plugin.Log.LogWarning($"Falha ao processar abate: {e}"); }
            }
        }
    }
}
