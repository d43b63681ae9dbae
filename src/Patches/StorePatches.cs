/*
 * Routes trader purchases and sales through the player's zeny balance instead of coin items.
 * Transpilers on StoreGui.BuySelectedItem and SellItem rewrite calls to Inventory.RemoveItem and
 * AddItem into the static hooks here. The hooks intercept coins, apply the stat-based discount or
 * overcharge and change zeny, and pass any other item to the real inventory. GetPlayerCoins
 * reports zeny scaled up by the discount, so the store's affordability check matches the
 * discounted price. Trader OnBought and OnSold are skipped for mod traders.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using RagnarokValheim.Core;
using RagnarokValheim.Content;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace RagnarokValheim.Patches
{
    /// <summary>Store: discount on buy, overcharge on sell, paid in our own zeny.</summary>
    internal static class StorePatches
    {
        public const string CoinPrefab = "Coins";
        /// <summary>
        /// The exact overloads whose calls the transpilers replace. The hook signatures mirror
        /// them, with the Inventory instance as the first parameter.
        /// </summary>
        private static readonly MethodInfo RemoveByName =
            AccessTools.Method(typeof(Inventory), "RemoveItem", new[] { typeof(string), typeof(int), typeof(int), typeof(bool) });
        private static readonly MethodInfo AddByName =
            AccessTools.Method(typeof(Inventory), "AddItem", new[] { typeof(string), typeof(int), typeof(int), typeof(int), typeof(long), typeof(string), typeof(bool), typeof(bool) });

        public static float Discount()
        {
            return RoPlayer.Ready ? RoPlayer.Stats.Discount : 0f;
        }

        public static float Overcharge()
        {
            return RoPlayer.Ready ? RoPlayer.Stats.Overcharge : 0f;
        }

        /// <summary>Price with discount, rounded up.</summary>
        public static long ApplyDiscount(int price) => (long)System.Math.Ceiling(price * (1f - Discount()));

        public static void RemoveItemHook(Inventory inv, string name, int amount, int quality, bool worldLevelBased)
        {
            if (IsCoinName(name))
            {
                // With a 0.25 discount, a 1000-coin price becomes 1000 × 0.75 = 750 zeny, rounded
                // up.
                long pay = ApplyDiscount(amount);
                // When the spend fails and the player is ready, the whole remaining balance is
                // removed instead.
                if (!RoPlayer.TrySpendZeny(pay) && RoPlayer.Ready) RoPlayer.AddZeny(-RoPlayer.Data.Zeny, true);
                if (pay < amount)
                    RoPlayer.Notify("Desconto: -" + (amount - pay) + " z");
                return;
            }
            inv.RemoveItem(name, amount, quality, worldLevelBased);
        }

        // Overcharge = floor(stack × (1 + bonus))
        public static ItemDrop.ItemData AddItemHook(Inventory inv, string name, int stack, int quality, int variant,
                                                    long crafterID, string crafterName, bool cheated, bool pickedUp)
        {
            if (name == CoinPrefab)
            {
                // The sale value is floored: 100 coins with a 0.2 overcharge give 120 zeny.
                long give = (long)System.Math.Floor(stack * (1f + Overcharge()));
                RoPlayer.AddZeny(give, false);
                return null; // nada a guardar — é a nossa moeda
            }
            return inv.AddItem(name, stack, quality, variant, crafterID, crafterName, cheated, pickedUp);
        }

        private static bool IsCoinName(string name)
        {
            // Purchases may name coins by their localization token or by prefab name; sales check
            // only the prefab name.
            return name == "$item_coins" || name == CoinPrefab;
        }

        [HarmonyPatch(typeof(StoreGui), "BuySelectedItem")]
        private static class BuyPatch
        {
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
                => Redirect(code, RemoveByName, "RemoveItemHook");
        }

        [HarmonyPatch(typeof(StoreGui), "SellItem")]
        private static class SellPatch
        {
            private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> code)
                => Redirect(code, AddByName, "AddItemHook");
        }

        [HarmonyPatch(typeof(StoreGui), "GetPlayerCoins")]
        private static class CoinsPatch
        {
            private static bool Prefix(ref int __result)
            {
                if (!RoPlayer.Ready) return true;
                long coins = RoPlayer.Data.Zeny;
                float disc = Discount();
                // The inverse of the discount: 750 zeny with a 0.25 discount are shown as 1000,
                // which is enough for an item whose discounted price is 750.
                if (disc > 0f) coins = (long)(coins / (1f - disc)); // mesma fórmula do desconto
                // Clamped because the store expects an int while zeny is a long.
                __result = (int)System.Math.Min(int.MaxValue, coins);
                return false;
            }
        }

        // Mod traders: skip the vanilla handling
        [HarmonyPatch(typeof(Trader), "OnBought")]
        private static class TraderBoughtPatch
        {
            /// <summary>
            /// Returning false skips vanilla OnBought for traders that Stations marks as mod
            /// traders.
            /// </summary>
            private static bool Prefix(Trader __instance) => !Stations.IsModTrader(__instance);
        }

        // Mod traders: skip the vanilla handling
        [HarmonyPatch(typeof(Trader), "OnSold")]
        private static class TraderSoldPatch
        {
            private static bool Prefix(Trader __instance) => !Stations.IsModTrader(__instance);
        }

        public static IEnumerable<CodeInstruction> Redirect(
            IEnumerable<CodeInstruction> code, MethodInfo from, string hookName)
        {
            var hook = AccessTools.Method(typeof(StorePatches), hookName);
            int swaps = 0;
            foreach (var inst in code)
            {
                // Matches both call and callvirt to the exact overload. The instance the original
                // call used stays on the stack and becomes the hook's first argument.
                if ((inst.opcode == OpCodes.Callvirt || inst.opcode == OpCodes.Call) &&
                    inst.operand as MethodInfo == from)
                {
                    swaps++;
                    // Labels and exception blocks move to the new instruction, so branches and try
                    // regions that targeted the old call still line up.
                    yield return new CodeInstruction(OpCodes.Call, hook) { labels = inst.labels, blocks = inst.blocks };
                    continue;
                }
                yield return inst;
            }
            // Zero swaps means the expected call was not found, so buying or selling keeps using
            // coin items unchanged.
            if (swaps == 0) Plugin.Log.LogWarning("Loja: nenhuma chamada redirecionada para " + hookName + " (versão do jogo mudou?)");
        }
    }
}
