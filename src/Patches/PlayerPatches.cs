using System.Reflection;
using HarmonyLib;
using RagnarokValheim.Core;
using UnityEngine;

namespace RagnarokValheim.Patches
{
    /// <summary>
    /// Velocidade de ataque: durante o ataque (fora de pausas e sem puxar arco) a velocidade
    /// do animador é multiplicada pelo caminho nativo do jogo (ZSyncAnimation.SetSpeed) e
    /// volta a 1 ao terminar. O evento de animação do jogador local fica em cache e é
    /// renovado ao trocar de jogador.
    /// </summary>
    [HarmonyPatch(typeof(CharacterAnimEvent), "CustomFixedUpdate")]
    internal static class AttackSpeedPatch
    {
        private static readonly FieldInfo PauseTimerField = AccessTools.Field(typeof(CharacterAnimEvent), "m_pauseTimer");
        private static readonly FieldInfo AnimatorField = AccessTools.Field(typeof(CharacterAnimEvent), "m_animator");
        private static readonly FieldInfo ZanimField = AccessTools.Field(typeof(Character), "m_zanim");

        private static CharacterAnimEvent _localEvent;
        private static Player _owner;
        private static bool _applied;

        /// <summary>
        /// This runs for every character. The cached event lets non-local instances bail after one
        /// reference comparison.
        /// </summary>
        private static void Postfix(CharacterAnimEvent __instance)
        {
            var p = Player.m_localPlayer;
            if (p == null) return;
            // The cache is rebuilt when the local player changes or the cached event is destroyed,
            // and any applied speed state is forgotten.
            if (_owner != p || _localEvent == null)
            {
                _owner = p;
                _localEvent = p.GetComponentInChildren<CharacterAnimEvent>();
                _applied = false;
            }
            if (__instance != _localEvent || RoPlayer.Stats == null) return;
            var animator = AnimatorField.GetValue(__instance) as Animator;
            var zanim = ZanimField.GetValue(p) as ZSyncAnimation;
            if (animator == null || zanim == null) return;

            float mult = RoPlayer.Stats.AttackSpeedMult;
            bool pausing = (float)PauseTimerField.GetValue(__instance) > 0f;
            bool attacking = p.InAttack() && !p.IsDrawingBow(); // arco puxando → não mexe
            if (attacking && !pausing && mult > 1.001f)
            {
                // SetSpeed is called only when the animator differs by more than 0.01, avoiding a
                // call every tick.
                if (Mathf.Abs(animator.speed - mult) > 0.01f) zanim.SetSpeed(mult);
                _applied = true;
            }
            else if (_applied && !attacking)
            {
                zanim.SetSpeed(1f);
                _applied = false;
            }
        }
    }

    /// <summary>Velocidade de puxada do arco: o percentual de carga é multiplicado por DrawSpeedMult.</summary>
    [HarmonyPatch(typeof(Humanoid), "GetAttackDrawPercentage")]
    internal static class DrawSpeedPatch
    {
        private static void Postfix(Humanoid __instance, ref float __result)
        {
            // Idle (0) and fully drawn (1) are left alone. For example, 0.4 at ×1.5 gives 0.6, and
            // results are capped at 1.
            if (__result <= 0f || __result >= 1f) return; // idle ou já carregado
            if (!RoPlayer.IsLocal(__instance) || RoPlayer.Stats == null) return;
            __result = Mathf.Min(1f, __result * RoPlayer.Stats.DrawSpeedMult);
        }
    }
}
