/*
 * Sends a slain creature's drops straight to the player who landed the last hit, instead of
 * leaving them on the ground. Two Harmony prefixes catch drop generation on death and when a
 * ragdoll saves its loot. When a player killer is found, the drops become name/count pairs in a
 * routed RPC to the killer's owner, and the original method is skipped. The receiving client adds
 * each item in stack-sized chunks and spawns whatever does not fit. The handler is registered at
 * game start, so it exists before any packet arrives.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;

namespace RagnarokValheim.Core
{
    /// <summary>
    /// Saque direto: quem matou recebe os itens no inventario dele.
    /// O que nao couber cai no chao.
    /// </summary>
    public static class DirectLoot
    {
        /// <summary>
        /// The same name is used to register and to invoke the RPC, so both ends must agree on it.
        /// </summary>
        const string Rpc = "RO_DirectLoot";

        /// <summary>
        /// If a reflected field is not found it stays null, and Killer then returns null, which
        /// leaves the normal drop behaviour in place.
        /// </summary>
        static readonly FieldInfo LastHitField = AccessTools.Field(typeof(Character), "m_lastHit");
        static readonly FieldInfo DropCharField = AccessTools.Field(typeof(CharacterDrop), "m_character");
        static readonly FieldInfo DropsEnabledField = AccessTools.Field(typeof(CharacterDrop), "m_dropsEnabled");

        public static List<KeyValuePair<string, int>> Pending;

        [HarmonyPatch(typeof(Game), "Start")]
        static class GameStartPatch
        {
            static void Postfix()
            {
                ZRoutedRpc.instance.Register<ZPackage>(Rpc, new Action<long, ZPackage>(OnLoot));
            }
        }

        public static Player Killer(Character c)
        {
            // The config switch is checked here, so turning it off makes both patches fall through
            // to the original method.
            if (c == null || LastHitField == null || !RoConfig.DirectLoot.Value) return null;
            var hit = LastHitField.GetValue(c) as HitData;
            return hit != null ? hit.GetAttacker() as Player : null;
        }

        public static void Send(Player to, Vector3 pos, List<KeyValuePair<string, int>> items)
        {
            // Empty lists send nothing, so no packet carries zero items.
            if (to == null || items == null || items.Count == 0 || ZRoutedRpc.instance == null) return;
            var pkg = new ZPackage();
            pkg.Write(pos);
            // The wire format is the position, then the count, then name/amount pairs; OnLoot must
            // read them in exactly this order.
            pkg.Write(items.Count);
            foreach (var it in items)
            {
                pkg.Write(it.Key);
                pkg.Write(it.Value);
            }
            // Targets the peer that owns the killer's object, which is that player's client.
            ZRoutedRpc.instance.InvokeRoutedRPC(to.GetOwner(), Rpc, pkg);
        }

        static void OnLoot(long sender, ZPackage pkg)
        {
            Player lp = Player.m_localPlayer;
            Vector3 pos = pkg.ReadVector3();
            int n = pkg.ReadInt();
            for (int i = 0; i < n; i++)
            {
                string name = pkg.ReadString();
                int amount = pkg.ReadInt();

                // With no living local player, each item is spawned raw at the kill position.
                if (lp == null || lp.IsDead())
                {
                    Rewards.SpawnRaw(name, amount, pos);
                    continue;
                }
                GameObject prefab = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(name) : null;
                ItemDrop drop = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
                // Names with no matching item prefab are skipped, and their amount is not spawned.
                if (drop == null) continue;

                Inventory inv = lp.GetInventory();
                int left = amount;
                // The clamp to 1 makes sure every loop pass lowers left. For example, 250 items
                // with a stack of 100 are added as 100, 100, then 50.
                int stack = Mathf.Max(1, drop.m_itemData.m_shared.m_maxStackSize);
                while (left > 0)
                {
                    int take = Mathf.Min(stack, left);
                    // Adding stops at the first failure, and the remainder is spawned at the
                    // player's position below.
                    if (!inv.AddItem(prefab, take)) break;
                    left -= take;
                }
                if (amount - left > 0) lp.ShowPickupMessage(drop.m_itemData, amount - left);
                if (left > 0) Rewards.SpawnRaw(name, left, lp.transform.position);
            }
        }

        [HarmonyPatch(typeof(Ragdoll), "SaveLootList")]
        static class RagdollLootPatch
        {
            static bool Prefix(Ragdoll __instance, CharacterDrop characterDrop)
            {
                try
                {
                    var c = characterDrop != null && DropCharField != null ? DropCharField.GetValue(characterDrop) as Character : null;
                    Player k = Killer(c);
                    // Returning true lets the game save the loot on the ragdoll as usual.
                    if (k == null) return true;
                    Send(k, c.GetCenterPoint(), ToList(characterDrop.GenerateDropList()));
                    // Returning false skips the original, so the items are not also left on the
                    // corpse.
                    return false;
                }
                catch (Exception e) { Plugin.Log.LogWarning("Saque direto (corpo): " + e.Message); return true; }
            }
        }

        [HarmonyPatch(typeof(CharacterDrop), "OnDeath")]
        static class DropOnDeathPatch
        {
            static bool Prefix(CharacterDrop __instance)
            {
                try
                {
                    // When drops are disabled on this creature, the original handles it untouched.
                    if (DropsEnabledField != null && !(bool)DropsEnabledField.GetValue(__instance)) return true;
                    var c = DropCharField != null ? DropCharField.GetValue(__instance) as Character : null;
                    Player k = Killer(c);
                    if (k == null) return true;
                    Send(k, c.GetCenterPoint(), ToList(__instance.GenerateDropList()));
                    return false;
                }
                catch (Exception e) { Plugin.Log.LogWarning("Saque direto: " + e.Message); return true; }
            }
        }

        static List<KeyValuePair<string, int>> ToList(List<KeyValuePair<GameObject, int>> drops)
        {
            var l = new List<KeyValuePair<string, int>>();
            if (drops == null) return l;
            foreach (var kv in drops)
                if (kv.Key != null && kv.Value > 0) l.Add(new KeyValuePair<string, int>(kv.Key.name, kv.Value));
            return l;
        }
    }
}
