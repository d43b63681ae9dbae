/*
 * Runs the local player's periodic upkeep from a Unity component. A Harmony postfix on
 * Player.UseEitr records when the local player last spent eitr, and that time together with
 * LastDamageTime delays regeneration. Update runs auto-heal on a quarter-second timer. Once per
 * second it recalculates stats, ticks the other systems, regenerates HP and SP, ticks auto buffs
 * and can convert coins into zeny.
 */
using HarmonyLib;
using UnityEngine;
using RagnarokValheim.Data;

namespace RagnarokValheim.Core
{
    public class RoTicker : MonoBehaviour
    {
        [HarmonyPatch(typeof(Player), nameof(Player.UseEitr))]
        private static class UseEitrPatch
        {
            /// <summary>
            /// Only positive spending by the local player resets the SP regeneration delay.
            /// </summary>
            static void Postfix(Player __instance, float v)
            {
                if (__instance == Player.m_localPlayer && v > 0)
                    RoTicker.LastSpUseTime = Time.time;
            }
        }

        /// <summary>
        /// Both times start far in the past, so regeneration is not delayed right after loading.
        /// </summary>
        public static float LastDamageTime = -999f;
        public static float LastSpUseTime = -999f;
        private float _timer;
        private float _healTimer;

        private void Update()
        {
            _healTimer += Time.deltaTime;
            if (_healTimer >= 0.25f)
            {
                _healTimer = 0f;
                if (Player.m_localPlayer != null && RoPlayer.Ready)
                    SkillSystem.TickAutoHeal();
            }

            _timer += Time.deltaTime;
            // The whole elapsed time is used as dt, so a long frame still regenerates for its full
            // length.
            if (_timer < 1f) return;
            float dt = _timer;
            _timer = 0f;
            Player p = Player.m_localPlayer;
            // The timer has already been reset here, so seconds that pass while the player is not
            // ready are dropped rather than carried over.
            if (p == null || !RoPlayer.Ready) return;
            // Stats are recalculated before Regen so the rates use current gear and buffs.
            RoPlayer.Recalculate();
            FoodSystem.Tick(p);
            Journal.Tick(p);
            Backup.Tick(p);
            Treasure.Tick(p);
            Regen(p, dt);
            SkillSystem.TickAutoBuffs();
            // Removes every coin in the inventory and credits the same count as zeny.
            if (RoConfig.ConvertCoins.Value)
            {
                var inv = p.GetInventory();
                int c = inv.CountItems("$item_coins");
                if (c > 0)
                {
                    inv.RemoveItem("$item_coins", c);
                    RoPlayer.AddZeny(c);
                }
            }
        }

        public static float HpPerSecond(Player p)
        {
            var s = RoPlayer.Stats;
            // A configured fraction of max health, plus 0.05 per Vit and the current food regen,
            // all multiplied by HpRegenMult.
            return (p.GetMaxHealth() * RoConfig.HpRegenPerSec.Value + s.Vit * 0.05f + FoodSystem.Current().RegenPerSec) * s.HpRegenMult;
        }
        public static float SpPerSecond(Player p)
        {
            var s = RoPlayer.Stats;
            return (p.GetMaxEitr() * RoConfig.SpRegenPerSec.Value + s.Int * RoConfig.SpRegenPerInt.Value) * s.SpRegenMult;
        }
        private static void Regen(Player p, float dt)
        {
            if (p.IsDead()) return;
            float delay = RoConfig.RegenDelay.Value;
            // HP waits RegenDelay seconds after the last damage, and SP waits the same delay after
            // the last use and is skipped when max eitr is 0.
            if (Time.time - LastDamageTime > delay && p.GetHealth() < p.GetMaxHealth())
                p.Heal(HpPerSecond(p) * dt);
            if (Time.time - LastSpUseTime > delay && p.GetMaxEitr() > 0 && p.GetEitr() < p.GetMaxEitr())
                p.AddEitr(SpPerSecond(p) * dt);
        }
    }
}
