/*
 * Scales item stack limits and replaces several local-player stat values with the mod's computed
 * ones. StackPatches multiplies each stackable item's max stack size after ObjectDB.Awake and
 * after CopyOtherDB. It always scales from a cached base value, so repeated runs do not compound.
 * The remaining patches are postfixes that overwrite or multiply vanilla results: total health,
 * stamina and eitr, carry weight, regeneration, attack stamina and eitr cost, and jog and run
 * speed. They act only for the local player and only once RoPlayer.Stats exists, and SEManHelper
 * makes that check for the SEMan hooks.
 */
using System.Collections.Generic;
using HarmonyLib;
using RagnarokValheim.Core;
using RagnarokValheim.Data;
using UnityEngine;

namespace RagnarokValheim.Patches
{
    public static class StackPatches
    {
        /// <summary>
        /// Base max stack per prefab name, recorded the first time each prefab is seen. Later Apply
        /// calls reuse it, so the multiplier always applies to the base: a base of 50 with
        /// multiplier 2 gives 100 on every call, never 200.
        /// </summary>
        private static readonly Dictionary<string, int> Original = new Dictionary<string, int>();

        public static void Apply(ObjectDB db)
        {
            if (db == null || db.m_items == null) return;
            // Clamped to at least 1 so a low config value can never shrink stacks.
            float mult = Mathf.Max(1f, RoConfig.StackMultiplier.Value);
            foreach (var go in db.m_items)
            {
                if (go == null) continue;
                var itemDrop = go.GetComponent<ItemDrop>();
                if (itemDrop == null) continue;
                var shared = itemDrop.m_itemData.m_shared;
                if (!Original.TryGetValue(go.name, out int baseMax))
                {
                    baseMax = shared.m_maxStackSize;
                    Original[go.name] = baseMax;
                }
                // Items with a base of 1 stay unstackable. A base of 20 with multiplier 1.5
                // becomes 30.
                if (baseMax > 1) shared.m_maxStackSize = Mathf.RoundToInt(baseMax * mult);
            }
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class AwakePatch
        {
            // Priority.Last: runs after other postfixes so the expanded stacks aren't overwritten.
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(ObjectDB __instance) { Apply(__instance); }
        }

        /// <summary>
        /// Applied again after CopyOtherDB at the same last priority, and the cached bases keep
        /// this second run from compounding.
        /// </summary>
        [HarmonyPatch(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB))]
        private static class CopyPatch
        {
            [HarmonyPriority(Priority.Last)]
            private static void Postfix(ObjectDB __instance) { Apply(__instance); }
        }
    }

    /// <summary>
    /// Total HP/stamina/eitr computed in one place:
    /// vanilla base + food collection bonus + stat bonus.
    /// </summary>
    [HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
    internal static class FoodValuePatch
    {
        /// <summary>
        /// Discards the vanilla totals and rebuilds them as base HP or base stamina plus the
        /// food-collection bonus plus the stat bonus. Eitr has no base term and comes only from the
        /// collection and BonusSp.
        /// </summary>
        private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
        {
            if (!RoPlayer.IsLocal(__instance) || RoPlayer.Stats == null) return;
            var s = RoPlayer.Stats;
            var food = FoodSystem.Current();
            hp = __instance.m_baseHP + food.Hp + s.BonusHp;
            stamina = __instance.m_baseStamina + food.Stamina + s.BonusStamina;
            eitr = food.Eitr + s.BonusSp;
        }
    }

    /// <summary>Peso máximo: bônus de atributos × multiplicador da configuração.</summary>
    [HarmonyPatch(typeof(Player), "GetMaxCarryWeight")]
    internal static class CarryWeightPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            if (!RoPlayer.IsLocal(__instance) || RoPlayer.Stats == null) return;
            // The bonus is added before the config multiplier, which is clamped to at least 0.1. A
            // vanilla 300 plus a 50 bonus with multiplier 1.5 gives 525.
            __result = (__result + RoPlayer.Stats.BonusCarry) * Mathf.Max(0.1f, RoConfig.CarryWeightMultiplier.Value);
        }
    }

    /// <summary>True when the SEMan belongs to the local player and stats are ready.</summary>
    internal static class SEManHelper
    {
        public static bool IsLocal(SEMan seman)
        {
            var p = Player.m_localPlayer;
            return p != null && seman != null && p.GetSEMan() == seman && RoPlayer.Stats != null;
        }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyHealthRegen")]
    internal static class HealthRegenPatch
    {
        /// <summary>
        /// The SEMan passes a running multiplier by reference, so scaling it here stacks
        /// HpRegenMult on top of whatever status effects already set.
        /// </summary>
        private static void Postfix(SEMan __instance, ref float regenMultiplier)
        {
            if (SEManHelper.IsLocal(__instance))
                regenMultiplier = regenMultiplier * RoPlayer.Stats.HpRegenMult;
        }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyEitrRegen")]
    internal static class EitrRegenPatch
    {
        private static void Postfix(SEMan __instance, ref float eitrMultiplier)
        {
            if (SEManHelper.IsLocal(__instance))
                eitrMultiplier = eitrMultiplier * RoPlayer.Stats.SpRegenMult;
        }
    }

    [HarmonyPatch(typeof(SEMan), "ModifyAttackStaminaUsage")]
    internal static class AttackStaminaPatch
    {
        private static void Postfix(SEMan __instance, ref float staminaUse)
        {
            if (SEManHelper.IsLocal(__instance))
                staminaUse = staminaUse * RoPlayer.Stats.StaminaCostMult;
        }
    }

    [HarmonyPatch(typeof(Attack), "GetAttackEitr", new[] { typeof(Character), typeof(ItemDrop.ItemData) })]
    internal static class AttackEitrPatch
    {
        // Scales the eitr cost of attacks only when the character argument is the local player.
        private static void Postfix(Character character, ref float __result)
        {
            if (RoPlayer.IsLocal(character) && RoPlayer.Stats != null)
                __result = __result * RoPlayer.Stats.SpCostMult;
        }
    }

    [HarmonyPatch(typeof(Player), "GetJogSpeedFactor")]
    internal static class JogSpeedPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            // The same MoveSpeedMult scales both the jog and the run speed factors.
            if (RoPlayer.IsLocal(__instance) && RoPlayer.Stats != null) __result = __result * RoPlayer.Stats.MoveSpeedMult;
        }
    }

    [HarmonyPatch(typeof(Player), "GetRunSpeedFactor")]
    internal static class RunSpeedPatch
    {
        private static void Postfix(Player __instance, ref float __result)
        {
            if (RoPlayer.IsLocal(__instance) && RoPlayer.Stats != null) __result = __result * RoPlayer.Stats.MoveSpeedMult;
        }
    }
}
